/* Stand-in for the Windows kernel32.dll calls the project makes (built as libkernel32.so, which
 * Mono finds for DllImport("kernel32"/"kernel32.dll") in the calling assembly's folder).
 * LoadLibrary/GetProcAddress load a shared library and find a function (dlopen/dlsym): a Windows
 * name "x.dll" is looked for as x.so, libx.so and as given, first in the SetDllDirectory folder,
 * then in this library's folder (the calling assembly's), then on the system search path.
 * GetDiskFreeSpaceEx gives the real figures of the file system holding the path (statvfs). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/statvfs.h>

static char dll_directory[PATH_MAX];

/* A Windows path as this machine spells it: '/' separators, no drive letter. */
static void to_unix_path(const char *in, char *out, size_t size)
{
    size_t i;
    if (in[0] != '\0' && in[1] == ':')
        in += 2;
    for (i = 0; in[i] != '\0' && i + 1 < size; i++)
        out[i] = in[i] == '\\' ? '/' : in[i];
    out[i] = '\0';
}

static void *try_open(const char *dir, const char *name)
{
    char path[4 * PATH_MAX];
    if (dir == NULL || dir[0] == '\0')
        return dlopen(name, RTLD_NOW);
    snprintf(path, sizeof path, "%s/%s", dir, name);
    return dlopen(path, RTLD_NOW);
}

void *LoadLibrary(const char *lpFileName)
{
    char name[PATH_MAX], base[PATH_MAX], here[PATH_MAX] = "", candidates[3][PATH_MAX];
    const char *dirs[3];
    Dl_info info;
    size_t len;
    int d, c;

    if (lpFileName == NULL)
        return NULL;
    to_unix_path(lpFileName, name, sizeof name);
    if (strchr(name, '/') != NULL)
        return dlopen(name, RTLD_NOW);

    strcpy(base, name);
    len = strlen(base);
    if (len > 4 && strcasecmp(base + len - 4, ".dll") == 0)
        base[len - 4] = '\0';
    snprintf(candidates[0], PATH_MAX, "%s.so", base);
    snprintf(candidates[1], PATH_MAX, "%s%s.so", strncmp(base, "lib", 3) == 0 ? "" : "lib", base);
    snprintf(candidates[2], PATH_MAX, "%s", name);

    if (dladdr((void *)LoadLibrary, &info) && info.dli_fname != NULL)
    {
        char *slash;
        snprintf(here, sizeof here, "%s", info.dli_fname);
        slash = strrchr(here, '/');
        if (slash != NULL)
            *slash = '\0';
        else
            here[0] = '\0';
    }
    dirs[0] = dll_directory[0] ? dll_directory : NULL;
    dirs[1] = here[0] ? here : NULL;
    dirs[2] = "";
    for (d = 0; d < 3; d++)
    {
        if (dirs[d] == NULL)
            continue;
        for (c = 0; c < 3; c++)
        {
            void *h = try_open(dirs[d], candidates[c]);
            if (h != NULL)
                return h;
        }
    }
    return NULL;
}

void *GetProcAddress(void *hModule, const char *lpProcName)
{
    if (hModule == NULL || lpProcName == NULL)
        return NULL;
    return dlsym(hModule, lpProcName);
}

int SetDllDirectory(const char *lpPathName)
{
    if (lpPathName == NULL)
        dll_directory[0] = '\0';
    else
        to_unix_path(lpPathName, dll_directory, sizeof dll_directory);
    return 1;
}

/* Nonzero on success, as on Windows; the figures are in bytes. */
int GetDiskFreeSpaceEx(const char *lpDirectoryName, uint64_t *lpFreeBytesAvailable,
                       uint64_t *lpTotalNumberOfBytes, uint64_t *lpTotalNumberOfFreeBytes)
{
    char path[PATH_MAX];
    struct statvfs st;

    to_unix_path(lpDirectoryName != NULL && lpDirectoryName[0] != '\0' ? lpDirectoryName : ".", path, sizeof path);
    if (path[0] == '\0')
        strcpy(path, "/");
    if (statvfs(path, &st) != 0)
        return 0;
    if (lpFreeBytesAvailable != NULL)
        *lpFreeBytesAvailable = (uint64_t)st.f_bavail * st.f_frsize;
    if (lpTotalNumberOfBytes != NULL)
        *lpTotalNumberOfBytes = (uint64_t)st.f_blocks * st.f_frsize;
    if (lpTotalNumberOfFreeBytes != NULL)
        *lpTotalNumberOfFreeBytes = (uint64_t)st.f_bfree * st.f_frsize;
    return 1;
}
