// Stands in for TPMComms.USBNative (the TPM's USB library): the Windows constants the callers use.
namespace TPMComms
{
    public static class USBNative
    {
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
    }
}
