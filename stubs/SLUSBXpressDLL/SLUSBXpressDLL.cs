// Stands in for the SLUSBXpressDLL wrapper of the Silicon Labs USBXpress driver (SiUSBXp.dll).
// The calls keep the driver's signatures (buffers passed as "ref first byte"), but the devices
// behind them are the simulated bases of SimulatedBase, listed by BaseSetup.
using System;
using System.Collections.Generic;
using System.Text;
using SLUSBXpress;

public class SLUSBXpressDLL
{
    public const int SI_SUCCESS = 0x00;
    public const int SI_DEVICE_NOT_FOUND = 0xFF;
    public const int SI_INVALID_HANDLE = 0x01;
    public const int SI_READ_TIMED_OUT = 0x0D;
    public const int SI_RETURN_SERIAL_NUMBER = 0x00;

    // Kept by callers that drive one device through these two fields.
    public static int Status;
    public static uint hUSBDevice;

    static readonly object sync = new object();
    static List<SimulatedBase> bases;
    static string basesFile;
    static int readTimeout = 1000;

    internal static List<SimulatedBase> Bases
    {
        get
        {
            lock (sync)
            {
                // The bases are plugged in anew when the settings file named by the environment
                // changes.
                string file = Environment.GetEnvironmentVariable(BaseSetup.EnvironmentVariable);
                if (bases == null || file != basesFile)
                {
                    basesFile = file;
                    bases = BaseSetup.Load();
                }
                return bases;
            }
        }
    }

    public static int SI_GetNumDevices(ref int numDevices)
    {
        numDevices = Bases.Count;
        return SI_SUCCESS;
    }

    public static int SI_GetProductString(int deviceNum, StringBuilder productString, int options)
    {
        if (deviceNum < 0 || deviceNum >= Bases.Count)
            return SI_DEVICE_NOT_FOUND;
        productString.Length = 0;
        productString.Append(options == SI_RETURN_SERIAL_NUMBER ? Bases[deviceNum].UsbSerial : "Trigno Wireless Base");
        return SI_SUCCESS;
    }

    public static int SI_SetTimeouts(int readTimeoutMs, int writeTimeoutMs)
    {
        readTimeout = readTimeoutMs;
        return SI_SUCCESS;
    }

    // A handle is the device number plus one, so any number of opens of a base share its state.
    public static int SI_Open(int deviceNum, ref uint handle)
    {
        if (deviceNum < 0 || deviceNum >= Bases.Count)
            return SI_DEVICE_NOT_FOUND;
        handle = (uint)(deviceNum + 1);
        return SI_SUCCESS;
    }

    public static int SI_Close(uint handle)
    {
        return Device(handle) == null ? SI_INVALID_HANDLE : SI_SUCCESS;
    }

    public static unsafe int SI_Read(uint handle, ref byte buffer, int bytesToRead, ref int bytesReturned, int overlapped)
    {
        bytesReturned = 0;
        SimulatedBase b = Device(handle);
        if (b == null)
            return SI_INVALID_HANDLE;
        byte[] got = b.Read(bytesToRead, readTimeout);
        if (got.Length == 0)
            return SI_READ_TIMED_OUT;
        fixed (byte* p = &buffer)
        {
            for (int i = 0; i < got.Length; i++)
                p[i] = got[i];
        }
        bytesReturned = got.Length;
        return SI_SUCCESS;
    }

    public static unsafe int SI_Write(uint handle, ref byte buffer, int bytesToWrite, ref int bytesWritten, int overlapped)
    {
        bytesWritten = 0;
        SimulatedBase b = Device(handle);
        if (b == null)
            return SI_INVALID_HANDLE;
        byte[] packet = new byte[bytesToWrite];
        fixed (byte* p = &buffer)
        {
            for (int i = 0; i < bytesToWrite; i++)
                packet[i] = p[i];
        }
        b.Write(packet);
        bytesWritten = bytesToWrite;
        return SI_SUCCESS;
    }

    public static int SI_FlushBuffers(uint handle, int flushTransmit, int flushReceive)
    {
        SimulatedBase b = Device(handle);
        if (b == null)
            return SI_INVALID_HANDLE;
        b.ClearOutput();
        return SI_SUCCESS;
    }

    static SimulatedBase Device(uint handle)
    {
        int i = (int)handle - 1;
        return (i >= 0 && i < Bases.Count) ? Bases[i] : null;
    }
}
