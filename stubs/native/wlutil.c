/* Stand-in for wlutil.dll, the Myomonitor's WLAN helper (Windows Native WiFi), built as
 * libwlutil.so. It answers as a machine whose WLAN service is running with one interface that
 * finds and joins the Myomonitor's network (the simulated Myomonitor of MyoApi.WL); it is not
 * Windows Vista, so no WLAN profile is needed. Strings arrive as UTF-16 (CharSet.Unicode). */
#include <stdint.h>
#include <string.h>

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

static const GUID interface_guid = { 0x4d796f00u, 0x0001, 0x0001, { 0, 0, 0, 0, 0, 0, 0, 1 } };

uint32_t OpenWlanHandle(void) { return 0; }

void CloseWlanHandle(void) { }

uint32_t EnumInterfaces(int *numInterfaces)
{
    *numInterfaces = 1;
    return 0;
}

uint32_t Connect(GUID guid, const uint16_t *name)
{
    (void)guid; (void)name;
    return 0;
}

int IsConnected(GUID guid, int idx)
{
    (void)guid; (void)idx;
    return 1;
}

int IsVista(void) { return 0; }

/* Nonzero when the network is configured on an interface, whose GUID is given. */
int FindInterface(const uint16_t *name, GUID *guid)
{
    (void)name;
    memcpy(guid, &interface_guid, sizeof *guid);
    return 1;
}

int DiasbleBackgroundScan(GUID guid)
{
    (void)guid;
    return 0;
}
