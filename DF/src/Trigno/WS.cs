/*
 * Drives one or more wireless sensor bases over USB and turns their frames into calibrated channel
 * samples. The constructor counts the bases, reads each base's flash to learn which sensor type
 * sits in each of its sixteen slots, and builds a matching sensor object with the stored gains and
 * offsets. Start launches one background ReadThread per base, which configures and arms its base,
 * then loops reading frames into per-sensor queues while holding a lock on the sensors array. Stop
 * returns the system to a trigger-free monitor mode that feeds the status window. Callers must run
 * Config before Start so nSensors, cm and the trigger settings are in place, then drain the queues
 * with GetRawData and decode them with the static ParseFrame family.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using DF.com.evrelix.data;
using Base;

namespace DF.Trigno
{
    /// <summary>
    /// Sensor slots are numbered across bases as base * 16 + slot, so sensors holds sixteen entries
    /// per base. Every per-base array below is indexed by base number, and every per-base bit mask
    /// uses bit n for slot n.
    /// </summary>
    public class WS
    {

        // Defines how many frames the USB queue can handle
        // Setting this to 2 gives us a total of 1 second of frames available on the USB interface
        // If we are delayed any longer than our queue size, the host PC will miss data
        // The minimum queue size is two for no missed data
        public const int QUEUESIZE = 3;

        /// <summary>
        /// Set once in the constructor and used to size every per-base array. When it is zero, the
        /// status-window methods return early and Start creates no reader threads.
        /// </summary>
        public int BaseCount; //number of bases in the system
        /// <summary>
        /// Shared between the caller's thread and every reader thread. Each read loop exits once it
        /// turns false. Start, Stop and StopBase end a run by clearing it and then joining the
        /// threads. A reader that fails also clears it, which stops the readers of all bases, not
        /// only its own.
        /// </summary>
        private bool run = false;
        /// <summary>
        /// Cleared only by Start and Stop. While it is true, GetRawData calls Start instead of
        /// draining data, and Start ends the old readers unless startPause is set.
        /// </summary>
        private bool paused = false;
        /// <summary>
        /// True while the bases stream without triggers to feed the status window. In this mode
        /// ReadThread skips dropped-frame tracking and accepts base frames, and GetConfigControl
        /// builds its tabs only in this mode.
        /// </summary>
        private bool monitorMode = false;
        private List<BaseComms> comms;
        /// <summary>
        /// Number of sensor slots the caller wants, counted from the first slot of base 0.
        /// GetRawData walks slots 0 to nSensors - 1. ProcessDroppedFrames sends filler frames only
        /// to slots whose parent slot is below this number.
        /// </summary>
        public int nSensors;
        public SensorBase[] sensors;
        /// <summary>
        /// Channel flags stored by ConfigNoSensorCheck. The list overload of Config gives each
        /// sensor a block of 25 entries.
        /// </summary>
        public bool[] cm;
        /// <summary>
        /// Frame number of the newest raw frame processed for each base, reset to -1 by Start.
        /// GetRawData stops draining a sensor when the head of its queue carries this number. The
        /// newest frame therefore stays queued until a later frame arrives.
        /// </summary>
        private int[] currentFrame;
        /// <summary>
        /// One bit per slot, bit n for slot n. SetDigitalIOPins stores both pins and spreads the
        /// bits onto the sensors. SendDigIOCommands sends pin 1 and pin 2 to the base.
        /// </summary>
        private ushort[] digIOPin1;
        private ushort[] digIOPin2;
        private ushort[] digIOPin3;
        private int[] samplingMode;
        /// <summary>
        /// Four 16-bit masks per base, with bit j for slot j. The constructor sets the bits from
        /// each slot's sensor type. SetAoFields and SetSensorAoStatus change them later, and the
        /// Get accessors expose them.
        /// </summary>
        private ushort[] aoHF;
        private ushort[] aoLF1;
        private ushort[] aoLF2;
        private ushort[] aoLF3;
        /// <summary>
        /// Written once per base in the constructor, so after the loop it holds the result for the
        /// last base whose SaveSettings call did not throw.
        /// </summary>
        public bool needFirmwareUpdate = false;

        private List<System.Threading.Thread> readThreads = new List<Thread>();
        /// <summary>
        /// Created lazily, so at most one window exists. CloseStatusWindow disposes it and resets
        /// the field to null, which lets the next Display call build a new one.
        /// </summary>
        private Status mStatWin;
        public SensorInfo[][] sensorInfo;
        /// <summary>
        /// The 32-byte header block read from flash block 0 of each base. GetFlash parses it, and
        /// WriteFlashSensorData writes it back unchanged as block 0.
        /// </summary>
        private byte[][] flash;
        private bool flashModiified;
        /// <summary>
        /// Replaced with a fresh array in ConfigNoSensorCheck, which resets every trigger field.
        /// ReadThread, TriggerStart, TriggerStop and ProcessFrame then update the entry for their
        /// own base. The parse methods read these fields to trim data at the start and stop frames.
        /// </summary>
        public TriggerStatus[] trigger;
        /// <summary>
        /// A one-shot flag. If it is set when Start runs, Start leaves the paused readers alone.
        /// The next ReadThread that reaches its arming step takes the start-pause branch and clears
        /// the flag again.
        /// </summary>
        public bool startPause;
        /// <summary>
        /// Set by Init once the crossover dialog has been shown for a system with more than one
        /// base. ReadThread then arms the bases in a coordinated order through baseStartSync.
        /// </summary>
        private bool useMasterSlaveConfiguration;
        /// <summary>
        /// Used only in the crossover configuration. One base arms itself for a start trigger and
        /// then sets this event, and the other base waits on it before starting. The base that arms
        /// first changes between a start-pause run and a normal run.
        /// </summary>
        private AutoResetEvent baseStartSync = new AutoResetEvent(false);
        /// <summary>
        /// Set by a reader after it arms its base outside monitor mode, so a caller can wait until
        /// a base is ready. An AutoResetEvent releases a single waiter for each Set.
        /// </summary>
        public AutoResetEvent baseArmed = new AutoResetEvent(false);

        //use 74 dropped frames as zero we are continuously polling
        public const int FRAMEWAITCOUNT = 74;
        /// <summary>
        /// Counted down once for each dropped-frames frame in ProcessDroppedFrames. When it reaches
        /// zero, every sensor's dropped-frame statistics are updated and the counter is reloaded
        /// with FRAMEWAITCOUNT. Start also reloads it.
        /// </summary>
        private int frameWaitCount;          // Used to decide when to update smitty struct, 74 ~ 1 second

        private const int UPDATEINTERVAL = 1;

        /// <summary>
        /// Row = slot number 0 to 31 (the trailing comments count from 1); column = slotCount - 1.
        /// Each value is the parent slot whose sensor object receives data arriving on that slot.
        /// Example: GetParentSlot(12, 2) reads SlotPairs[12, 1] = 8, and GetParentSlot(9, 3) reads
        /// SlotPairs[9, 2] = 1. Rows 16 to 31 repeat rows 0 to 15 with 16 added. The -1 entries sit
        /// in the three-slot column for rows 12 to 15 and rows 28 to 31.
        /// </summary>
        public int[,] SlotPairs = {{0, 0, 0, 0}, //1
            {1, 1, 1, 1},       //2
            {2, 2, 2, 2},       //3
            {3, 3, 3, 3},       //4
            {4, 0, 0, 0},       //5
            {5, 1, 1, 1},       //6
            {6, 2, 2, 2},       //7
            {7, 3, 3, 3},       //8
            {8, 8, 0, 0},       //9   slot 4 start1
            {9, 9, 1, 1},       //10
            {10, 10, 2, 2},     //11
            {11, 11, 3, 3},     //12
            {12, 8, -1, 0},     //13
            {13,9, -1, 1},      //14
            {14,10, -1, 2},     //15
            {15,11, -1, 3},     //16slot 4 end1
	        {16,16, 16, 16},    //17  slot 8 start1
            {17,17, 17, 17},    //18
            {18,18, 18, 18},    //19
            {19,19, 19, 19},    //20
            {20,16, 16, 16},    //21
            {21,17, 17, 17},    //22
            {22,18, 18, 18},    //23
            {23,19, 19, 19},    //24  slot 8 end1
            {24,24, 16, 16},    //25  slot 12 start1
            {25,25, 17, 17},   //26
            {26,26, 18, 18},   //27
            {27,27, 19, 19},   //28
            {28,24, -1, 16},   //29
            {29,25, -1, 17},   //30
            {30,26,-1, 18},   //31
            {31,27,-1, 19}   //32  slot 12 end 1
            };

        /// <summary>
        /// Talks to the hardware at once: it counts the bases and reads every flash block, so it
        /// needs the bases connected. Each slot first gets a plain SensorBase, and the switch below
        /// replaces it only for the type codes it lists. Codes not listed, such as 8, 15 or 31, and
        /// slots beyond the flash sensor count keep the placeholder.
        /// </summary>
        public WS()
        {
            BaseCount = BaseComms.CountConnectedBases();
            // Sixteen slots are allocated for each base whether or not flash reports that many
            // sensors.
            sensors = new SensorBase[16 * BaseCount];
            for (int i = 0; i < 16 * BaseCount; i++ )
                sensors[i] = new SensorBase();

            currentFrame = new int[BaseCount];
            trigger = new TriggerStatus[BaseCount];
            digIOPin1 = new ushort[BaseCount];
            digIOPin2 = new ushort[BaseCount];
            digIOPin3 = new ushort[BaseCount];
            samplingMode = new int[BaseCount];
            aoHF = new ushort[BaseCount];
            aoLF1 = new ushort[BaseCount];
            aoLF2 = new ushort[BaseCount];
            aoLF3 = new ushort[BaseCount];
            flash = new byte[BaseCount][];
            sensorInfo = new SensorInfo[BaseCount][];
            comms = new List<BaseComms>();
            for (int i = 0; i < BaseCount; i++)
            {
                comms.Add(new BaseComms(i));
                currentFrame[i] = -1;
                // Byte 0 is preset to 0xff before the read. If it is still 0xff afterwards,
                // GetFlash treats the header as absent and reports a sensor count of 16.
                flash[i] = new byte[32];
                flash[i][0] = 255;
                comms[i].ReadFlash(0, flash[i]);
                // The sensor count comes from header byte 1, or 16 when the header is absent. It
                // sizes sensorInfo for this base and limits the per-slot loop below.
                int fc = GetFlash(i);
                sensorInfo[i] = new SensorInfo[fc];
                for (int j = 0; j < fc; j++)
                {
                    sensorInfo[i][j] = new SensorInfo();
                    // Fills sensorInfo[i][j] from flash block j + 1. If that block starts with
                    // 0xff, the SensorInfo keeps its default field values.
                    ReadFlashSensorData(i, j);
                    // Chooses the sensor class from the stored type code, using the same codes as
                    // makeNewSensorObject. The difference is that an unlisted code here keeps the
                    // SensorBase placeholder, while makeNewSensorObject falls back to
                    // SensorTrignoDefault(0). Codes 29 and 30 both produce SensorTrignoMaize.
                    switch (sensorInfo[i][j].Type)
                    {
                        case 0: // Hexagonal active sensor
                            sensors[i * 16 + j] = new SensorTrignoDefault(0);
                            break;
                        case 1: // Snap
                            sensors[i * 16 + j] = new SensorTrignoSpringContact(); break;
                        case 2: // Mini
                            sensors[i * 16 + j] = new SensorTrignoSnapLead(); break;
                        case 3:
                            sensors[i * 16 + j] = new SensorTrignoDefault(3); break;
                        case 4:
                            sensors[i * 16 + j] = new SensorTrignoFSR(); break;
                        case 5:
                            sensors[i * 16 + j] = new SensorTrignoEKG(); break;
                        case 6:
                            sensors[i * 16 + j] = new SensorTrignoLoadCellAdapter(); break;
                        case 7:
                            sensors[i * 16 + j] = new SensorTrignoGoniometerAdapter(); break;
                        case 9:
                            sensors[i * 16 + j] = new SensorTrignoMiniHead(); break;
                        case 10:
                            sensors[i * 16 + j] = new SensorTrignoAnalogAdapter(); break;
                        case 11:
                            sensors[i * 16 + j] = new SensorTrignoIMU(); break;
                        case 12:
                            sensors[i * 16 + j] = new SensorTrignoTriggerAdapter(); break;
                        case 13:
                            sensors[i * 16 + j] = new SensorTrignoDR(); break;
                        case 14:
                            sensors[i * 16 + j] = new SensorTrignoAvanti(); break;
                        case 16:
                            sensors[i * 16 + j] = new SensorTrignoQuattro(); break;
                        case 17:
                            sensors[i * 16 + j] = new SensorTrignoGalileo(); break;
                        case 18:
                            sensors[i * 16 + j] = new SensorTrignoBtSnapLead(); break;
                        case 19:
                            sensors[i * 16 + j] = new SensorTrignoBtSpringContact();
                            break;
                        case 20:
                            sensors[i * 16 + j] = new SensorTrignoBtFSR(); break;
                        case 21:
                            sensors[i * 16 + j] = new SensorTrignoBtEKG(); break;
                        case 22:
                            sensors[i * 16 + j] = new SensorTrignoBtLoadCellAdapter(); break;
                        case 23:
                            sensors[i * 16 + j] = new SensorTrignoBtGoniometerAdapter(); break;
                        case 24:
                            sensors[i * 16 + j] = new SensorTrignoBtMiniHead(); break;
                        case 25:
                            sensors[i * 16 + j] = new SensorTrignoBtAnalogAdapter(); break;
                        case 26:
                            sensors[i * 16 + j] = new SensorTrignoBtTriggerAdapter(); break;
                        case 27:
                            sensors[i * 16 + j] = new SensorTrignoBtDoubleMini(); break;
                        case 28:
                            sensors[i * 16 + j] = new SensorTrignoBtDoubleSnap(); break;
                        case 29:
                            sensors[i * 16 + j] = new SensorTrignoMaize(); break;
                        case 30:
                            sensors[i * 16 + j] = new SensorTrignoMaize(); break;
                        
                    }

                    // Copies the four stored gain and offset pairs onto whichever object now
                    // occupies the slot, whether a new sensor class or the placeholder.
                    for (int k = 0; k < 4; k++)
                    {
                        sensors[i * 16 + j].gain[k] = sensorInfo[i][j].Gain[k];
                        sensors[i * 16 + j].offset[k] = sensorInfo[i][j].Offset[k];
                    }

                    // Bit j of the four masks is set by type. Type 11 clears all four bits. Types
                    // 12 and 13 set only the high-frequency bit. Any type of 14 or more whose mode
                    // exceeds 7 clears all four. Every other slot gets all four bits set.
                    if (sensorInfo[i][j].Type == 11)
                    {
                        aoHF[i] = SetBit(aoHF[i], j, false);
                        aoLF1[i] = SetBit(aoLF1[i], j, false);
                        aoLF2[i] = SetBit(aoLF2[i], j, false);
                        aoLF3[i] = SetBit(aoLF3[i], j, false);
                    }
                    else if (sensorInfo[i][j].Type == 12 || sensorInfo[i][j].Type == 13)
                    {
                        aoHF[i] = SetBit(aoHF[i], j, true);
                        aoLF1[i] = SetBit(aoLF1[i], j, false);
                        aoLF2[i] = SetBit(aoLF2[i], j, false);
                        aoLF3[i] = SetBit(aoLF3[i], j, false);
                    }
                    else if (sensorInfo[i][j].Type >= 14 && sensorInfo[i][j].mode > 7)
                    {
                        aoHF[i] = SetBit(aoHF[i], j, false);
                        aoLF1[i] = SetBit(aoLF1[i], j, false);
                        aoLF2[i] = SetBit(aoLF2[i], j, false);
                        aoLF3[i] = SetBit(aoLF3[i], j, false);
                    }
                    else
                    {
                        aoHF[i] = SetBit(aoHF[i], j, true);
                        aoLF1[i] = SetBit(aoLF1[i], j, true);
                        aoLF2[i] = SetBit(aoLF2[i], j, true);
                        aoLF3[i] = SetBit(aoLF3[i], j, true);
                    }

                }

                //when false causes firmware update
                try
                {
                    // The saved result is negated, so a false return from SaveSettings marks a
                    // firmware update as needed. Any exception is swallowed and leaves the
                    // previous value in place.
                    needFirmwareUpdate = !WSSettingsManager.Get().SaveSettings(false, i);
                }
                catch
                {
                
                }


            }
        }

        /// <summary>
        /// Only makes sure the window object exists. IconClickDisplayStatusWindows also calls
        /// showStatusWin to bring it up.
        /// </summary>
        public void DisplayStatusWindow()
        {
            // Ensure there is a status window open
            if (BaseCount == 0)
                return;

            if (mStatWin == null)
                mStatWin = new Status(this);
        }
        public void IconClickDisplayStatusWindows()
        {
            if (BaseCount == 0)
                return;

            if (mStatWin == null)
                mStatWin = new Status(this);
            mStatWin.showStatusWin();
        }


        /// <summary>
        /// Has no effect while any reader is running. Otherwise it marks monitor mode and lets
        /// Start launch trigger-free readers.
        /// </summary>
        public void StartMonitorMode()
        {
            // Check if reader is running, and kill it if it is in other mode
            if (!run)
            {
                monitorMode = true;
                Start();
            }
        }

        /// <summary>
        /// Function to be called before initial Config and Start calls.
        /// If multiple bases are on the system, it now tests for the trigger crossover cable and
        /// sets the hardware to use this cable for board-to-board triggering.
        /// </summary>
        /// <returns>returns false if something is wrong with the hardware</returns>
        public bool Init()
        {
            // The crossover dialog is shown at most once per instance. The flag is set whatever
            // the dialog reports, so every later run on a multi-base system uses the coordinated
            // arming in ReadThread. The method then returns true in every case.
            if (BaseCount > 1 && !useMasterSlaveConfiguration)
            {
                CrossoverTriggerCheck c = new CrossoverTriggerCheck(this);
                c.ShowDialog();
                useMasterSlaveConfiguration = true;
            }


            DisplayStatusWindow();
            StartMonitorMode();
            return true;
        }

        /// <summary>
        /// Attempts to use the crossover cable to communicate between bases
        /// </summary>
        /// <returns>boolean if it worked</returns>
        public bool CheckTriggerCrossoverCable()
        {
            // Uses only bases 0 and 1, so it expects at least two bases. The two frame out-values
            // are overwritten by each ReadFrame call.
            int frameType = -1;
            int frameLength = -1;
            byte[] buf = new byte[256];

            // The bases are opened here and closed again before returning, so this check must run
            // while no reader thread holds them.
            if (!comms[0].Open())
                return false;

            if (!comms[1].Open())
                return false;


            // start the bases one by one
            if (!comms[0].StartWithStartTrigger())
            {
                comms[0].Close();
                comms[1].Close();
                return false;
            }

            // Base 0 is armed to wait for a start trigger before base 1 is started plainly. A
            // start-trigger frame (type 5) arriving on base 0 is then taken as proof that the
            // cable links the two bases.
            if (!comms[1].Start())
            {
                comms[0].Close();
                comms[1].Close();
                return false;
            }

            // wait for the start trigger frame on the first base
            bool startTriggerGood = false;


            Stopwatch s = new Stopwatch();

            s.Start();
            // Elapsed.Seconds is the whole-seconds part of the elapsed time, so the loop runs for
            // about one second. A failed ReadFrame ends it early, and the result stays false.
            while (!startTriggerGood && s.Elapsed.Seconds < 1)
            {
                if (!comms[0].ReadFrame(out frameType, out frameLength, buf))
                    break;
                if (frameType == 5) // start trigger frame
                    startTriggerGood = true;
            }

            // if so then we set the flag to make the crossover cable the default option
            s.Stop();
            // Both bases are stopped before their buffers are flushed and the bases closed, so no
            // frame is left in a buffer for the next session.
            comms[0].Stop();
            comms[1].Stop();
            comms[0].Flush();
            comms[1].Flush();



            // close them again  for finishing this function
            comms[0].Close();
            comms[1].Close();

            return startTriggerGood;
        }

        public ushort GetDigitalIOPin1(int baseID)
        {
            return digIOPin1[baseID];
        }

        public ushort GetDigitalIOPin2(int baseID)
        {
            return digIOPin2[baseID];
        }

        public ushort GetAoHf(int baseID)
        {
            return aoHF[baseID];
        }

        public ushort GetAoLf1(int baseID)
        {
            return aoLF1[baseID];
        }

        public ushort GetAoLf2(int baseID)
        {
            return aoLF2[baseID];
        }

        public ushort GetAoLf3(int baseID)
        {
            return aoLF3[baseID];
        }

        public void SetAoFields(int baseID, ushort hf, ushort lf1, ushort lf2, ushort lf3)
        {
            aoHF[baseID] = hf;
            aoLF1[baseID] = lf1;
            aoLF2[baseID] = lf2;
            aoLF3[baseID] = lf3;
        }

        /// <summary>
        /// Sets or clears the same bit in all four masks. Example: with all masks at 0x0000,
        /// sensorNum 3 with enable true gives 0x0008 in each mask.
        /// </summary>
        public void SetSensorAoStatus(int baseID, int sensorNum, bool enable)
        {
            ushort localHf = aoHF[baseID];
            ushort localLf1 = aoLF1[baseID];
            ushort localLf2 = aoLF2[baseID];
            ushort localLf3 = aoLF3[baseID];

            localHf = SetBit(localHf, sensorNum, enable);
            localLf1 = SetBit(localLf1, sensorNum, enable);
            localLf2 = SetBit(localLf2, sensorNum, enable);
            localLf3 = SetBit(localLf3, sensorNum, enable);

            aoHF[baseID] = localHf;
            aoLF1[baseID] = localLf1;
            aoLF2[baseID] = localLf2;
            aoLF3[baseID] = localLf3;
        }

        /// <summary>
        /// Stores the two masks, then gives each of the base's sixteen sensors a two-bit digitalIO
        /// value (pin 2 bit &lt;&lt; 1 | pin 1 bit). Example: pin1 = 0b101 and pin2 = 0b011 give
        /// slot 0 the value 3, slot 1 the value 2 and slot 2 the value 1.
        /// </summary>
        public void SetDigitalIOPins(int baseID, ushort pin1, ushort pin2)
        {
            digIOPin1[baseID] = pin1;
            digIOPin2[baseID] = pin2;

            // update local structures with new digital io to reflect new values
            for (int i = baseID * 16; i < baseID * 16 + 16; i++)
            {
			            
                byte temp;

                // The parameters are local copies, so shifting them right after each slot walks
                // through the bits without touching the stored masks.
                temp = (byte)(pin2 & 1);
                temp <<= 1;		
                temp |= (byte)(pin1 & 1);
			
                sensors[i].digitalIO = temp;
			
                // Shift over one bit to get next pin for next sensor
                pin1 >>= 1;
                pin2 >>= 1;
            }
        }

        /// <summary>
        /// BitArray numbers the bits from the least significant bit of the first byte. Offset n
        /// therefore equals (bits &gt;&gt; n) &amp; 1. An offset outside 0 to 15 makes the indexer
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private bool GetBit(ushort bits, int offset)
        {
            byte[] b = new byte[2];
            b[0] = (byte)(bits & 0x00FF);
            b[1] = (byte)(bits >> 8);

            BitArray arr = new BitArray(new byte[] { b[0], b[1] });
            return arr[offset];
        }

        /// <summary>
        /// Uses the same bit numbering as GetBit and returns a new value; the argument is not
        /// modified. Example: SetBit(0x0100, 8, false) returns 0x0000, and SetBit(0x0000, 15, true)
        /// returns 0x8000.
        /// </summary>
        private ushort SetBit(ushort bits, int offset, bool bit)
        {
            byte[] b = new byte[2];
            b[0] = (byte)(bits & 0x00FF);
            b[1] = (byte)(bits >> 8);

            BitArray arr = new BitArray(new byte[] { b[0], b[1] });
            arr.Set(offset, bit);

            byte[] ret = new byte[2];
            arr.CopyTo(ret, 0);

            return (ushort)(ret[0] + (ret[1] << 8));
        }

        // We must call this before calling Start()
        // Sensors not all paras packed beginning...
        public bool ConfigNoSensorCheck(int nSensors, bool[] cm, bool startTrig, bool stopTrig)
        {
            //Reset the trigger stuff for this new configuration
            trigger = new TriggerStatus[BaseCount];
            // The fresh array resets every trigger field of each base, including the received
            // flags, the start and stop frames and startFlag. Only the two requested flags are
            // then set.
            for (int i = 0; i < BaseCount; i++)
            {
                trigger[i].startTrig = startTrig;
                trigger[i].stopTrig = stopTrig;
            }

            this.cm = cm;

            this.nSensors = nSensors;
            // cm and nSensors are stored before this check, so a false return still replaces them.
            // Example: 17 sensors need Math.Ceiling(1.0625) = 2 bases, so the call fails when only
            // one base is connected.
            if (Math.Ceiling(nSensors / 16.0) > BaseCount)
                return false;

            return true;
        }

        /// <summary>
        /// Config fails at once if the sensor count needs more bases than are present. Otherwise
        /// the ConfigCheck dialog appears only when some requested sensor is missing, and choosing
        /// OK accepts the configuration anyway.
        /// </summary>
        public bool Config(int nSensors, bool[] cm, bool startTrig, bool stopTrig)
        {
            if (!ConfigNoSensorCheck(nSensors, cm, startTrig, stopTrig))
                return false;

            //Set the cm array, and check if it makes sense
            ConfigCheck d = new ConfigCheck(this);
            // The dialog is built before AllSensorsPresent is called, but it is shown only when
            // that check fails.
            if (!d.AllSensorsPresent())
            {
                DialogResult res =
                    d.ShowDialog();
                if (res != DialogResult.OK)
                    return false;
            }


            return true;
        }

        /// <summary>
        /// Builds cm from the sensors' configured channels and then applies the same checks as the
        /// other overload.
        /// </summary>
        public bool Config(List<SensorBase> sensorList, bool startTrig, bool stopTrig)
        {
            // Takes the sensor count from the last list entry, so the list is expected to end with
            // the highest-numbered sensor. An empty list makes sensorList[Count - 1] throw
            // ArgumentOutOfRangeException.
            int nSensors = (int)Math.Floor(sensorList[sensorList.Count - 1].Number);
            var cm = new bool[nSensors * 25];
            for (int i = 0; i < cm.Length; i++)
                cm[i] = false;

            //might break by adding in extra modes for the approprite sensors
            foreach (SensorBase s in sensorList)
            {
                // Sensor numbers start at 1 and each sensor owns 25 flags. Example: Number 3
                // starts at index (3 - 1) * 25 = 50.
                int index = (int)Math.Floor((s.Number - 1) * 25);
                // For SensorTrignoAcc the first flag of its block is left false, and the
                // configured channels are walked twice, once in each loop, so the flags set run on
                // from the first loop into the second.
                if (s is SensorTrignoAcc)
                {
                    index++;
                    foreach (var c in s.OwnedCDPDs.Where(t => t.IChan != null && t.IChan.Configured))
                    {
                        cm[index] = true;
                        index++;
                    }
                }
                // Sets one flag per owned channel that exists and is marked Configured, in the
                // order OwnedCDPDs lists them.
                foreach (var c in s.OwnedCDPDs.Where(t => t.IChan != null).ToList().Where(t => t.IChan.Configured))
                {
                    cm[index] = true;
                    index++;
                }
            }

            //Set the cm array, and check if it makes sense
            if (!ConfigNoSensorCheck(nSensors, cm, startTrig, stopTrig))
                return false;

            ConfigCheck d = new ConfigCheck(this);
            if (!d.AllSensorsPresent())
            {
                DialogResult res =
                    d.ShowDialog();
                if (res != DialogResult.OK)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Applies per-slot bit rules to the four masks of the given settings and returns it. Type
        /// 11 clears all four bits. Type 12 keeps only the high-frequency bit. Type 14 clears all
        /// four when its mode exceeds 7 and sets all four otherwise. Every other type sets all
        /// four.
        /// </summary>
        public WSSettings ConfigAoMask(WSSettings s)
        {
            // The bit index is the slot number alone, so on a multi-base system each base writes
            // the same sixteen bits, and the last base processed decides each one.
            for (int baseID = 0; baseID < BaseCount; baseID++)
                for (int i = 0; i < sensorInfo[baseID].Length; i++)
                    if (sensorInfo[baseID][i].Type == 11)
                    {
                        s.AoHf = SetBit(s.AoHf, i, false);
                        s.AoLf1 = SetBit(s.AoLf1, i, false);
                        s.AoLf2 = SetBit(s.AoLf2, i, false);
                        s.AoLf3 = SetBit(s.AoLf3, i, false);
                    }
                    else if (sensorInfo[baseID][i].Type == 12)
                    {
                        s.AoHf = SetBit(s.AoHf, i, true);
                        s.AoLf1 = SetBit(s.AoLf1, i, false);
                        s.AoLf2 = SetBit(s.AoLf2, i, false);
                        s.AoLf3 = SetBit(s.AoLf3, i, false);
                    }
                    else if (sensorInfo[baseID][i].Type == 14 && sensorInfo[baseID][i].mode > 7)
                    {
                        s.AoHf = SetBit(s.AoHf, i, false);
                        s.AoLf1 = SetBit(s.AoLf1, i, false);
                        s.AoLf2 = SetBit(s.AoLf2, i, false);
                        s.AoLf3 = SetBit(s.AoLf3, i, false);
                    }
                    else if (sensorInfo[baseID][i].Type == 14 && sensorInfo[baseID][i].mode <= 7)
                    {
                        s.AoHf = SetBit(s.AoHf, i, true);
                        s.AoLf1 = SetBit(s.AoLf1, i, true);
                        s.AoLf2 = SetBit(s.AoLf2, i, true);
                        s.AoLf3 = SetBit(s.AoLf3, i, true);
                    }
                    else
                    {
                        s.AoHf = SetBit(s.AoHf, i, true);
                        s.AoLf1 = SetBit(s.AoLf1, i, true);
                        s.AoLf2 = SetBit(s.AoLf2, i, true);
                        s.AoLf3 = SetBit(s.AoLf3, i, true);
                    }
            return s;
        }

        // Start monitoring EMG sensors.
        // This is either called as the very first command
        // or after a false return from GetRawData()
        public bool Start()
        {
            // Reused for each base below because the configuration helpers take the comm object by
            // reference.
            BaseComms currComm;

            // Write the configuration down to the global settings
            for (int i = 0; i < BaseCount; i++)
                WSSettingsManager.Get().SaveSettings(true, i);

            // A running monitor-mode reader is ended first and monitor mode is switched off, so
            // this call starts a data-collection run. When Stop calls Start, run is already false,
            // so this block is skipped and monitor mode stays on.
            if (monitorMode && run)
            {
                run = false;
                foreach (Thread t in readThreads)
                    t.Join();

                monitorMode = false;
            }


            // A collection run that is not paused cannot be restarted. The message box is shown on
            // the calling thread and Start returns false.
            if (run && !paused)
            {
                MessageBox.Show("Start called while running.");
                return false;
            }


            // A paused run is ended here unless startPause asks for it to be resumed.
            if (paused && !startPause)
            {
                run = false;
                foreach (Thread t in readThreads)
                    t.Join();
                paused = false;
            }


            // Should really clear this out!
            for (int i = 0; i < BaseCount; i++) //If this is 0 there are no bases connected and the following loops aren't correct at all
            {
                // Resetting currentFrame to -1 means no queued frame number can match it, so
                // GetRawData's early cutoff does not fire until the new readers process a frame.
                trigger[i].startSample = 0;
                currentFrame[i] = -1;
            }

            // Every sensor's queues are emptied so that no frame from the previous run reaches the
            // new one.
            for (int i = 0; i < 16 * BaseCount; i++)
            {
                sensors[i].lastFrame = -1;
                sensors[i].FlushQueues();
            }


            // "Wake up/setup" all the devices this run
            for (int i = 0; i < BaseCount; i++)
            {
                // Each base receives its stored configuration before the readers start. Exceptions
                // are ignored, and ReadThread applies the same configuration again.
                currComm = comms[i];
                try //Check if sensor Settings File is available, else use first item default
                {
                    TrignoUtils.SetDataGatheringConfigurationFromSettings(
                        WSSettingsManager.Get().Settings[i],
                        false,
                        ref currComm
                        );
                }
                catch
                {

                }
            }
            // The wait is sent through base 0 only.
            currComm = comms[0];
            TrignoUtils.Wait(10, ref currComm);
            //Set the waiting time for every dropped frame to be greater than a second, thus, immidiate update.
            frameWaitCount = FRAMEWAITCOUNT;


            // Get the reader going

            readThreads.Clear();

            // At most two bases are expected here. GetRawData, GetSensorType, GetSensorFirmware
            // and GetSensorMode only tell base 0 apart from base 1.
            System.Diagnostics.Trace.Assert(BaseCount <= 2);

            for (int i = 0; i < BaseCount; i++)
            {
                // One background thread per base, each given its base number. IsBackground lets
                // the process exit without joining them. run is set true before the first thread
                // starts so its loop does not end at once. The 100 ms sleep spaces out the starts.
                Thread t = new Thread(ReadThread);
                t.IsBackground = true;
                run = true;
                t.Start((object)i);
                Thread.Sleep(100);
                readThreads.Add(t);
            }

            return true;
        }

        public bool Stop()
        {
            paused = false;
            // Only a collection run is ended here; a reader that is already in monitor mode is
            // left running.
            if (run && !monitorMode)
            {
                run = false;
                foreach (Thread t in readThreads)
                    t.Join();
            }

            // Stop always returns to monitor mode. A run that ended with run false is restarted in
            // monitor mode, so the status window keeps live data; a monitor mode still running is
            // left running.
            if (!run)
            {
                monitorMode = true;
                Start();
            }

            return true;

        }

        /// <summary>
        /// Ends any reader, including a monitor-mode one, and does not restart anything. The thread
        /// list is copied before the joins.
        /// </summary>
        public void StopBase()
        {
            if (run)
            {
                run = false;
                foreach (Thread t in readThreads.ToList())
                    t.Join();
            }
        }

        public void CloseStatusWindow()
        {
            if (mStatWin != null)
            {
                mStatWin.Close();
                mStatWin.Dispose();
                mStatWin = null;
            }
        }

        public int GetSensorId(int i)
        {
            return sensors[i].sensorID;
        }

        /// <summary>
        /// Named semaphores are shared by every process on the machine. Keeping the handle in a
        /// static field holds the name open for as long as this process lives.
        /// </summary>
        private static System.Threading.Semaphore sem;

        public static bool InstanceRunning()
        {
            bool createdNew;
            // createdNew is false when a semaphore of that name already exists, whether it came
            // from another process or an earlier call in this process. A second call in the same
            // process therefore returns true.
            sem = new System.Threading.Semaphore(0, 1, "EvrelixWirelessSensors", out createdNew);
            if (!createdNew)
                return true;
            return false;
        }

        public List<BaseComms> BaseCommsInstances
        {
            get
            {
                return comms;
            }
        }

        /// <summary>
        /// Moves queued raw frames of slots 0 to nSensors - 1 into frames[i], so frames must hold
        /// at least nSensors lists. It returns false when no run is active or when any sensor has
        /// reached the stop frame. While paused it calls Start and returns true without adding
        /// anything. Unlike the other overload it leaves frames after the stop frame in the queue.
        /// </summary>
        public bool GetRawData(List<Frame>[] frames, List<SensorBase> s) //return a list of data for each
        {
            bool stopWaitingOnStopTrigger = false;

            // Original way of getting the data when the read thread is running
            if (paused)
            {
                Start();
                return true;
            }

            if (!run)
                return false;

            lock (sensors)
            {
                for (int i = 0; i < nSensors; i++)
                {
                    // Slots 0 to 15 use base 0's frame and trigger state; every higher slot uses
                    // base 1's.
                    int whichBase = i < 16 ? 0 : 1;

                    //all the data for this sensor
                    int temp = sensors[i].GetRawFrameCount();
                    // The count is taken once. ReadThread adds frames only while it holds the same
                    // lock, so the queue cannot grow during this loop. Example: with frames 117 to
                    // 120 queued and currentFrame at 120, three frames are moved and 120 stays
                    // queued.
                    for (int j = 0; j < temp; j++)
                    {
                        //if this frame is the current frame we stop
                        if (sensors[i].GetRawFrameNumber() == currentFrame[whichBase])
                            break;
                        Frame f = sensors[i].GetRawFrame();

                        // Add this data to the list and empty the buffer
                        frames[i].Add(f);

                        // if the stop trigger has gone off and we already added the stop frame
                        // we stop adding data to the list from that sensor
                        if (trigger[whichBase].stopTrigReceived && f.frameNumber >= trigger[whichBase].stopFrame)
                        {
                            // The stop frame itself has already been added. Only this sensor stops
                            // draining; the other sensors are still drained before the method
                            // returns false.
                            stopWaitingOnStopTrigger = true;
                            break;
                        }
                    }
                }
            }

            if (!stopWaitingOnStopTrigger)
                return true;

            return false;
        }

        /// <summary>
        /// Works like the overload above, except that once a sensor reaches the stop frame its
        /// remaining queue is flushed.
        /// </summary>
        public bool GetRawData(List<Frame>[] frames)
        {
            bool stopWaitingOnStopTrigger = false;

            // Original way of getting the data when the read thread is running
            if (paused)
            {
                Start();
                return true;
            }

            if (!run)
                return false;

            lock (sensors)
            {
                for (int i = 0; i < nSensors; i++)
                {
                    int whichBase = i < 16 ? 0 : 1;

                    //all the data for this sensor
                    int temp = sensors[i].GetRawFrameCount();
                    for (int j = 0; j < temp; j++)
                    {
                        //if this frame is the current frame we stop
                        if (sensors[i].GetRawFrameNumber() == currentFrame[whichBase])
                            break;
                        Frame f = sensors[i].GetRawFrame();

                        // Add this data to the list and empty the buffer
                        frames[i].Add(f);

                        // if the stop trigger has gone off and we already added the stop frame
                        // we stop adding data to the list from that sensor
                        if (trigger[whichBase].stopTrigReceived && f.frameNumber >= trigger[whichBase].stopFrame)
                        {
                            // Discards whatever is queued behind the stop frame so the next call
                            // does not return it.
                            sensors[i].Flush();
                            stopWaitingOnStopTrigger = true;
                            break;
                        }
                    }
                }
            }

            if (!stopWaitingOnStopTrigger)
                return true;

            return false;
        }

        /// <summary>
        /// Sends pin 2 and then pin 1 as big-endian 16-bit values in one four-byte command 180.
        /// Example: pin2 = 0x0102 and pin1 = 0x0304 give the bytes 01 02 03 04. The reply length is
        /// not examined.
        /// </summary>
        public void SendDigIOCommands(int baseOffset)
        {
            byte[] data = new byte[4];
            int replyLength;

            data[0] = (byte)(digIOPin2[baseOffset] >> 8);
            data[1] = (byte)(digIOPin2[baseOffset]);
            data[2] = (byte)(digIOPin1[baseOffset] >> 8);
            data[3] = (byte)(digIOPin1[baseOffset]);

            // A failed command clears run, which ends the readers of every base, and closes this
            // base.
            if (!comms[baseOffset].SendCommandWithReply(180, 4, data, out replyLength))
            {
                run = false;
                comms[baseOffset].Close();
                return;
            };

        }

        // Thread that continually reads from hardware on the base
        private void ReadThread(object param)
        {
            // Initialize variables
            int baseOffset = (int)param;
            int frameType;
            int frameLength;
            bool success;
            // Receives each frame's payload. It is reused for every frame, so bytes beyond a short
            // frame still hold data from earlier frames.
            byte[] buf = new byte[256];
            // Frame counter of the previous data or dropped-frames frame on this base, -1 until
            // the first one. While it is -1, ProcessDroppedUSBFrames does no gap filling.
            int frameCounter = -1;
            int currentFrameCounter = -1;
            // Last frame number seen for each slot of this base. It is used to create filler
            // frames for slots that missed a counter.
            int[] lastFrame = new int[16];
            BaseComms currComm;
            WSSettings currSettings;


            // Resets the update-ignore count of sensors 0 to 15, which are base 0's entries,
            // whichever base this thread serves.
            for (int i = 0; i < 16; i++)
            {
                lastFrame[i] = -1;
                sensors[i].ResetUpdateIgnoreCount();
            }

            // A base that cannot be opened clears run, so the other readers stop as well.
            if (!comms[baseOffset].Open())
            {
                run = false;
                return;
            }

            // The SensorSampleMode entries written below go into the arrays of the object returned
            // for this base.
            currComm = comms[baseOffset];
            currSettings = WSSettingsManager.Get().Settings[baseOffset];
            // "Wake up/setup" all the devices
            TrignoUtils.SetDataGatheringConfigurationFromSettings(
                currSettings,
                monitorMode,
                ref currComm
                );

            //update the sensor's information about gains and output data from the GDFW
            for (int i = 0; i < 16; i++)
            {
                // Copies the base's digital output and sampling-mode settings onto the sensor
                // objects. ConfigSensor then runs for all sixteen slots before any SlotCount is
                // read below.
                sensors[i + baseOffset * 16].dio_1 = currSettings.DigitalOutput1[i];
                sensors[i + baseOffset * 16].dio_2 = currSettings.DigitalOutput2[i];
                sensors[i + baseOffset * 16].dio_3 = currSettings.DigitalOutput3[i];
                sensors[i + baseOffset * 16].SensorSamplingMode = currSettings.SensorSampleMode[i];
                //Now deal with adding new cdpds and ich channels
                sensors[i + baseOffset * 16].ConfigSensor();
            }

            // A sensor that occupies several slots claims its partner slots. Slots 0 to 3 with a
            // SlotCount of 2, 3 or 4 claim slot + 4, then + 8, then + 12. Slots 8 to 11 with a
            // SlotCount of 2 claim slot + 4. Each claimed slot gets sampling mode 0x03FF and the
            // same SlotCount. Example: slot 1 with SlotCount 3 claims slots 5 and 9, and SlotPairs
            // maps both back to slot 1.
            for (int i = 0; i < 16; i++)
                if (i < 4)
                {
                    switch (sensors[i + baseOffset * 16].SlotCount)
                    {
                        case 1:
                            break;
                        case 2:
                            currSettings.SensorSampleMode[i + 4] = 0x03FF;//1024;
                            sensors[i + 4 + baseOffset * 16].SlotCount = 2;
                            break;
                        case 3:
                            currSettings.SensorSampleMode[i + 4] = 0x03FF;//MIGHT BE 1024;
                            currSettings.SensorSampleMode[i + 8] = 0x03FF;//MIGHT BE 1024;
                            sensors[i + 4 + baseOffset * 16].SlotCount = 3;
                            sensors[i + 8 + baseOffset * 16].SlotCount = 3;
                            break;
                        case 4:
                            currSettings.SensorSampleMode[i + 4] = 0x03FF;//1024 MIGHT BE 1024;
                            currSettings.SensorSampleMode[i + 8] = 0x03FF;//1024 MIGHT BE 1024;
                            currSettings.SensorSampleMode[i + 12] = 0x03FF;//1024 MIGHT BE 1024;
                            sensors[i + 4 + baseOffset * 16].SlotCount = 4;
                            sensors[i + 8 + baseOffset * 16].SlotCount = 4;
                            sensors[i + 12 + baseOffset * 16].SlotCount = 4;
                            break;
                        default:
                            break;
                    }
                }
                else if (i > 7 && i < 12)
                {
                    // Only slots 8 to 11 are checked here. Slots 4 to 7 and 12 to 15 are only
                    // claimed, never examined themselves.
                    int slotCount = sensors[i + baseOffset * 16].SlotCount;
                    if (slotCount == 2)
                    {
                        currSettings.SensorSampleMode[i + 4] = 0x03FF;//1024 MIGHT BE 1024;
                        sensors[i + 4 + baseOffset * 16].SlotCount = 2;
                    }
                }
            // print out the changes for each sensor to the Settings of the current base
            TrignoUtils.SetDataGatheringConfigurationFromSettings(
                currSettings,
                monitorMode,
                ref currComm
                );
            
            // If the user specifies stop trigger, start trigger, or both,
            // we must register the Trigno HID device on the USB interface
            trigger[baseOffset].startTrigReceived = false;
            // The received flags and startFlag are cleared before arming, so no trigger from an
            // earlier run carries over.
            trigger[baseOffset].stopTrigReceived = false;
            trigger[baseOffset].startFlag = false;


            //this is a configuration using the trigger crossover cable
            if (!useMasterSlaveConfiguration)
            {
                // Outside the crossover configuration the order of checks is: the one-shot
                // start-pause, then monitor mode, then whichever triggers were requested. Only the
                // trigger branches set baseArmed.
                if (startPause)
                {
                    startPause = false;

                    // Kick off timer, the software should have the LMDS_Stop/LMDS_Init sequence fixed by now
                    success = comms[baseOffset].StartWithNoTriggers();
                }
                else if (monitorMode)
                {
                    // If a Start or StopBase cleared run during this one-second wait, the thread
                    // closes its base and returns without starting it.
                    Thread.Sleep(1000);
                    //run just got set to false, returning
                    if (!run)
                    {
                        comms[baseOffset].Close();
                        return;
                    }
                    success = comms[baseOffset].StartWithNoTriggers();
                }
                else if (trigger[baseOffset].startTrig && trigger[baseOffset].stopTrig)
                {
                    success = comms[baseOffset].StartWithTriggers();
                    baseArmed.Set();
                }
                else if (trigger[baseOffset].startTrig)
                {
                    success = comms[baseOffset].StartWithStartTrigger();
                    baseArmed.Set();
                }
                else if (trigger[baseOffset].stopTrig)
                {
                    success = comms[baseOffset].StartWithStopTrigger();
                    baseArmed.Set();
                }
                else
                {
                    success = comms[baseOffset].Start();
                    baseArmed.Set();
                }
            }
            else //we want to use the trigger crossover cable
            {
                // Crossover start-pause: base 0 arms for a start trigger and releases base 1,
                // which then starts plainly. The trigger frame then reaches base 0 through the
                // crossover cable, and base 0 is marked as waiting for a start trigger.
                if (startPause)
                {
                    startPause = false;

                    if (baseOffset == 0)
                    {
                        trigger[baseOffset].startTrig = true;
                        success = comms[baseOffset].StartWithStartTrigger();
                        baseStartSync.Set();
                    }
                    else
                    {
                        baseStartSync.WaitOne();
                        success = comms[baseOffset].Start();
                    }
                }
                else if (monitorMode)
                {
                    Thread.Sleep(1000);
                    //run just got set to false, returning
                    if (!run)
                    {
                        comms[baseOffset].Close();
                        return;
                    }
                    success = comms[baseOffset].StartWithNoTriggers();
                }
                else if (baseOffset == 0)
                {
                    // Normal crossover run: base 0 waits until base 1 has armed itself for a start
                    // trigger. Base 0 then either arms for a start trigger too or starts plainly.
                    // The plain start pauses 100 ms before setting baseArmed.
                    baseStartSync.WaitOne();
                    if (trigger[baseOffset].startTrig)
                    {
                        success = comms[baseOffset].StartWithStartTrigger();
                        baseArmed.Set();
                    }
                    else
                    {
                        success = comms[baseOffset].Start();
                        Thread.Sleep(100);
                        baseArmed.Set();
                    }
                }
                else
                {
                    // The second base always waits for a start trigger in crossover runs, so its
                    // data lines up with the moment the first base starts.
                    trigger[baseOffset].startTrig = true;
                    success = comms[baseOffset].StartWithStartTrigger();
                    baseStartSync.Set();
                }

            }

            // The message box is shown from the reader thread. Clearing run also ends the readers
            // of the other bases.
            if (!success)
            {
                MessageBox.Show("Could not start base.");
                run = false;
                comms[baseOffset].Close();
                return;
            }


            // Empties the queues of this base's sixteen slots so that nothing from before arming
            // is returned.
            for (int i = 0; i < 16; i++)
                sensors[i + baseOffset * 16].Flush();

            // Each frame is read, its length checked, and then handled under the sensors lock. A
            // read failure leaves through the early return below and skips the final flush.
            while (run)
            {
                // Get data from the base
                if (!comms[baseOffset].ReadFrame(out frameType, out frameLength, buf))
                {
                    comms[baseOffset].Stop();
                    comms[baseOffset].Close();
                    run = false;
                    return;
                }


                // Check if we threw out some data and need to refresh
                if (frameType >= FRAMETYPES.Length || FRAMETYPES[frameType] != frameLength)
                {
                    // FRAMETYPES holds the expected length for each type. An unknown type, a type
                    // mapped to -1, or a length mismatch means the byte stream is out of step.
                    byte[] data = new byte[1];
                    byte[] info = new byte[5];
                    byte[] extra = new byte[16];

                    // Resynchronises by skipping bytes until a 0x02 byte is found and then
                    // checking the next five bytes against a fixed header. The search repeats
                    // until the header matches, after which sixteen more bytes are discarded and a
                    // warning is shown.
                    do
                    {
                        data[0] = 0;
                        while (data[0] != 0x02)
                            comms[baseOffset].Read(1, data);

                        comms[baseOffset].Read(5, info);
                    }
                    while (info[0] != 20 || info[1] != 0xDE || info[2] != 0x15 || info[3] != 0x00 || info[4] != 0x45);

                    comms[baseOffset].Read(16, extra);

                    var s = Sysout.Get();
                    s.DisplayUserMessage(EMessageSeverity.Warning, "USB resynchronization occurred.");
                    continue;
                }

                // The whole frame is handled under the lock shared with GetRawData, so a sensor is
                // never read while its queue or fields are half-updated.
                lock (sensors)
                {

                    // Check if we dropped frames
                    if (!monitorMode)
                        switch (frameType)
                        {
                            // During a collection run, base frames are skipped: continue leaves
                            // the lock and moves to the next read without reaching the second
                            // switch.
                            case 20: // Base frame
                                continue;
                            case 7:  // Dropped frames
                            case 21: // Data frame
                                // The frame counter is big-endian in bytes 0 and 1. Example: 0x01
                                // 0x2C gives 300.
                                currentFrameCounter = buf[0] << 8;
                                currentFrameCounter += buf[1];

                                // This fires on the first frame of every new counter, not only
                                // after a loss. ProcessDroppedUSBFrames then creates filler frames
                                // for any slot whose lastFrame has fallen behind.
                                if (currentFrameCounter != frameCounter)
                                    ProcessDroppedUSBFrames(baseOffset, currentFrameCounter, frameCounter, lastFrame);

                                frameCounter = currentFrameCounter;
                                break;
                            default:
                                break;
                        }

                    switch (frameType)
                    {
                        case 5: // Start trigger
                            TriggerStart(baseOffset, frameType, frameLength, buf);
                            break;

                        case 6: // Stop trigger
                            TriggerStop(baseOffset, frameType, frameLength, buf);
                            break;

                        case 21: // Raw data frame
                            ProcessFrame(baseOffset, false, buf);
                            // The slot number is the low four bits of byte 3. Recording the
                            // counter after ProcessFrame keeps the gap check for the next counter
                            // accurate.
                            lastFrame[buf[3] & 0x0F] = currentFrameCounter;
                            break;

                        case 20: // Base Frame
                            // The slot number is the low five bits of byte 3. A value above 15
                            // would index beyond this base's sixteen entries.
                            int sensorNum = buf[3] & 0x1F;
                            currentFrameCounter = buf[0] << 8;
                            currentFrameCounter += buf[1];
                            lastFrame[sensorNum] = currentFrameCounter;

                            // The serial is a 24-bit big-endian value in bytes 4 to 6. Example: 01
                            // 02 03 gives 0x010203 = 66051. The firmware version is bytes 7 and 8,
                            // and the type is byte 9.
                            int sensorSerial = buf[4];
                            sensorSerial <<= 8;
                            sensorSerial += buf[5];
                            sensorSerial <<= 8;
                            sensorSerial += buf[6];

                            ushort sensorFw = buf[7];
                            sensorFw <<= 8;
                            sensorFw += buf[8];

                            int sensorType = buf[9];

                            // A new object is created when the slot holds a non-sensor placeholder
                            // or a different type. The new object starts with its own class
                            // defaults, not the gains and offsets copied in the constructor.
                            if (!sensors[sensorNum + 16 * baseOffset].IsTrignoSensorType() || sensors[sensorNum + 16 * baseOffset].sensorType != sensorType)
                                sensors[sensorNum + 16 * baseOffset] = makeNewSensorObject(sensorType); //new sensor type item, reset the SensorObject
                            // The chained assignment writes byte 9 to both the sensor object and
                            // sensorInfo, so GetSensorType reflects what the base reports.
                            sensors[sensorNum + 16 * baseOffset].sensorType = sensorInfo[baseOffset][sensorNum].Type = buf[9];
                            sensors[sensorNum + 16 * baseOffset].sensorID = sensorSerial;
                            sensors[sensorNum + 16 * baseOffset].sensorFw = sensorFw;
                            sensorInfo[baseOffset][sensorNum].Serial = (uint)sensorSerial;
                            sensorInfo[baseOffset][sensorNum].Firmware = sensorFw;

                            //the battery voltage information is in the extra frame data to a SensorTrigno
                            if (sensorFw >= 0x2216)
                            {
                                // Battery and usage fields are read only when the firmware value
                                // is at least 0x2216.
                                ushort batteryVoltage = buf[10];
                                batteryVoltage <<= 8;
                                batteryVoltage += buf[11];

                                // Smooths the battery reading: new = max(3.3, 0.99857 * old +
                                // 0.007149875 * raw / 1023). Example: old 4.0 and raw 1023 give
                                // 3.99428 + 0.00715 = 4.00143. Each reading moves the value only
                                // slightly, and it never drops below 3.3.
                                sensors[sensorNum + 16 * baseOffset].batteryVoltage =
                                    Math.Max(3.3f, 0.99857f * sensors[sensorNum + 16 * baseOffset].batteryVoltage + 0.0071498750f * (float)batteryVoltage / 1023.0f);
                                // The power-on count is 24 bits from bytes 13 to 15, and the
                                // power-on time is 32 bits from bytes 16 to 19, both big-endian.
                                sensors[sensorNum + 16 * baseOffset].powerOnCount = (buf[13] << 16) + (buf[14] << 8) + (buf[15]);
                                sensors[sensorNum + 16 * baseOffset].powerOnTimeSeconds = (buf[16] << 24) + (buf[17] << 16) + (buf[18] << 8) + (buf[19]);

                                if (sensors[sensorNum + 16 * baseOffset].sensorType >= 14) //extra battery information                                
                                {
                                    // Sensor types 14 and above also carry the voltage drop in
                                    // byte 27 and two 24-bit counters in bytes 28 to 33.
                                    sensors[sensorNum + 16 * baseOffset].batteryVoltageDrop = buf[27];
                                    sensors[sensorNum + 16 * baseOffset].activateCount = (buf[28] << 16) + (buf[29] << 8) + (buf[30]);
                                    sensors[sensorNum + 16 * baseOffset].cumChargeTime = (buf[31] << 16) + (buf[32] << 8) + (buf[33]);
                                }
                            }
                            break;

                        case 2:   // Base Battery Frame
                            ProcessFrameTypeBattery(baseOffset, frameType, frameLength, buf);
                            break;

                        case 7:   // Dropped Frame
                            ProcessDroppedFrames(baseOffset, frameLength, buf, lastFrame);
                            break;

                        case 22:  // Sensor Serial Number
                            // Handle later!
                            break;

                        case 3:   // Analog out unclipped
                        case 4:   // Analog out
                        default:
                            // Frame types not handled above are only logged in hex. Example: type
                            // 3 logs "Unhandled frame type 0x03".
                            System.Diagnostics.Trace.WriteLine("Unhandled frame type 0x" + frameType.ToString("X2"));
                            break;
                    }
                }
            }

            for (int i = 0; i < 16; i++)
                sensors[i + baseOffset * 16].Flush();

            comms[baseOffset].Stop();
            comms[baseOffset].Flush();
            comms[baseOffset].Close();

        }

        /// <summary>
        /// Maps a type code from a base frame to its sensor class. Any code not listed, 8 and 15
        /// for instance, gets the type-0 default sensor. Codes 29 and 30 share one class.
        /// </summary>
        private SensorTrigno makeNewSensorObject(int type)
        {
            switch (type)
            {
                case 0: // EMG
                default: // Default is hex sensor
                    return new SensorTrignoDefault(0);

                case 1: // Hex EMG contact
                    return new SensorTrignoSpringContact();

                case 2: // Mini EMG
                    return new SensorTrignoSnapLead();

                case 3: // Photodiode
                    return new SensorTrignoDefault(3);

                case 4: // FSR
                    return new SensorTrignoFSR();

                case 5: // EKG
                    return new SensorTrignoEKG();

                case 6: // Load Cell adapter
                    return new SensorTrignoLoadCellAdapter();

                case 7: // Goniometer adapter
                    return new SensorTrignoGoniometerAdapter();

                case 9: // Minihead
                    return new SensorTrignoMiniHead();

                case 10: // Analog adapter
                    return new SensorTrignoAnalogAdapter();

                case 11: // IMU
                    return new SensorTrignoIMU();

                case 12: // Trigger adapter
                    return new SensorTrignoTriggerAdapter();

                case 13: // DR and DR-2.0
                    return new SensorTrignoDR();

                case 14: // Avanti
                    return new SensorTrignoAvanti();

                case 16: // Quattro
                    return new SensorTrignoQuattro();

                case 17: // Galilieo
                    return new SensorTrignoGalileo();

                case 18: // Mini EMG
                    return new SensorTrignoBtSnapLead();

                case 19: // Hex EMG 
                    return new SensorTrignoBtSpringContact();

                case 20: // BT FSR
                    return new SensorTrignoBtFSR();

                case 21: // BT EKG
                    return new SensorTrignoBtEKG();

                case 22: // BT Load Cell
                    return new SensorTrignoBtLoadCellAdapter();

                case 23: // BT Goniometer
                    return new SensorTrignoBtGoniometerAdapter();

                case 24: // BT MiniHead
                    return new SensorTrignoBtMiniHead();

                case 25: // BT analog adapter
                    return new SensorTrignoBtAnalogAdapter();

                case 26: // BT trigger adapter
                    return new SensorTrignoBtTriggerAdapter();

                case 27: // BT double mini
                    return new SensorTrignoBtDoubleMini();

                case 28: // BT double snap
                    return new SensorTrignoBtDoubleSnap();

                case 29: // Maize
                    return new SensorTrignoMaize();

                case 30: // EMG-IM
                    return new SensorTrignoMaize();

            }
        }

        /// <summary>
        /// sensorNumber must be 0 to 31 and slotCount 1 to 4, or the array access throws. A few
        /// rows return -1 for a slotCount of 3.
        /// </summary>
        public int GetParentSlot(int sensorNumber, int slotCount)
        {
            return SlotPairs[sensorNumber, slotCount - 1];
        }

        /// <summary>
        /// Routes one raw or filler frame to the sensor object of its parent slot, applies the
        /// trigger window, and queues the frame. Both ReadThread and the dropped-frame handlers
        /// call it, all while holding the sensors lock.
        /// </summary>
        private void ProcessFrame(int baseOffset, bool DroppedFrame, byte[] buf)
        {
            // Both variables start as the slot the frame arrived on. localSensor is replaced by
            // the parent slot below, while prevSensor keeps the arrival slot.
            int localSensor = buf[3] & 0x0F;
            int prevSensor = buf[3] & 0x0F;
            // Position of the arrival slot within its group. With more than two slots it is slot /
            // 4; example: slot 9 gives 2. With two slots, slots 8 to 15 are first shifted down by
            // 8; example: slot 12 gives (12 - 8) / 4 = 1 and slot 4 gives 1. With one slot it
            // stays 0.
            int relativeSensNum = 0;
            var currSlotCount = sensors[localSensor + 16 * baseOffset].SlotCount;

            //current sensor frame number for the Sensor Frame
            if (currSlotCount > 2)
                relativeSensNum = localSensor / 4;
            else if (currSlotCount == 2)
                relativeSensNum = (localSensor - (localSensor > 7 ? 8 : 0)) / 4;
            // From here on every access goes to the parent slot's object.
            localSensor = GetParentSlot(localSensor, currSlotCount);

            byte sensorType = (byte)(buf[2] & 0x1F);
            if (!DroppedFrame)
            {
                byte f = buf[2];
                // The sensor type is taken from the low five bits of byte 2, and only from frames
                // arriving on the parent slot itself, so partner slots cannot overwrite it. Filler
                // frames change neither field.
                sensors[localSensor + 16 * baseOffset].sensorTypeSet = true;
                if (prevSensor == localSensor)
                    sensors[localSensor + 16 * baseOffset].sensorType = sensorType;
            }

            // Frame counter is in the first two bytes of each frame during data collection
            ushort frame = (ushort)(buf[0] << 8);
            // The frame number is big-endian in bytes 0 and 1. After it, a real frame that
            // CheckForSelfTestFailure rejects is demoted to a dropped frame. currentFrame is then
            // updated before the trigger checks, so GetRawData's cutoff advances even for frames
            // discarded below.
            frame += buf[1];

            // The selftest flag toggles every 100ms or so. IMU makes the drop detection
            // difficult because the flag oscillates in the dropped frames
            if (!DroppedFrame && !CheckForSelfTestFailure(localSensor, baseOffset, buf))
                DroppedFrame = true;

            //Update the last recorded frame of data for the exact frame
            currentFrame[baseOffset] = frame;

            // If the start trigger went off:
            if (trigger[baseOffset].startTrig && trigger[baseOffset].startTrigReceived)
            {
                // If we are not at the start frame, we do nothing
                if (frame != trigger[baseOffset].startFrame)
                    return;

                // Else we set the flag to start passing data back
                trigger[baseOffset].startFlag = true;
                // While the start trigger is armed and received, every frame is discarded until
                // the start frame arrives. Clearing startTrig then lets later frames bypass this
                // branch. Before the trigger frame arrives, frames are still queued, and
                // ParseFrame later removes those numbered below startFrame.
                trigger[baseOffset].startTrig = false;
            }

            // If the stop trigger is on and we are later than the loaded frame, don't pass back data
            else if (trigger[baseOffset].stopTrigReceived && frame > trigger[baseOffset].stopFrame)
            {
                // Frames after the stop frame empty the parent's queue and are discarded; the stop
                // frame itself is still queued.
                sensors[localSensor + 16 * baseOffset].Flush();
                return;
            }

            //Update the last frame so we dont drop any data
            sensors[localSensor + 16 * baseOffset].lastFrame = frame;

            // Every frame is queued as type 21 with length 64, whatever buffer it came from.
            sensors[localSensor + 16 * baseOffset].NewRawDataFrame(21, 64, buf, frame, DroppedFrame, relativeSensNum);
        }

        // Search for hw failure searching this way will not let a valid rest state
        // 256 pattern followed by 254 pattern be mistaken for a self test pattern
        private bool CheckForSelfTestFailure(int sensorNumber, int baseOffset, byte[] buf)
        {
            // Thirteen repeats of 00 00 ff ff, 52 bytes in all. Matches are counted only from the
            // start of the pattern.
            byte[] pattern = new byte[] {0x00, 0x00, 0xff, 0xff,
                                         0x00, 0x00, 0xff, 0xff,
                                         0x00, 0x00, 0xff, 0xff,
                                         0x00, 0x00, 0xff, 0xff,
                                         0x00, 0x00, 0xff, 0xff,
                                         0x00, 0x00, 0xff, 0xff,
                                         0x00, 0x00, 0xff, 0xff,
                                         0x00, 0x00, 0xff, 0xff,
                                         0x00, 0x00, 0xff, 0xff,
                                         0x00, 0x00, 0xff, 0xff,
                                         0x00, 0x00, 0xff, 0xff,
                                         0x00, 0x00, 0xff, 0xff,
                                         0x00, 0x00, 0xff, 0xff};

            // match is -1 while searching for a 0x00 start byte, and otherwise holds the current
            // position in the pattern. max keeps the longest run found.
            int match = -1;
            int max = 0;
            int buflen = buf.Length;

            // Start with the first two bytes of data
            int i = 4;
            // A mismatch resets match to -1 without advancing i, so the search resumes at the
            // mismatching byte. The loop ends at the end of the buffer or after a full 52-byte
            // match.
            while (i < buflen && match < pattern.Length)
            {
                // If we fail to find the pattern start, move on
                if (match == -1)
                {
                    match = 0;
                    for (; i < buflen; i++)
                        if (buf[i] == pattern[match])
                            break;
                }

                // If we find match start, start counting
                else if (match > -1)
                {
                    // Counts consecutive matching bytes from the pattern start. Example: ten
                    // repeats (40 bytes) reach the failure limit below, while nine repeats plus 00
                    // 00 ff (39 bytes) do not.
                    int count = 0;
                    for (; match < pattern.Length && i < buflen; match++, i++)
                    {
                        if (buf[i] != pattern[match])
                        {
                            match = -1;
                            break;
                        }
                        count++;
                    }
                    max = Math.Max(max, count);
                }
            }

            // Find test pattern and register hardware error
            if (max >= 40)
            {
                // Sensor doesn't know its sensor type yet
                sensors[sensorNumber + 16 * baseOffset].selfTestPassed = false;
                // A failure marks the parent slot's sensor and makes ProcessFrame treat the frame
                // as dropped.
                return false;
            }
            else // Register as fine (makes self test flag toggling work)
            {
                sensors[sensorNumber + 16 * baseOffset].selfTestPassed = true;
                return true;
            }
        }

        private void ProcessDroppedFrames(int baseOffset, int count, byte[] buf, int[] lastFrame)
        {
            // Frame number from bytes 0 and 1, then a big-endian slot mask from bytes 2 and 3 with
            // bit i for slot i. Example: mask 0x0005 flags slots 0 and 2.
            ushort frameNumber = (ushort)(buf[0] << 8);
            frameNumber += buf[1];

            // This local shadows the field, so the sensor array is reached through this.sensors
            // inside this method.
            ushort sensors = (ushort)((ushort)buf[2] << 8);
            sensors |= buf[3];

            // Bitmask for which sensors had bad frames
            for (int i = 0; i < 16; i++)
            {
                if ((sensors & 0x0001) != 0)
                {
                    this.sensors[i + 16 * baseOffset].droppedFrames++;
                    // The mask has already been copied, so bytes 3 and 4 can be rewritten to make
                    // the buffer look like a frame for slot i before it is passed to ProcessFrame.
                    buf[3] = (byte)i;
                    buf[4] = 0;
                    lastFrame[i] = frameNumber;

                    // Every flagged slot has its dropped count and lastFrame updated, but only
                    // slots whose parent is inside the configured range receive a filler frame.
                    if (GetParentSlot(i, this.sensors[i + 16 * baseOffset].SlotCount) < nSensors)
                        ProcessFrame(baseOffset, true, buf);
                }
                sensors >>= 1;
            }


            //Update the FRAMEWAITCOUNT if dropped frames, if frame counter is 0, update stats
            if (--frameWaitCount == 0)
            {
                // Runs on every FRAMEWAITCOUNT-th dropped-frames frame since the counter was last
                // reloaded, and refreshes the statistics of all bases' sensors.
                for (int i = 0; i < 16 * BaseCount; i++)
                {
                    this.sensors[i].UpdateDroppedFrames();
                }

                frameWaitCount = FRAMEWAITCOUNT;
            }

        }

        /// <summary>
        /// fn is the counter just received, and latestFrame is the previous counter. For each of
        /// the sixteen slots it queues filler frames until that slot's lastFrame is fn - 1. Filler
        /// is created for every slot, configured or not, and ProcessFrame routes it to the parent
        /// slot.
        /// </summary>
        private void ProcessDroppedUSBFrames(int baseOffset, int fn, int latestFrame, int[] lastFrame)
        {
            int i;
            bool usbSkip = false;
            byte[] buf = new byte[256];

            // Ignore first frame
            if (latestFrame == -1)
                return;

            //If we enter this function from a frame dropped by our PC, nothing
            //should have changed, so return
            if (fn > 0xffff)
                return;

            for (i = 0; i < 16; i++)
            {
                // Frame numbers wrap at 0x10000. Example: lastFrame 98 and fn 101 create fillers
                // for 99 and 100. lastFrame 65535 and fn 0 create none, because (65535 + 1) %
                // 0x10000 is 0.
                while ((lastFrame[i] + 1) % 0x10000 != fn)
                {
                    usbSkip = true;
                    // A slot not yet seen (lastFrame -1) gets one filler numbered 0, because
                    // (ushort)-1 + 1 wraps to 0. Its lastFrame then jumps to fn - 1, so no further
                    // fillers are created for it.
                    ushort frameNumber = (ushort)lastFrame[i];
                    frameNumber++;
                    buf[0] = (byte)(frameNumber >> 8);
                    buf[1] = (byte)frameNumber;
                    buf[3] = (byte)i;

                    ProcessFrame(baseOffset, true, buf);

                    if (lastFrame[i] == -1)
                        lastFrame[i] = fn - 1;
                    else
                        lastFrame[i] = (lastFrame[i] + 1) % 0x10000;
                }
            }

            // The warning appears whenever any filler frame was created during this call.
            if (usbSkip)
            {
                Sysout sysout = Sysout.Get();
                sysout.DisplayUserMessage(EMessageSeverity.Warning, "USB communication stalled by another driver.");
            }
        }

        // Helper function that processes type frame and updates sensors
        private void ProcessFrameTypeBattery(int baseOffset, int type, int count, byte[] buf)
        {
            // Battery frame: byte 4 + i holds slot i's level. Example: old 4.0 and raw 255 give
            // max(3.3, 3.6 + 0.5000001) = 4.1.
            for (int i = 0; i < 16; i++)
            {
                sensors[i + 16 * baseOffset].batteryVoltage =
                    Math.Max(3.3f, 0.9f * sensors[i + 16 * baseOffset].batteryVoltage + 0.5000001f * (float)buf[4 + i] / 255.0f);
            }
        }

        public void GetStatus(int sensor, out SensorBase s)
        {
            s = sensors[sensor];
        }

        /// <summary>
        /// The start frame number comes from bytes 0 and 1, and the offset in microseconds from
        /// bytes 2 and 3. Marking the trigger as received lets ProcessFrame begin waiting for that
        /// frame.
        /// </summary>
        private void TriggerStart(int baseOffset, int type, int count, byte[] buf)
        {
            // Break the bytes into frame number for start
            trigger[baseOffset].startFrame = (ushort)(buf[0] << 8);
            trigger[baseOffset].startFrame += buf[1];

            // Time into packet
            ushort micro = (ushort)(buf[2] << 8);
            micro += buf[3];

            // Convert microseconds to sample
            trigger[baseOffset].startTime = micro;
            // Example: 6750 microseconds gives 0.00675 * 1925.926 = 13.0, so startSample is 13.
            // Even the largest offset, 65535, gives about 126, so the byte cast never wraps.
            trigger[baseOffset].startSample = (byte)(0.000001 * micro * 1925.9259259259259);

            trigger[baseOffset].startTrigReceived = true;
        }

        /// <summary>
        /// A stop-trigger frame is recorded only when a stop trigger was requested in Config;
        /// otherwise it is ignored.
        /// </summary>
        private void TriggerStop(int baseOffset, int type, int count, byte[] buf)
        {
            //just set the trigger exists, we store the rest regardless
            if (trigger[baseOffset].stopTrig)
            {
                // This comes back as index of frame where trigger ended
                trigger[baseOffset].stopFrame = (ushort)(buf[0] << 8);
                trigger[baseOffset].stopFrame += buf[1];

                // Time into packet
                ushort micro = (ushort)(buf[2] << 8);
                micro += buf[3];

                trigger[baseOffset].stopTime = micro;
                trigger[baseOffset].stopSample = (byte)(0.000001 * micro * 1925.9259259259259);
                trigger[baseOffset].stopTrigReceived = true;
            }
        }

        /// <summary>
        /// Rebuilds the gains and offsets in a base's stored settings from WSSettings for one slot,
        /// or for all sixteen slots when sensorNumber is -1. It then reapplies the analog-output
        /// masks and saves the settings file.
        /// </summary>
        public void UpdateDigitalGains(int baseNum, int sensorNumber)
        {
            //if we have a -1 then update all the sensor gains instead of one, otherwise, only do
            //the associated number
            if (sensorNumber == -1)
            {
                // Loops over sixteen slots, so sensorInfo for this base is expected to hold
                // sixteen entries.
                WSSettings settings = WSSettingsManager.Get().Settings[baseNum];
                for (int i = 0; i < 16; i++)
                {
                    settings.HFChannelGain[i] = WSSettings.GetSensorGain(i, sensorInfo[baseNum][i].Type, 0, baseNum);
                    settings.LFChannel1Gain[i] = WSSettings.GetSensorGain(i, sensorInfo[baseNum][i].Type, 1, baseNum);
                    settings.LFChannel2Gain[i] = WSSettings.GetSensorGain(i, sensorInfo[baseNum][i].Type, 2, baseNum);
                    settings.LFChannel3Gain[i] = WSSettings.GetSensorGain(i, sensorInfo[baseNum][i].Type, 3, baseNum);
                    settings.HFChannelOffsets[i] = WSSettings.GetSensorOffset(i, sensorInfo[baseNum][i].Type, 0, baseNum);
                    settings.LFChannel1Offsets[i] = WSSettings.GetSensorOffset(i, sensorInfo[baseNum][i].Type, 1, baseNum);
                    settings.LFChannel2Offsets[i] = WSSettings.GetSensorOffset(i, sensorInfo[baseNum][i].Type, 2, baseNum);
                    settings.LFChannel3Offsets[i] = WSSettings.GetSensorOffset(i, sensorInfo[baseNum][i].Type, 3, baseNum);

                    // The nine inertial gains use channel indices 1 to 9, so the first three share
                    // their index with the three low-frequency gains above.
                    settings.ImChannel1Gain[i] = WSSettings.GetSensorGain(i, sensorInfo[baseNum][i].Type, 1, baseNum);
                    settings.ImChannel2Gain[i] = WSSettings.GetSensorGain(i, sensorInfo[baseNum][i].Type, 2, baseNum);
                    settings.ImChannel3Gain[i] = WSSettings.GetSensorGain(i, sensorInfo[baseNum][i].Type, 3, baseNum);
                    settings.ImChannel4Gain[i] = WSSettings.GetSensorGain(i, sensorInfo[baseNum][i].Type, 4, baseNum);
                    settings.ImChannel5Gain[i] = WSSettings.GetSensorGain(i, sensorInfo[baseNum][i].Type, 5, baseNum);
                    settings.ImChannel6Gain[i] = WSSettings.GetSensorGain(i, sensorInfo[baseNum][i].Type, 6, baseNum);
                    settings.ImChannel7Gain[i] = WSSettings.GetSensorGain(i, sensorInfo[baseNum][i].Type, 7, baseNum);
                    settings.ImChannel8Gain[i] = WSSettings.GetSensorGain(i, sensorInfo[baseNum][i].Type, 8, baseNum);
                    settings.ImChannel9Gain[i] = WSSettings.GetSensorGain(i, sensorInfo[baseNum][i].Type, 9, baseNum);
                }

                // The masks come from ConfigAoMask, which applies its type rules to every base's
                // slots, not just baseNum.
                settings = ConfigAoMask(settings);

                WSSettingsManager.Get().SaveSensorSettingsFile(true, baseNum);
                return;
            }


            WSSettings setting = WSSettingsManager.Get().Settings[baseNum];
            setting.HFChannelGain[sensorNumber] = WSSettings.GetSensorGain(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 0, baseNum);
            setting.LFChannel1Gain[sensorNumber] = WSSettings.GetSensorGain(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 1, baseNum);
            setting.LFChannel2Gain[sensorNumber] = WSSettings.GetSensorGain(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 2, baseNum);
            setting.LFChannel3Gain[sensorNumber] = WSSettings.GetSensorGain(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 3, baseNum);
            setting.HFChannelOffsets[sensorNumber] = WSSettings.GetSensorOffset(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 0, baseNum);
            setting.LFChannel1Offsets[sensorNumber] = WSSettings.GetSensorOffset(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 1, baseNum);
            setting.LFChannel2Offsets[sensorNumber] = WSSettings.GetSensorOffset(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 2, baseNum);
            setting.LFChannel3Offsets[sensorNumber] = WSSettings.GetSensorOffset(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 3, baseNum);

            setting.ImChannel1Gain[sensorNumber] = WSSettings.GetSensorGain(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 1, baseNum);
            setting.ImChannel2Gain[sensorNumber] = WSSettings.GetSensorGain(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 2, baseNum);
            setting.ImChannel3Gain[sensorNumber] = WSSettings.GetSensorGain(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 3, baseNum);
            setting.ImChannel4Gain[sensorNumber] = WSSettings.GetSensorGain(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 4, baseNum);
            setting.ImChannel5Gain[sensorNumber] = WSSettings.GetSensorGain(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 5, baseNum);
            setting.ImChannel6Gain[sensorNumber] = WSSettings.GetSensorGain(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 6, baseNum);
            setting.ImChannel7Gain[sensorNumber] = WSSettings.GetSensorGain(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 7, baseNum);
            setting.ImChannel8Gain[sensorNumber] = WSSettings.GetSensorGain(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 8, baseNum);
            setting.ImChannel9Gain[sensorNumber] = WSSettings.GetSensorGain(sensorNumber, sensorInfo[baseNum][sensorNumber].Type, 9, baseNum);

            setting = ConfigAoMask(setting);

            WSSettingsManager.Get().SaveSensorSettingsFile(true, baseNum);

        }

        /// <summary>
        /// Returns null outside monitor mode. Otherwise it builds one tab per base, numbered from
        /// 1, each filled by its own config control.
        /// </summary>
        public Control GetConfigControl(bool isEmgworks)
        {
            // We are fired up now
            if (!monitorMode)
                return null;

            // Create tabbed that will present config
            TabControl ret = new TabControl();
            for (int baseIndex = 0; baseIndex < BaseCount; baseIndex++)
            {
                ret.TabPages.Add("Base " + (baseIndex + 1));
                ret.TabPages[baseIndex].Controls.Add(
                    new TrignoConfigControl(
                        baseIndex,
                        this,
                        isEmgworks
                        )
                    );

                ret.TabPages[baseIndex].Controls[0].Dock = DockStyle.Fill;
            }
            return ret;
        }

        public void CloseConfigControl()
        {
            DisplayStatusWindow();
        }

        public bool InMonitorMode()
        {
            return monitorMode;
        }

        /// <summary>
        /// The global sensor index is split into base 0 for 0 to 15 and base 1 for every other
        /// value. The slot is n % 16.
        /// </summary>
        public int GetSensorType(int n)
        {
            int baseID;
            if (n < 16)
                baseID = 0;
            else
                baseID = 1;

            // A slot whose type, firmware and serial are all zero is reported as -1, and so is
            // type 31.
            if (sensorInfo[baseID][n % 16].Type == 0 && sensorInfo[baseID][n % 16].Firmware == 0 && sensorInfo[baseID][n % 16].Serial == 0)
                return -1;

            if (sensorInfo[baseID][n % 16].Type != 31)
                return sensorInfo[baseID][n % 16].Type;

            return -1;
        }

        public ushort GetSensorFirmware(int n)
        {
            int baseID;
            if (n < 16)
                baseID = 0;
            else
                baseID = 1;

            // A firmware value of exactly 31 is reported as 0.
            if (sensorInfo[baseID][n % 16].Firmware != 31)
                return sensorInfo[baseID][n % 16].Firmware;

            return 0;

        }

        public int GetSensorMode(int n)
        {
            int baseID;
            if (n < 16)
                baseID = 0;
            else
                baseID = 1;

            return sensorInfo[baseID][n % 16].mode;
        }

        /// <summary>
        /// Header layout: byte 0 revision, byte 1 sensor count, bytes 2 to 9 an Int64 tick count in
        /// the machine's byte order, and from byte 10 an ASCII serial ended by a zero byte. A
        /// header starting with 0xff gives revision 0, count 16, the current time and an empty
        /// serial, and returns false.
        /// </summary>
        public bool GetFlash(int baseID, out int revisionNumber, out int sensorCount, out DateTime time, out string serialNumber)
        {
            if (flash[baseID][0] == 0xff)
            {
                revisionNumber = 0;
                sensorCount = 16;
                time = DateTime.Now;
                serialNumber = "";
                return false;
            }

            Encoding Ascii = Encoding.ASCII;
            int count = 0;

            var buf = flash[baseID];
            revisionNumber = buf[0];
            sensorCount = buf[1];
            long newtime = BitConverter.ToInt64(buf, 2);
            time = new DateTime(newtime);
            // Counts characters up to the first zero byte. A zero at byte 10 gives an empty
            // serial.
            for (int i = 10; buf[i] != 0; i++)
                count++;
            if (count > 0)
                serialNumber = Ascii.GetString(buf, 10, count);
            else
                serialNumber = "";

            return true;
        }

        /// <summary>
        /// Returns only the sensor count, which is 16 when the header is absent.
        /// </summary>
        public int GetFlash(int baseID)
        {
            int temp1;
            int temp2;
            DateTime temp3;
            string temp4;

            GetFlash(baseID, out temp1, out temp2, out temp3, out temp4);

            return temp2;
        }

        /// <summary>
        /// Sensor block i + 1 layout: byte 0 type, bytes 1 to 3 big-endian serial, bytes 4 and 5
        /// big-endian firmware, then four six-byte groups holding a float gain and an Int16 offset.
        /// WriteFlashSensorData writes the same layout.
        /// </summary>
        private void ReadFlashSensorData(int baseID, int i)
        {
            byte[] buf = new byte[32];
            SensorInfo si = sensorInfo[baseID][i];

            comms[baseID].ReadFlash(i + 1, buf);

            if (buf[0] != 0xff)
            {
                si.Type = buf[0];
                si.Serial = buf[1];
                si.Serial <<= 8;
                si.Serial += buf[2];
                si.Serial <<= 8;
                si.Serial += buf[3];
                si.Firmware = buf[4];
                si.Firmware <<= 8;
                si.Firmware += buf[5];
                // Group j holds its gain at 6 + 6j and its offset at 10 + 6j. Example: j = 3 reads
                // the gain from bytes 24 to 27 and the offset from bytes 28 and 29.
                for (int j = 0; j < 4; j++)
                {
                    si.Gain[j] = BitConverter.ToSingle(buf, 6 + j * 6);
                    si.Offset[j] = BitConverter.ToInt16(buf, 10 + j * 6);
                    // Any gain other than 1.0 or any nonzero offset marks the slot as factory
                    // calibrated. The flag is only set here, never cleared.
                    if (si.Gain[j] != 1.0)
                        si.Factory = true;
                    if (si.Offset[j] != 0)
                        si.Factory = true;
                }
            }

        }

        /**
         * <summary>Asynchronously reports settings information to Evrelix web service.</summary>
         */
        public void ReportSensorUsageInfo()
        {
            // Runs on a thread pool thread and reads only base 0's settings. Any exception is
            // written to the trace, and because the lists are cleared only after a successful
            // report, the stored usage stays for a later attempt.
            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
            {
                try
                {
                    var s = WSSettingsManager.Get().Settings[0];
                    // Packs SerialAddress[0] to [2] into a 24-bit big-endian value. Example: F0 F0
                    // F5 gives 0xF0F0F5, which minus 0xF0F0F0 is 5 and formats as "BID-0005".
                    uint serial = (((uint)s.SerialAddress[0]) << 16) |
                        (((uint)s.SerialAddress[1]) << 8) |
                        s.SerialAddress[2];
                    serial -= 0xf0f0f0;

                    string baseId = string.Format("BID-{0:0000}", serial);

                    WebService ws = new WebService();

                    ws.ReportSensorUsage(
                        baseId,
                        s.SensorUsage_sid,
                        s.SensorUsage_sensorNumber,
                        s.SensorUsage_powerOnCount,
                        s.SensorUsage_sensorUseTime);

                    s.SensorUsage_sid = null;
                    s.SensorUsage_sensorNumber = null;
                    s.SensorUsage_powerOnCount = null;
                    s.SensorUsage_sensorUseTime = null;

                    WSSettingsManager.Get().SaveSensorSettingsFile(true, 0);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e);
                }
            });
        }

        /**
         * <summary>Saves the sensor info for later reporting.</summary>
         */
        public void SaveSensorUsageInfo()
        {
            // Four parallel lists, one entry per slot that has reported a nonzero sensor ID.
            var sidList = new List<int>();
            var sensorNumberList = new List<int>();
            var powerList = new List<int>();
            var timeList = new List<int>();

            for (int i = 0; i < sensors.Length; ++i)
            {
                if (sensors[i].sensorID != 0)
                {
                    sidList.Add(sensors[i].sensorID);
                    // The global slot index (base * 16 + slot) is recorded as the sensor number.
                    sensorNumberList.Add(i);
                    powerList.Add(sensors[i].powerOnCount);
                    timeList.Add(sensors[i].powerOnTimeSeconds);
                }
            }
            // The lists replace any usage already stored in base 0's settings and are saved at
            // once.
            var s = WSSettingsManager.Get().Settings[0];
            s.SensorUsage_sid = sidList.ToArray();
            s.SensorUsage_sensorNumber = sensorNumberList.ToArray();
            s.SensorUsage_powerOnCount = powerList.ToArray();
            s.SensorUsage_sensorUseTime = timeList.ToArray();

            WSSettingsManager.Get().SaveSensorSettingsFile(true, 0);
        }

        public bool WriteFlashSensorData()
        {
            byte[] buf = new byte[32];

            // Returns true without touching the hardware when nothing has changed. The flag is not
            // cleared after a successful write.
            if (!FlashModified)
                return true;

            for (int baseNum = 0; baseNum < BaseCount; baseNum++)
            {
                // Each base is erased, its header rewritten as block 0, and each sensor written as
                // block i + 1. Any failure closes that base and returns false, leaving later bases
                // unwritten.
                comms[baseNum].Open();
                if (!comms[baseNum].EraseFlash())
                {
                    comms[baseNum].Close();
                    return false;
                }
                if (!comms[baseNum].WriteFlash(0, flash[baseNum]))
                {
                    comms[baseNum].Close();
                    return false;
                }
                for (int i = 0; i < sensorInfo[baseNum].Length; i++)
                {
                    SensorInfo s = sensorInfo[baseNum][i];
                    // Serial and firmware are written big-endian at the offsets
                    // ReadFlashSensorData reads them from.
                    buf[0] = sensorInfo[baseNum][i].Type;
                    buf[3] = (byte)(s.Serial);
                    buf[2] = (byte)(s.Serial >> 8);
                    buf[1] = (byte)(s.Serial >> 16);
                    buf[5] = (byte)(s.Firmware);
                    buf[4] = (byte)(s.Firmware >> 8);
                    for (int j = 0; j < 4; j++)
                    {
                        BitConverter.GetBytes(s.Gain[j]).CopyTo(buf, 6 + j * 6);
                        BitConverter.GetBytes(s.Offset[j]).CopyTo(buf, 10 + j * 6);
                    }

                    // Byte 30 stores the factory flag. The same buffer is reused for every sensor,
                    // so each write covers all the bytes that vary between sensors.
                    if (s.Factory)
                        buf[30] = 0x01;
                    else
                        buf[30] = 0x00;

                    if (!comms[baseNum].WriteFlash(i + 1, buf))
                    {
                        comms[baseNum].Close();
                        return false;
                    }
                }

                comms[baseNum].Close();

            }
            return true;
        }

        /// <summary>
        /// Returns null when the base number or the slot index is too high.
        /// </summary>
        public SensorInfo GetSensorInfo(int baseID, int n)
        {
            if (baseID >= BaseCount || n >= sensorInfo[baseID].Length)
                return null;

            return sensorInfo[baseID][n];
        }

        /// <summary>
        /// Copies four gains and offsets onto the sensor at the given global index.
        /// </summary>
        public void UpdateGainAndOffset(int sensor, SensorInfo si)
        {
            for (int i = 0; i < 4; i++)
            {
                sensors[sensor].gain[i] = si.Gain[i];
                sensors[sensor].offset[i] = si.Offset[i];
            }
        }

        /// <summary>
        /// Replaces the sensor object first, so the gains and offsets land on the new object.
        /// </summary>
        public void UpdateGainAndOffset(int sensor, SensorInfo si, SensorBase temp)
        {
            sensors[sensor] = temp;
            for (int i = 0; i < 4; i++)
            {
                sensors[sensor].gain[i] = si.Gain[i];
                sensors[sensor].offset[i] = si.Offset[i];
            }
        }

        /// <summary>
        /// With startFlag cleared, and startTrig already cleared by ProcessFrame, ParseFrame
        /// decodes frames without trimming them at the start frame.
        /// </summary>
        public void TriggerHandled()
        {
            for (int i = 0; i < trigger.Length; i++)
                trigger[i].startFlag = false;
        }

        public bool FlashModified
        {
            get { return flashModiified; }
            set { flashModiified = value; }
        }

        /// <summary>
        /// Decodes and removes every frame in rawData. A channel's start and stop cut counts apply
        /// whenever a frame's number equals the trigger's start or stop frame; unlike ParseFrame,
        /// the trigger flags are not checked. maxDataLength ends as the longest channel list
        /// reached.
        /// </summary>
        public static void ParseADSFrame(List<Frame> rawData, List<List<float>> chanData, SensorBase sensor, TriggerStatus trigger, int sensorSamplingMod, out int maxDataLength)
        {


            maxDataLength = 0;

            // Process all the data in rawData!
            while (rawData.Count > 0)
            {
                // Pull the next EMG data stream
                Frame frame = rawData[0];
                rawData.RemoveAt(0);

                // Only frames whose first byte is 0x15 are decoded; any other frame is removed and
                // dropped.
                if (frame.rawData[0] == 0x15)
                {
                    // Get a unified data stream
                    byte[] input = new byte[frame.rawData.Length - 4];
                    // Sample bits start after the first four bytes, so bit positions below count
                    // from byte 4 of the frame.
                    System.Array.Copy(frame.rawData, 4, input, 0, frame.rawData.Length - 4);
                    int[] samplesLeft = new int[sensor.Chans.Count];
                    int[] countStarts = new int[sensor.Chans.Count];
                    int[] countStops = new int[sensor.Chans.Count];

                    for (int j = 0; j < sensor.Chans.Count; j++)
                    {
                        samplesLeft[j] = sensor.Chans[j].SamplesPerFrame;


                        // The number of leading samples to skip in the start frame: microseconds *
                        // 1e-6 * SamplesPerFrame / 0.0135. Example: 6750 microseconds with 26
                        // samples per frame gives 13, so samples 0 to 12 are skipped.
                        if (frame.frameNumber == trigger.startFrame)
                        {
                            // Shouldn't have to worry about different durations for different channels, all ADS channels have same transmit rate and different sample per frame
                            // Just check for start sample is > 0 condition
                            byte localStart = (byte)(.000001 * trigger.startTime * (sensor.Chans[j].SamplesPerFrame / 0.0135));
                            countStarts[j] = localStart;
                        }
                        else
                        {
                            countStarts[j] = 0;
                        }

                        if (frame.frameNumber == trigger.stopFrame)
                        {
                            byte localStop = (byte)(.000001 * trigger.stopTime * (sensor.Chans[j].SamplesPerFrame / 0.0135));
                            countStops[j] = localStop;
                        }
                        else
                        {
                            // Outside the stop frame the stop counter starts at SamplesPerFrame +
                            // 1, so it stays positive for the whole frame and every sample is
                            // kept. In the stop frame, a count of 13 keeps samples 0 to 12.
                            countStops[j] = sensor.Chans[j].SamplesPerFrame + 1;
                        }

                    }

                    // Build the ADS boundary map for this particular frame. A dropped frame
                    // carries no sample count; it stands for SamplesPerFrame samples of each
                    // channel, as in ParseFrame.
                    int frameNum = (frame.rawData[2] << 8) + frame.rawData[3];
                    sensor.mBoundary = new List<ByteBoundary>();
                    int baseOffset = 0;
                    int chanID = 0;
                    int chanPositionOffset = 0;
                    int trignoStart = -1; // for channeltrignoimac

                    foreach (Channel a in sensor.Chans)
                    {
                        // ADS samples are packed back to back from bit 0. Their count per frame
                        // comes from bytes 2 and 3, or SamplesPerFrame for a dropped frame.
                        if (a is channelTrignoADS)
                        {
                            for (int i = 0; i < (frame.droppedFrame ? a.SamplesPerFrame : frameNum); i++)
                            {
                                // Bit positions count from the most significant bit of each byte.
                                // Example: a 12-bit sample at bit 4 starts in byte 0 at bit 4 and
                                // ends in byte 1 at bit 7.
                                int beginByteIndex = (baseOffset) / 8;
                                int beginBitIndex = (baseOffset) % 8;
                                baseOffset += a.SampleSize;
                                int endByteInex = (baseOffset - 1) / 8;
                                int endBitIndex = (baseOffset - 1) % 8; // get the bit where the begin bit is last set to the end of the byte
                                // store the index in a list as a boundary struct
                                sensor.mBoundary.Add(new ByteBoundary(beginByteIndex, beginBitIndex, endByteInex, endBitIndex, a.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, chanID));

                            }
                            chanID++;
                        }
                        else if (a is ChannelTrignoImAcc)
                        {
                            // The first inertial channel records its channel number and moves the
                            // bit position to 14 * 128 = 1792, which is byte 224 of the stream.
                            if (trignoStart == -1)
                            {
                                trignoStart = chanID;
                                baseOffset = 14 * 128; //set the base offset to where the info is
                            }


                            for (int j = 0; j < a.SamplesPerFrame; j++)
                            {

                                int beginByteIndex = (baseOffset) / 8;
                                int beginBitIndex = (baseOffset) % 8;
                                baseOffset += a.SampleSize;
                                int endByteInex = (baseOffset - 1) / 8;
                                int endBitIndex = (baseOffset - 1) % 8; // get the bit where the begin bit is last set to the end of the byte
                                // store the index in a list as a boundary struct, cycling between 0 1 and 2
                                sensor.mBoundary.Add(new ByteBoundary(beginByteIndex, beginBitIndex, endByteInex, endBitIndex, a.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, chanPositionOffset % 3 + trignoStart));
                                // chanID advances only for ADS channels, so inertial samples cycle
                                // over three channel indices starting there. Example: after two
                                // ADS channels they go to channels 2, 3, 4, 2, 3, 4 and so on.
                                chanPositionOffset++;

                            }
                        }

                    }

                    int byteCounter = 0;

                    for (int chanCounter = 0; chanCounter < sensor.Chans.Count; chanCounter++)
                    {

                        // for each channel
                        int samplesPerFrame = sensor.Chans[chanCounter].SamplesPerFrame;
                        double frameInterval = sensor.Chans[chanCounter].FrameInterval;
                        // ADS channels use the sample count from the frame; all other channels use
                        // SamplesPerFrame. The boundary list was built in the same order, so
                        // byteCounter stays aligned.
                        int sampleCount = frame.droppedFrame ? samplesPerFrame : frameNum;
                        if (!(sensor.Chans[chanCounter] is channelTrignoADS))
                            sampleCount = samplesPerFrame;

                        for (int sampleCounter = 0; sampleCounter < sampleCount; sampleCounter++)
                        {
                            long rawSample = 0;
                            ByteBoundary b = sensor.mBoundary[byteCounter];

                            if (frame.droppedFrame)
                            {
                                // A dropped frame decodes nothing. The placeholder still passes
                                // through calibration, but 0.0 is what gets stored.
                                rawSample = (long)-32768;
                            }

                            else
                            {
                                // Iterate through the bit crossing boundary in the byte array, leave the rest as 0
                                int byteIndex = b.BeginIndex;

                                while (byteIndex != b.EndIndex)
                                {
                                    if (byteIndex == b.BeginIndex)
                                    {
                                        // The first byte is masked to the bits at and after
                                        // BeginOffset. Example: offset 4 keeps input & 0x0F. The
                                        // partial value is shifted left before each following byte
                                        // is added.
                                        rawSample += (input[byteIndex] & (byte)(0xff >> b.BeginOffset));
                                        rawSample = rawSample << 8;

                                    }
                                    else
                                    {
                                        rawSample += input[byteIndex];
                                        rawSample = rawSample << 8;
                                    }

                                    byteIndex++;
                                }

                                // flush the last byte out the end of the sample
                                if (byteIndex == b.BeginIndex)
                                {
                                    rawSample += (input[byteIndex] & (byte)(0xff >> b.BeginOffset));
                                }
                                else
                                {
                                    rawSample += input[byteIndex];
                                }

                                // Get rid of bits to the left of the last bit
                                rawSample = rawSample >> (7 - b.EndOffset);

                                // Now normalize it to our native size
                                if (b.NativeSize >= b.SampleSize)
                                {
                                    // Shifting by (7 - EndOffset) first drops the bits after the
                                    // sample's last bit. The sample is then shifted left or right
                                    // to NativeSize, depending on which size is larger.
                                    rawSample = rawSample << (b.NativeSize - b.SampleSize);
                                }
                                else
                                {
                                    rawSample = rawSample >> (b.SampleSize - b.NativeSize);
                                }
                            }

                            // Do not do anything if we are told not to
                            // Count back the number of samples we are waiting on, add this sample if not waiting
                            if (countStarts[b.ChannelIndex] <= 0 && countStops[b.ChannelIndex] > 0)
                            {
                                double factor, offset;
                                sensor.GetCalibrationFactor(rawSample, b.ChannelIndex, out factor, out offset);

                                // Add extra check for dropped frames, in which case values in channels are set to unlikely but detectable value
                                if (!frame.droppedFrame)
                                    chanData[b.ChannelIndex].Add((float)(sensor.Chans[chanCounter].GetScaledSample(rawSample, factor, offset)));
                                else
                                    chanData[b.ChannelIndex].Add(0.0f);

                                // A sample is kept only while the start counter is at or below
                                // zero and the stop counter is still positive. Both counters are
                                // decremented for every sample, kept or not.
                                maxDataLength = Math.Max(chanData[b.ChannelIndex].Count, maxDataLength);

                            }

                            // Count this sample as done in the counters
                            countStarts[b.ChannelIndex]--;
                            countStops[b.ChannelIndex]--;
                            byteCounter++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns without consuming anything while a start trigger is armed but not yet reached.
        /// Once startFlag is set it drops frames numbered below startFrame and then decodes the
        /// rest using the boundary map already on the sensor. The map must hold one entry for every
        /// channel's SamplesPerFrame samples, in channel order.
        /// </summary>
        public static void ParseFrame(List<Frame> rawData, List<List<float>> chanData, SensorBase sensor, TriggerStatus trigger, int sensorSamplingMod, out int maxDataLength)
        {
            // Not ready to convert data, it has not fired yet or hasn't been collected yet
            maxDataLength = 0;
            // Trigger not received, or received but ProcessFrame has not yet reached the start
            // frame: the frames stay in rawData for a later call.
            if ((trigger.startTrig && !trigger.startTrigReceived) || (trigger.startTrig && trigger.startTrigReceived && !trigger.startFlag))
                return;

            // Paying attention to trigger, adjust frame here
            if (trigger.startFlag)
            {
                // The comparison is a plain numeric one on the frame number.
                while (rawData.Count > 0)
                {
                    if (rawData[0].frameNumber < trigger.startFrame)
                        rawData.RemoveAt(0);
                    else
                        break;
                }
            }

            // Process all the data in rawData!
            while (rawData.Count > 0)
            {
                // Pull the next EMG data stream
                Frame frame = rawData[0];
                rawData.RemoveAt(0);

                if (frame.rawData[0] == 0x15)
                {
                    // Get a unified data stream
                    byte[] input = new byte[frame.rawData.Length - 2];
                    // Bit positions in this parser count from byte 2 of the frame, not byte 4 as
                    // in ParseADSFrame.
                    System.Array.Copy(frame.rawData, 2, input, 0, frame.rawData.Length - 2);
                    int byteCounter = 0;
                    int[] samplesLeft = new int[sensor.Chans.Count];
                    int[] countStarts = new int[sensor.Chans.Count];
                    int[] countStops = new int[sensor.Chans.Count];

                    for (int i = 0; i < sensor.Chans.Count; i++)
                    {

                        samplesLeft[i] = sensor.Chans[i].SamplesPerFrame;

                        // The start cut applies only once startFlag is set, and the stop cut only
                        // once a stop trigger has been received. The count formula is the same as
                        // in ParseADSFrame.
                        if (frame.frameNumber == trigger.startFrame && trigger.startFlag)
                        {
                            byte localStart = (byte)(.000001 * trigger.startTime * (sensor.Chans[i].SamplesPerFrame / 0.0135));
                            countStarts[i] = localStart;
                        }
                        else
                        {
                            countStarts[i] = 0;
                        }

                        if (frame.frameNumber == trigger.stopFrame && trigger.stopTrigReceived)
                        {
                            byte localStop = (byte)(.000001 * trigger.stopTime * (sensor.Chans[i].SamplesPerFrame / 0.0135));
                            countStops[i] = localStop;
                        }
                        else

                            countStops[i] = sensor.Chans[i].SamplesPerFrame + 1;
                    }





                    for (uint chanCounter = 0; chanCounter < sensor.Chans.Count; chanCounter++)
                    {
                        // Every channel contributes exactly SamplesPerFrame samples, which keeps
                        // byteCounter aligned with the boundary map.
                        for (uint sampleCounter = 0; sampleCounter < samplesLeft[chanCounter]; sampleCounter++)
                        {
                            long rawSample = 0;
                            ByteBoundary b = sensor.mBoundary[byteCounter];

                            if (frame.droppedFrame)
                            {
                                rawSample = (long)-32768;
                            }



                            else
                            {
                                // Iterate through the bit crossing boundary in the byte array, leave the rest as 0
                                int byteIndex = b.BeginIndex;



                                while (byteIndex != b.EndIndex)
                                {
                                    if (byteIndex == b.BeginIndex)
                                    {
                                        rawSample += (input[byteIndex] & (byte)(0xff >> b.BeginOffset));
                                        rawSample = rawSample << 8;

                                    }
                                    else
                                    {
                                        rawSample += input[byteIndex];
                                        rawSample = rawSample << 8;
                                    }

                                    byteIndex++;
                                }



                                // flush the last byte out the end of the sample
                                if (byteIndex == b.BeginIndex)
                                {
                                    rawSample += (input[byteIndex] & (byte)(0xff >> b.BeginOffset));
                                }
                                else
                                {
                                    rawSample += input[byteIndex];
                                }
                                // Get rid of bits to the left of the last bit
                                rawSample = rawSample >> (7 - b.EndOffset);

                                // Now normalize it to our native size
                                if (b.NativeSize >= b.SampleSize)
                                {
                                    rawSample = rawSample << (b.NativeSize - b.SampleSize);
                                }
                                else
                                {
                                    rawSample = rawSample >> (b.SampleSize - b.NativeSize);
                                }

                            }


                            // Do not do anything if we are told not to
                            // Count back the number of samples we are waiting on, add this sample if not waiting
                            if (countStarts[b.ChannelIndex] <= 0 && countStops[b.ChannelIndex] > 0)
                            {
                                double factor, offset;
                                sensor.GetCalibrationFactor(rawSample, b.ChannelIndex, out factor, out offset);

                                // Add extra check for dropped frames, in which case values in channels are set to unlikely but detectable value
                                if (!frame.droppedFrame)
                                    chanData[b.ChannelIndex].Add((float)(sensor.Chans[b.ChannelIndex].GetScaledSample(rawSample, factor, offset)));
                                else
                                    chanData[b.ChannelIndex].Add(0.0f);

                                // maxDataLength is the longest channel list after the additions,
                                // including anything already in chanData.
                                maxDataLength = Math.Max(chanData[b.ChannelIndex].Count, maxDataLength);

                            }

                            // Count this sample as done in the counters
                            countStarts[b.ChannelIndex]--;
                            countStops[b.ChannelIndex]--;
                            byteCounter++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The same decoding as ParseFrame, without the maxDataLength output. The start and stop
        /// cut counts apply whenever a frame number matches, whatever the trigger flags say, and
        /// values are scaled by the channel at chanCounter.
        /// </summary>
        public static void ParseFrameSDK(List<Frame> rawData, List<List<float>> chanData, SensorBase sensor, TriggerStatus trigger, int sensorSamplingMod)
        {
            // Not ready to convert data, it has not fired yet or hasn't been collected yet
            if ((trigger.startTrig && !trigger.startTrigReceived) || (trigger.startTrig && trigger.startTrigReceived && !trigger.startFlag))
                return;

            // Paying attention to trigger, adjust frame here
            if (trigger.startFlag)
            {
                while (rawData.Count > 0)
                {
                    if (rawData[0].frameNumber < trigger.startFrame)
                        rawData.RemoveAt(0);
                    else
                        break;
                }
            }

            // Process all the data in rawData!
            while (rawData.Count > 0)
            {
                // Pull the next EMG data stream
                Frame frame = rawData[0];
                rawData.RemoveAt(0);

                if (frame.rawData[0] == 0x15)
                {
                    byte[] input = new byte[frame.rawData.Length - 2];
                    System.Array.Copy(frame.rawData, 2, input, 0, frame.rawData.Length - 2);
                    int byteCounter = 0;
                    int[] samplesLeft = new int[sensor.Chans.Count];
                    int[] countStarts = new int[sensor.Chans.Count];
                    int[] countStops = new int[sensor.Chans.Count];

                    for (int i = 0; i < sensor.Chans.Count; i++)
                    {

                        samplesLeft[i] = sensor.Chans[i].SamplesPerFrame;

                        if (frame.frameNumber == trigger.startFrame)
                        {
                            byte localStart = (byte)(.000001 * trigger.startTime * (sensor.Chans[i].SamplesPerFrame / 0.0135));
                            countStarts[i] = localStart;
                        }
                        else
                        {
                            countStarts[i] = 0;
                        }

                        if (frame.frameNumber == trigger.stopFrame)
                        {
                            byte localStop = (byte)(.000001 * trigger.stopTime * (sensor.Chans[i].SamplesPerFrame / 0.0135));
                            countStops[i] = localStop;
                        }
                        else

                            countStops[i] = sensor.Chans[i].SamplesPerFrame + 1;
                    }





                    // The same per-sample steps as ParseFrame: extract the bits, normalise to
                    // NativeSize, apply the cut counters, then calibrate or store 0.0 for dropped
                    // frames.
                    for (int chanCounter = 0; chanCounter < sensor.Chans.Count; chanCounter++)
                    {
                        for (int sampleCounter = 0; sampleCounter < samplesLeft[chanCounter]; sampleCounter++)
                        {
                            long rawSample = 0;
                            ByteBoundary b = sensor.mBoundary[byteCounter];

                            if (frame.droppedFrame)
                            {
                                rawSample = (long)-32768;
                            }



                            else
                            {
                                // Iterate through the bit crossing boundary in the byte array, leave the rest as 0
                                int byteIndex = b.BeginIndex;



                                while (byteIndex != b.EndIndex)
                                {
                                    if (byteIndex == b.BeginIndex)
                                    {
                                        rawSample += (input[byteIndex] & (byte)(0xff >> b.BeginOffset));
                                        rawSample = rawSample << 8;

                                    }
                                    else
                                    {
                                        rawSample += input[byteIndex];
                                        rawSample = rawSample << 8;
                                    }

                                    byteIndex++;
                                }



                                // flush the last byte out the end of the sample
                                if (byteIndex == b.BeginIndex)
                                {
                                    rawSample += (input[byteIndex] & (byte)(0xff >> b.BeginOffset));
                                }
                                else
                                {
                                    rawSample += input[byteIndex];
                                }
                                // Get rid of bits to the left of the last bit
                                rawSample = rawSample >> (7 - b.EndOffset);

                                // Now normalize it to our native size
                                if (b.NativeSize >= b.SampleSize)
                                {
                                    rawSample = rawSample << (b.NativeSize - b.SampleSize);
                                }
                                else
                                {
                                    rawSample = rawSample >> (b.SampleSize - b.NativeSize);
                                }

                            }


                            // Do not do anything if we are told not to
                            // Count back the number of samples we are waiting on, add this sample if not waiting
                            if (countStarts[b.ChannelIndex] <= 0 && countStops[b.ChannelIndex] > 0)
                            {
                                double factor, offset;
                                sensor.GetCalibrationFactor(rawSample, b.ChannelIndex, out factor, out offset);

                                // Add extra check for dropped frames, in which case values in channels are set to unlikely but detectable value
                                if (!frame.droppedFrame)
                                    chanData[b.ChannelIndex].Add((float)(sensor.Chans[chanCounter].GetScaledSample(rawSample, factor, offset)));
                                else
                                    chanData[b.ChannelIndex].Add(0.0f);

                            }

                            // Count this sample as done in the counters
                            countStarts[b.ChannelIndex]--;
                            countStops[b.ChannelIndex]--;
                            byteCounter++;
                        }
                    }
                }
            }
        }

        // Helper function to upscale data, might not belong in the Base object
        // Once we get EMG data, we need to make it look like ACC data for downsampling to keep our analysis
        // synchronized. This function does that for us.
        public static List<float> UpsampleEMG(float inRate, List<float> inData, NationalInstruments.Analysis.Dsp.Filters.IirFilterBase filter)
        {
            // An empty input is returned as the same list, without filtering.
            if (inData.Count == 0)
                return inData;

            // The output length is round(fs * n / (inRate / 0.0135)). Example: inRate 26 gives
            // 1925.93 per second; with a 2000 Hz filter and 26 input samples, that is round(27.0)
            // = 27 output samples.
            double[] outSamples = new double[(int)(Math.Round(filter.SamplingFrequency * inData.Count / (inRate / 1.35e-2)))];
            float[] tempData = new float[inData.Count];
            inData.CopyTo(tempData);

            for (int i = 0; i < outSamples.Length; i++)
            {
                // Each output sample maps back to a fractional input index and is linearly
                // interpolated between its two neighbours. Example: with the numbers above, i = 1
                // maps to index 0.963. When the upper neighbour is past the end, the lower sample
                // is copied.
                double outIndex = i * (inRate / 1.35e-2) / filter.SamplingFrequency;
                int low = (int)Math.Floor(outIndex);
                int high = (int)Math.Ceiling(outIndex);
                if (high >= tempData.Length)
                    outSamples[i] = tempData[low];
                else
                    outSamples[i] = tempData[low] + ((tempData[high] - tempData[low]) * (outIndex - low));
            }

            // The interpolated data then passes through the supplied IIR filter before being
            // converted back to float.
            outSamples = filter.FilterData(outSamples);
            List<float> ret = new List<float>(outSamples.Length);
            ret.AddRange(from t in outSamples select (float)t);
            return ret;
        }

        #region GlobalConstants
        /// <summary>
        /// Index = frame type, value = expected frame length, with -1 marking types that are never
        /// accepted. Type 2 expects 20 bytes; types 5, 6 and 7 expect 4; types 11 and 15 expect 5;
        /// type 20 expects 34, type 21 64 and type 22 18. Types of 23 or more fail the length check
        /// and force a resynchronisation.
        /// </summary>
        static int[] FRAMETYPES = {
                        -1, -1, 20, -1, -1, 4,
                        4,4,  -1, -1, -1, 5,
                        -1, -1, -1, 5, -1, -1, -1,
                        -1,
                        34,
                        64, 18
                       };
        #endregion GlobalConstants
    }
}
