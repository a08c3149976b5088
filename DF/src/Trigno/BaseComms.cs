/*
 * Drives a Trigno base over the SLUSBXpress USB API and reports each result as a bool. Open finds
 * a device whose serial string starts with "base_" and keeps its handle in hUSBDevice. The other
 * methods share that handle and the Status field. Commands go out as frames of one command byte,
 * one length byte and the data; replies come back through ReadFrame in the same shape.
 * SendCommandWithReply opens the base itself when needed. It checks that the reply type is the
 * command plus one, and resyncs, resets and retries when the reply is bad.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;

namespace DF.Trigno
{
    /// <summary>
    /// Represents the Trigno base. Communication with the base could potentially block.
    /// </summary>
    public partial class BaseComms
    {
        /// <summary>
        /// Holds the result code of the most recent SLUSBXpress call; each call overwrites it.
        /// </summary>
        private int Status;
        private uint hUSBDevice;
        private bool open;
        /// <summary>
        /// Zero-based position among the matching bases that Open selects; -1 until the constructor
        /// sets it.
        /// </summary>
        private int m_instanceID = -1;
        public BaseComms(int instanceID)
        {
            m_instanceID = instanceID;
        }

        /// <summary>
        /// Counts the USB devices whose serial string starts with "base_"; if SI_GetNumDevices
        /// fails, no device is checked and the result is 0.
        /// </summary>
        public static int CountConnectedBases()
        {
            int NumDevs = 0;
            Dictionary<int, string> Bases = new Dictionary<int, string>();
            StringBuilder productString = new StringBuilder(256);
            if(SLUSBXpressDLL.SI_GetNumDevices(ref NumDevs) == SLUSBXpressDLL.SI_SUCCESS)
            {
                for(int Device = 0; Device < NumDevs; Device++)
                {
                    // The StringBuilder is reused for each device, so each call refills it before
                    // ToString.
                    SLUSBXpressDLL.SI_GetProductString(Device, productString, SLUSBXpressDLL.SI_RETURN_SERIAL_NUMBER);
                    string name = productString.ToString();
                    if(name.StartsWith("base_"))
                    {
                        Bases.Add(Device, name);
                    }
                }
            }
            return Bases.Count;
        }
        
        public bool Open()
        {
            return Open(true);
        }
        /// <summary>
        /// Scans the devices the same way as CountConnectedBases, then opens the m_instanceID-th
        /// match; with no match it returns false before touching timeouts or the handle.
        /// </summary>
        public bool Open(bool showMessages)
        {
            int NumDevs = 0;
            Dictionary<int, string> Bases = new Dictionary<int, string>();
            StringBuilder productString = new StringBuilder(256);
            Status = SLUSBXpressDLL.SI_GetNumDevices(ref NumDevs);
            if(Status == SLUSBXpressDLL.SI_SUCCESS)
            {
                for(int Device = 0; Device < NumDevs; Device++)
                {
                    Status = SLUSBXpressDLL.SI_GetProductString(Device, productString, SLUSBXpressDLL.SI_RETURN_SERIAL_NUMBER);
                    string name = productString.ToString();
                    if(name.StartsWith("base_"))
                    {
                        Bases.Add(Device, name);
                    }
                }
            }
            if(Bases.Count == 0)
            {
                return false;
            }
            // These timeouts also bound every Read, which is why Flush and the Stop loop end once
            // the base goes quiet.
            Status = SLUSBXpressDLL.SI_SetTimeouts(1000, 1000);
            // If m_instanceID is not below the number of matches, deviceNumber stays -1 and that
            // value is passed to SI_Open.
            int deviceNumber = -1;
            int i = 0;
            foreach(KeyValuePair<int,string> kvp in Bases)
            {
                if(i == m_instanceID)
                {
                    deviceNumber = kvp.Key;
                    break;
                }
                i++;
            }
            Status = SLUSBXpressDLL.SI_Open(deviceNumber, ref hUSBDevice);
            if(Status != SLUSBXpressDLL.SI_SUCCESS)
            {
                return false;
            }
            open = true;
            return true;
        }
        /// <summary>
        /// Clears open even if SI_Close reports an error, so a later SendCommandWithReply will try
        /// to reopen.
        /// </summary>
        public void Close()
        {
            Status = SLUSBXpressDLL.SI_Close(hUSBDevice);
            open = false;
        }
        /// <summary>
        /// Fills buf[0..num) by repeated SI_Read calls until num bytes have arrived, because one
        /// call may return fewer bytes; any non-success status, such as a timeout, ends it with
        /// false.
        /// </summary>
        public bool Read(int num, byte[] buf)
        {
            int n = 0;
            int i = 0;
            if(buf.Length < num)
            {
                return false;
            }
            while(i < num)
            {
                // Passing ref buf[i] makes the driver write from offset i, so partial reads
                // append, e.g. num=5 with reads of 3 then 2 fills all five bytes.
                Status = SLUSBXpressDLL.SI_Read(hUSBDevice, ref buf[i], num - i, ref n, 0);
                if(Status != SLUSBXpressDLL.SI_SUCCESS)
                {
                    Trace.WriteLine("Read count = " + num + " failed, status = " + Status);
                    return false;
                }
                else
                {
                    i += n;
                }
            }
            return true;
        }
        public bool Abort()
        {
            int numBytesToWrite = 0;
            byte[] packet = new byte[2] { 0xA4, 0x00 };
            Status = SLUSBXpressDLL.SI_Write(hUSBDevice, ref packet[0], 2, ref numBytesToWrite, 0);
            if(numBytesToWrite != 2 || Status != SLUSBXpressDLL.SI_SUCCESS)
            {
                return false;
            }
            return true;
        }
        public bool PairRequest(int sensorNumber)
        {
            int numBytesToWrite = 0;
            byte[] packet = new byte[3] { 0xA0, 0x01, (byte)sensorNumber };
            Status = SLUSBXpressDLL.SI_Write(hUSBDevice, ref packet[0], 3, ref numBytesToWrite, 0);
            if(numBytesToWrite != 3 || Status != SLUSBXpressDLL.SI_SUCCESS)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sends 0xF0 and expects a reply frame of type 0xF1; it returns false only when a frame
        /// arrives with another type, and a failed frame read still yields true.
        /// </summary>
        public bool Start()
        {
            int numBytesToWrite = 0;
            byte[] packet = new byte[2] { 0xF0, 0x00 };
            Status = SLUSBXpressDLL.SI_Write(hUSBDevice, ref packet[0], 2, ref numBytesToWrite, 0);
            if(numBytesToWrite != 2 || Status != SLUSBXpressDLL.SI_SUCCESS)
            {
                return false;
            }
            int reply;
            // The reply payload is read into the 2-byte packet array, so a reply longer than 2
            // bytes makes ReadFrame fail.
            if(ReadFrame(out reply, out numBytesToWrite, packet) && reply != 0xF1)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same pattern as Start with command 0xF4 and expected reply 0xF5.
        /// </summary>
        public bool StartWithTriggers()
        {
            int numBytesToWrite = 0;
            byte[] packet = new byte[2] { 0xF4, 0x00 };
            Status = SLUSBXpressDLL.SI_Write(hUSBDevice, ref packet[0], 2, ref numBytesToWrite, 0);
            if(numBytesToWrite != 2 || Status != SLUSBXpressDLL.SI_SUCCESS)
            {
                return false;
            }
            int reply;
            if(ReadFrame(out reply, out numBytesToWrite, packet) && reply != 0xF5)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same pattern with command 0xF6 and expected reply 0xF7; EnableSensorInfoMode uses this
        /// to wake sensors.
        /// </summary>
        public bool StartWithNoTriggers()
        {
            int numBytesToWrite = 0;
            byte[] packet = new byte[2] { 0xF6, 0x00 };
            Status = SLUSBXpressDLL.SI_Write(hUSBDevice, ref packet[0], 2, ref numBytesToWrite, 0);
            if(numBytesToWrite != 2 || Status != SLUSBXpressDLL.SI_SUCCESS)
            {
                return false;
            }
            int reply;
            if(ReadFrame(out reply, out numBytesToWrite, packet) && reply != 0xF7)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same pattern with command 0xEC and expected reply 0xED.
        /// </summary>
        public bool StartWithStartTrigger()
        {
            int numBytesToWrite = 0;
            byte[] packet = new byte[2] { 0xEC, 0x00 };
            Status = SLUSBXpressDLL.SI_Write(hUSBDevice, ref packet[0], 2, ref numBytesToWrite, 0);
            if(numBytesToWrite != 2 || Status != SLUSBXpressDLL.SI_SUCCESS)
            {
                return false;
            }
            int reply;
            if(ReadFrame(out reply, out numBytesToWrite, packet) && reply != 0xED)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same pattern with command 0xEE and expected reply 0xEF.
        /// </summary>
        public bool StartWithStopTrigger()
        {
            int numBytesToWrite = 0;
            byte[] packet = new byte[2] { 0xEE, 0x00 };
            Status = SLUSBXpressDLL.SI_Write(hUSBDevice, ref packet[0], 2, ref numBytesToWrite, 0);
            if(numBytesToWrite != 2 || Status != SLUSBXpressDLL.SI_SUCCESS)
            {
                return false;
            }
            int reply;
            if(ReadFrame(out reply, out numBytesToWrite, packet) && reply != 0xEF)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// After sending 0xF2 it discards incoming frames until one of type 0xF3 arrives; any read
        /// failure first ends it with false.
        /// </summary>
        public bool Stop()
        {
            int numBytesToWrite = 0;
            byte[] packet = new byte[2] { 0xF2, 0x00 };
            Status = SLUSBXpressDLL.SI_Write(hUSBDevice, ref packet[0], 2, ref numBytesToWrite, 0);
            if(numBytesToWrite != 2 || Status != SLUSBXpressDLL.SI_SUCCESS)
            {
                return false;
            }
            // A 256-byte buffer holds any payload, since the length byte cannot exceed 255.
            packet = new byte[256];
            int reply;
            while(ReadFrame(out reply, out numBytesToWrite, packet))
            {
                if(reply == 0xF3)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds a frame of command, length n and n data bytes and writes n+2 bytes, e.g. n=34
        /// writes 36, the largest this 36-byte packet allows; with n=0 data is never read, so null
        /// is accepted.
        /// </summary>
        public bool SendCommand(byte command, int n, byte[] data)
        {
            int numBytesToWrite = 0;
            byte[] packet = new byte[36];
            packet[0] = command;
            packet[1] = (byte)n;
            for(int i = 0; i < n; i++)
            {
                packet[2 + i] = data[i];
            }
            Status = SLUSBXpressDLL.SI_Write(hUSBDevice, ref packet[0], n + 2, ref numBytesToWrite, 0);
            if(numBytesToWrite != n + 2 || Status != SLUSBXpressDLL.SI_SUCCESS)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts the retry counter at zero; the reply payload overwrites data and its length is
        /// returned in nr.
        /// </summary>
        public bool SendCommandWithReply(byte command, int n, byte[] data, out int nr)
        {
            int retries = 0;
            return SendCommandWithReplyInternal(command, n, data, out nr, ref retries);
        }

        /// <summary>
        /// Recurses to retry, sharing retries by ref so that the sixth failure in one call chain
        /// shows the MissingBasecs dialog and returns false. When open is false it opens the base
        /// itself and closes it again before returning or recursing.
        /// </summary>
        private bool SendCommandWithReplyInternal(byte command, int n, byte[] data, out int nr, ref int retries)
        {
            int bytesRead;
            nr = 0;
            bool bIOpenedTheBase = false;
            if(!open)
            {
                bool status = Open(false);
                if(!status)
                {
                    return false;
                }
                bIOpenedTheBase = true;
            }
            if(!SendCommand(command, n, data))
            {
                if(bIOpenedTheBase)
                {
                    Close();
                }
                return false;
            }
            // Reply types 255, 22 and 7, or an unreadable frame, take the resync path; bytesRead
            // holds the frame type here, not a byte count.
            if(ReadFrame(out bytesRead, out nr, data) == false || bytesRead == 255 || bytesRead == 22 || bytesRead == 7)
            {
                retries++;
                if(retries > 5)
                {
                    MissingBasecs dlg = new MissingBasecs();
                    dlg.StartPosition = FormStartPosition.CenterParent;
                    dlg.TopMost = true;
                    dlg.ShowDialog();
                    return false;
                }
                Sysout.Get().DisplayUserMessage(EMessageSeverity.TRIGNO_MSG_INFORM, "Resync to USB  (attempt " + retries + ")...");
                bool exception = false;
                // Unless the type is 0xFF, it skips bytes up to the next 0x02 and then reads
                // 5-byte blocks, stopping early if any read fails.
                if(bytesRead != 0xFF)
                {
                    byte[] buf = new byte[1];
                    do
                    {
                        if(!Read(1, buf))
                        {
                            exception = true;
                            break;
                        }
                    } while(buf[0] != 0x02);
                    byte[] data1 = new byte[5];
                    bool keepReading = true;
                    while(keepReading)
                    {
                        if(!Read(5, data1))
                        {
                            exception = true;
                            keepReading = false;
                        }
                        else
                        {
                            keepReading = !exception && data1[0] != 0x14 && data1[1] != 222 && data1[2] != 0x15 && data1[3] != 0x00 && data1[4] != 69;
                        }
                    }
                }
                // A read failure during resync skips the reset and retries the command at once.
                if(exception)
                {
                    if(bIOpenedTheBase)
                    {
                        Close();
                    }
                    return SendCommandWithReplyInternal(command, n, data, out nr, ref retries);
                }
                else
                {
                    Sysout.Get().DisplayUserMessage(EMessageSeverity.TRIGNO_MSG_INFORM, "Resetting, wait 5 sec...");
                    BaseResetDialog.ShowResetDialog();
                    System.Threading.Thread.Sleep(100);
                    // Drops whatever is buffered before and after sending the 0xFA command, so the
                    // retry starts from an empty stream.
                    SLUSBXpressDLL.SI_FlushBuffers(hUSBDevice, 0, 0);
                    SendCommand(0xFA, 0x00, null);
                    System.Threading.Thread.Sleep(5000);
                    SLUSBXpressDLL.SI_FlushBuffers(hUSBDevice, 0, 0);
                    BaseResetDialog.CloseResetDialog();
                    if(bIOpenedTheBase)
                    {
                        Close();
                    }
                    return SendCommandWithReplyInternal(command, n, data, out nr, ref retries);
                }
            }
            // A valid reply type is the command plus one, e.g. 206 expects 207 and 0x50 expects
            // 0x51.
            if(bytesRead != command + 1)
            {
                retries++;
                if(retries > 5)
                {
                    MissingBasecs dlg = new MissingBasecs();
                    dlg.StartPosition = FormStartPosition.CenterParent;
                    dlg.TopMost = true;
                    dlg.ShowDialog();
                    return false;
                }
                Sysout.Get().DisplayUserMessage(EMessageSeverity.TRIGNO_MSG_INFORM, "Invalid reply, retrying...");

                if(bIOpenedTheBase)
                {
                    Close();
                }
                return SendCommandWithReplyInternal(command, n, data, out nr, ref retries);
            }
            // Because of the check above, type 251 arrives only after command 250 (0xFA), which
            // then shows the reset dialog for 3 seconds.
            if (bytesRead == 251)
            {
                BaseResetDialog.ShowResetDialog();                
                System.Threading.Thread.Sleep(3000);
                BaseResetDialog.CloseResetDialog();
            }
            if (retries > 0)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.TRIGNO_MSG_INFORM, "...success!");
            }
            if(bIOpenedTheBase)
            {
                Close();
            }
            return true;
        }
        /// <summary>
        /// Reads a 2-byte header, type then length, and then that many payload bytes into buf; buf
        /// must hold at least the length or Read returns false.
        /// </summary>
        public bool ReadFrame(out int type, out int n, byte[] buf)
        {
            byte[] headerBuffer = new byte[2];
            type = 0;
            n = 0;
            if(!Read(2, headerBuffer))
            {
                return false;
            }
            type = headerBuffer[0];
            n = headerBuffer[1];
            if(n > 0)
            {
                if(!Read(n, buf))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Reads one byte at a time until a read fails, so it returns only after the read timeout
        /// runs out with no data.
        /// </summary>
        public void Flush()
        {
            byte[] buf = new byte[1];
            while(Read(1, buf))
            {
                continue;
            }
        }
        /// <summary>
        /// Reads the base's status and control bytes with command 206 and changes only their low
        /// bits. Bit 0 of status enables sensor info mode and bit 1 simulated data; bit 1 of
        /// control (mask 2) is the econ bit. The new bytes are written back with command 0xB8.
        /// </summary>
        public bool EnableSensorInfoMode(bool bEnable, bool econ, bool simulatedData)
        {
            int sz;
            byte status;
            byte control;
            byte[] temp = new byte[10];
            if(!SendCommandWithReply(206, 0, temp, out sz))
            {
                return false;
            }
            status = temp[1];
            control = temp[2];
            if(bEnable)
            {
                // Clearing both low bits first keeps the two modes exclusive, e.g. status 0x03
                // becomes 0x01.
                status &= 0xFC;
                status |= 1;//enable sensor info mode
                if(econ)
                {
                    control |= 2; //set econ mode control bit
                }
                else
                {
                    control &= 0xFD;
                }
            }
            else
            {
                status &= 0xFC;
                if(simulatedData)
                {
                    status |= 2;//enable simulated data mode
                }
                control &= 0xFD;
            }
            Trace.WriteLine("Setting base status " + "0x" + control.ToString("X4") + " " + "0x" + status.ToString("X4"));
            byte[] cmd = new byte[2] { control, status };
            if (!SendCommandWithReply(0xB8, 2, cmd, out sz))
            {
                return false;
            }
            // Runs only when sensor info mode is being disabled with econ requested; the
            // non-short-circuit & still gives the same result for two bools.
            if(!bEnable & econ)
            {
                // need to start the base so sensors wake up, then stop the base.
                WakeFromIdleDialog.ShowWakeFromIdleDialog();
                StartWithNoTriggers();
                System.Threading.Thread.Sleep(3000);
                WakeFromIdleDialog.CloseWakeFromIdleDialog();
                Stop();
                Flush();
            }
            return true;
        }

        /// <summary>
        /// Asks for one flash segment with command 0x50, sending the segment number high byte
        /// first, e.g. 0x0102 as 0x01, 0x02. The reply must be 34 bytes; its last 32 are copied
        /// into rdata, which must hold 32 bytes.
        /// </summary>
        public bool ReadFlash(int segment, byte[] rdata)
        {
            int sz;
            byte[] buf = new byte[34];
            buf[0] = (byte)(segment >> 8);
            buf[1] = (byte)(segment & 0xff);
            if(!SendCommandWithReply(0x50, 2, buf, out sz))
            {
                return false;
            }
            if(sz != 34)
            {
                return false;
            }
            for(int i = 0; i < 32; i++)
            {
                rdata[i] = buf[i + 2];
            }
            return true;
        }
        /// <summary>
        /// Sends a 2-byte segment number and 32 data bytes with command 0x52. It needs a 34-byte
        /// reply and then a second frame of type 0x5F with the single byte 0x00 before returning
        /// true.
        /// </summary>
        public bool WriteFlash(int segment, byte[] wdata)
        {
            int sz, type;
            byte[] rdata = new byte[34];
            rdata[0] = (byte)(segment >> 8);
            rdata[1] = (byte)(segment & 0xff);
            for(int i = 0; i < 32; i++)
            {
                rdata[i + 2] = wdata[i];
            }
            if(!SendCommandWithReply(0x52, 34, rdata, out sz))
            {
                return false;
            }
            if(sz != 34)
            {
                return false;
            }
            if(!ReadFrame(out type, out sz, rdata))
            {
                return false;
            }
            if(type == 0x5F && sz == 1 && rdata[0] == 0x00)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Erases with command 0x54 and waits for the same 0x5F / 0x00 completion frame as
        /// WriteFlash.
        /// </summary>
        public bool EraseFlash()
        {
            int sz, type;
            byte[] buf = new byte[1];
            if(!SendCommandWithReply(0x54, 0, buf, out sz))
            {
                return false;
            }
            // Raises the timeouts to 2500 for the completion frame and restores 1000 on both the
            // failure and success paths.
            Status = SLUSBXpressDLL.SI_SetTimeouts(2500, 2500);
            if(!ReadFrame(out type, out sz, buf))
            {
                Status = SLUSBXpressDLL.SI_SetTimeouts(1000, 1000);
                return false;
            }
            Status = SLUSBXpressDLL.SI_SetTimeouts(1000, 1000);
            if(type == 0x5F && sz == 1 && buf[0] == 0x00)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads byte 1 of flash segment 0 and caps it at 16; if ReadFlash fails, config stays zero
        /// and 0 is returned.
        /// </summary>
        public int BaseSize()
        {
            byte[] config = new byte[32];
            ReadFlash(0, config);
            if(config[1] <= 16)
            {
                return config[1];
            }
            return 16;
        }
    }
}
