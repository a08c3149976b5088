using System;
using System.Collections.Generic;


using NationalInstruments.DAQmx;
using System.Diagnostics;
using Base;

namespace DF
{
    /// <summary>
    /// 
    /// </summary>
    public class DFInputBlock : DFBlockBase
    {
        #region protected

        /// <summary>
        /// True only for the duration of RefreshSubsystemList; ReleaseResources copies it to each
        /// subsystem.
        /// </summary>
        protected bool m_bInRefresh;

        #endregion

        #region public

        public  DFInputBlock()
        {
        }

        #region props

        public InputSubsystemList SubsystemList
        {
            get { return mSubsystemList; }
            protected set { mSubsystemList = value; }
        }

        public event System.EventHandler SubsystemListChanged;

        public int MasterRateRequested
        {
            get { return mMasterRateRequested; }
            set { mMasterRateRequested = value; }
        }

        public int ActualMasterRate
        {
            get { return mActualMasterRate; }
            set { mActualMasterRate = value; }
        }

        public bool InRefresh
        {
            get { return m_bInRefresh; }

        }

        #endregion

        #endregion



        #region overrides
        public override void FirstInit(DFController inParentController)
        {
            base.FirstInit(inParentController);
            // Trigno bases are enumerated before NI devices, and the synthesized source is added
            // last, so it always follows the hardware subsystems in the list.
            SubsystemList = new InputSubsystemList();
            EnumerateHardwareSubsystems();
            AddSynthesisedSources();
        }

        public void ConfigAllSubsystemChans()
        {
            // Release Any Sources we had.
            foreach (InputSubsystemBase ss in SubsystemList)
            {
                // Every subsystem is unhooked and cleared before any is configured again, so no
                // subsystem configures against stale channels of another.
                ss.UnhookFromCDSs();
                ss.ClearSSChannels();
            }
            foreach (InputSubsystemBase ss in SubsystemList)
            {
                try
                {
                    // A failure in one subsystem's configuration is swallowed so the remaining
                    // subsystems still get configured.
                    ss.ConfigChannelsAndCDS();
                }
                catch (Exception)
                {
                }
            }
        }

        private void AddSynthesisedSources()
        {
            SynthesizedDataSourceSS newsrc= new SynthesizedDataSourceSS(this);
            newsrc.OneTimeInitSS();
            SubsystemList.Add(newsrc);
        }

        public void RefreshSubsystemList(PipelineConfigurationCollection inPCC)
        {
            // For Gui ONLY.  Re-acquire changed h/w
            Sysout.MF.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            m_bInRefresh = true;           
            // Hardware is released before the list is replaced, while the old subsystems can still
            // be reached.
            ReleaseResources();
            SubsystemList = new InputSubsystemList();
            InternalChannelList.Clear();
            UnhookFromCDSs();
            EnumerateHardwareSubsystems();
            AddSynthesisedSources();
            ConfigAllSubsystemChans();
            // Try and restore config if we can.
            try
            {
                if (inPCC != null)
                {
                    // Saved pipeline configuration is re-applied to the new subsystems; a failure
                    // only warns the user and the refresh still completes.
                    inPCC.CompleteDeserialization(true);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Can't re-load configuration: " +
                    ex.Message, "Error in Cofiguration After Changing Devices",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
            }
            m_bInRefresh = false;
            Sysout.MF.Cursor = System.Windows.Forms.Cursors.Arrow;
            // Listeners are told after the cursor is restored and the refresh flag cleared.
            if (SubsystemListChanged != null)
                SubsystemListChanged(this, new System.EventArgs());
        }

      
      
        private void EnumerateHardwareSubsystems()
        {
            // Each hardware family is tried separately, so a Trigno failure does not stop NI
            // devices from being found.
            try
            {
                EnumerateTrignoSystems();
            }
            catch (Exception ex)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eMsgCritical,"Error acquiring Trigno hardware: " + ex.Message);
                Trace.WriteLine(ex.StackTrace.ToString());
            }
            try
            {
                EnumerateNISystems();
            }
            catch (Exception ex)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eMsgCritical, "Error acquiring NI hardware: " + ex.Message);
                Trace.WriteLine(ex.StackTrace.ToString());
            }
            try
            {
                EnumerateAVSystems();
            }
            catch (Exception ex)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eMsgCritical, "Error acquiring audio/video hardware: " + ex.Message);
                Trace.WriteLine(ex.StackTrace.ToString());
            }
            try
            {
                EnumerateTpmSystems();
            }
            catch (Exception ex)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eMsgCritical, "Error acquiring Trigno PM hardware: " + ex.Message);
                Trace.WriteLine(ex.StackTrace.ToString());
            }
            try
            {
                EnumerateMyoSystems();
            }
            catch (Exception ex)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eMsgCritical, "Error acquiring Myomonitor hardware: " + ex.Message);
                Trace.WriteLine(ex.StackTrace.ToString());
            }
        }

        private void EnumerateNISystems()
        {
            string[] devnames = DaqSystem.Local.Devices;
            DaqMxAInSS newss=null;
            foreach (string devname in devnames)
            {
                // A failing NI device is reported and skipped; the other devices are still added.
                try
                {
                    newss = new DaqMxAInSS(devname, this);
                    newss.OneTimeInitSS();
                    SubsystemList.Add(newss);
                }
                catch (Exception ex)
                {
                    Sysout.Get().DisplayUserMessage(EMessageSeverity.eMsgCritical, "Error acquiring hardware: " + ex.Message);
                }
            }
        }

        private void EnumerateTrignoSystems()
        {
            if (Trigno.BaseComms.CountConnectedBases() > 0)
            {
                TrignoAInSS newss = new TrignoAInSS(this);
                newss.OneTimeInitSS();
                // A base that needs a firmware update is initialised but not added, so its
                // channels are not offered.
                if (!newss.HWControl.needFirmwareUpdate)
                    SubsystemList.Add(newss);
            }
        }

        private void EnumerateTpmSystems()
        {
            // The PM base is listed only when its TPM connected.
            TpmAInSS newss = new TpmAInSS(this);
            if (newss.HWControl.IsConnected())
            {
                newss.OneTimeInitSS();
                SubsystemList.Add(newss);
            }
        }

        private void EnumerateMyoSystems()
        {
            if (Myo.MyoManager.IsDlinkPresent())
            {
                Myo.MyoAInSS newss = new Myo.MyoAInSS(this);
                newss.OneTimeInitSS();
                SubsystemList.Add(newss);
            }
        }

        private void EnumerateAVSystems()
        {
            try
            {
                List<DeviceNamePair> videoDeviceNames = AVController.Get().GetVideoDeviceNames();
                AVInputSS newss;
                EInputSubsystemType ssType;
                for (int i = 0; i < videoDeviceNames.Count; i++)
                {
                    string name = videoDeviceNames[i].Name;
                    string friendlyName = videoDeviceNames[i].FriendlyName;
                    //set a sensible subsystem type
                    if (AVController.Get().IsVideoModeAvailable( name, EInputSubsystemType.eAudioVideoIn))
                        ssType = EInputSubsystemType.eAudioVideoIn;
                    else if (AVController.Get().IsVideoModeAvailable(name, EInputSubsystemType.eVideoIn))
                        ssType = EInputSubsystemType.eVideoIn;
                    else
                        continue;
                    newss = new AVInputSS(name, friendlyName, this, ssType);
                    newss.OneTimeInitSS();
                    SubsystemList.Add(newss);

                }
                videoDeviceNames = AVController.Get().GetAudioDeviceNames();
                for (int i = 0; i < videoDeviceNames.Count; i++)
                {
                    string name = videoDeviceNames[i].Name;
                    string friendlyName = videoDeviceNames[i].FriendlyName;
                    if (AVController.Get().IsAudioModeAvailable(name, EInputSubsystemType.eAudioIn))
                    {
                        ssType = EInputSubsystemType.eAudioIn;
                        newss = new AVInputSS(name, friendlyName, this, ssType);
                        newss.OneTimeInitSS();
                        SubsystemList.Add(newss);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }



        public InputSubsystemBase SelectSubsystem(EDFChannelDataType inChannelType)
        {
            foreach (InputSubsystemBase ss in SubsystemList)
            {
                if (ss.ChannelType == inChannelType)
                {
                    return ss;
                }
            }
            return null;
        }

        public override void PropagateChannelConfig()
        {
            base.PropagateChannelConfig();
        }

        /// <summary>
        ///  Allocate hardware resources and 'pin' them.
        /// </summary>
        public override void PrepForRun()
        {

            base.PrepForRun();

            // Allocate h/w resources

            // May have to bring -up two subsystems, an 'actual', and a digital one for synthetic video
            // We assume that synthetic always matches the 'first' 'actual'.
            InputSubsystemBase actSS = null, synthSS = null;
            // The synthesized subsystem is timed by the first non-synthesized subsystem with
            // channels, in list order; with none, its master is set to null.
            foreach (InputSubsystemBase ss in SubsystemList)
            {
                if (ss.SubsystemType == EInputSubsystemType.eSynthesizedData && ss.HasChannelsAllocated)
                    synthSS = ss;
                else if (ss.SubsystemType != EInputSubsystemType.eSynthesizedData &&
                    ss.HasChannelsAllocated && actSS == null)
                    actSS = ss;
            }
            if (synthSS != null)
            {
                ((SynthesizedDataSourceSS)synthSS).MasterTimeSubsystem = actSS;
            }


            foreach (InputSubsystemBase ss in SubsystemList)
            {
                if (ss.HasChannelsAllocated)
                {

                    try
                    {
                        // A resource failure is reported and the other subsystems still allocate,
                        // so a run can go ahead partly set up.
                        ss.AllocResources();
                    }
                    catch (Exception ex)
                    {
                        Sysout.Get().DisplayUserMessage(EMessageSeverity.eMsgCritical, "Error acquiring resources: " + ex.Message + " the data acquisition sub-system may not run as expected.  Stack trace: " + ex.StackTrace.ToString());
                    }
                }
            }
        }

        public override void CleanupAfterPrepForRun()
        {
            base.CleanupAfterPrepForRun();
        }

        public override void MakeCDPConnections(ChannelDataPathList channelDataPathBaseList)
        {
            // First make arrangements for creating CDPs.
            base.MakeCDPConnections(channelDataPathBaseList);

            // We go through the channels listing CDPs we own and add CDPs to each channel
            // This algorithm, depends on *standard ordering of CDP sink* and so on, we
            // could optimize for IWs by performing a scan in DisplayChannel order.
            foreach (ChannelBase chan in InternalChannelList)
            {
                // Every channel's ownership is reset first, so only paths in this call own
                // channels afterwards.
                chan.OwnerCDPs.Clear();
                chan.Configured = false;
            }
            foreach (ChannelDataPath cdp in channelDataPathBaseList)
            {
                if (cdp.InputBlock.SS != null)
                {
                    // Counting starts at 1, so the loop stops once NumChannels channels are taken;
                    // e.g. NumChannels 3 takes three and ends at 4, while ending at 3 or less
                    // means too few and throws.
                    int thisCDPsNumChannels = 1;
                    // Choose channels from subsystem
                    // Walk subsystems until we find one with an appropriate number of channels.
                    if (cdp.InputBlock.ChanNames.Length == 0)
                    {
                        foreach (InputBlockChannel chan in InternalChannelList)
                        {
                            // Channels are handed out in InternalChannelList order, and a channel
                            // taken by an earlier path is not reused.
                            if (chan.OwnerSubsystem == cdp.InputBlock.SS && !chan.Configured)
                            {
                                chan.Configured = true;
                                chan.OwnerCDPs.Add(cdp);
                                thisCDPsNumChannels++;
                                if (thisCDPsNumChannels > cdp.NumChannels)
                                    break;
                            }
                        }
                        if (thisCDPsNumChannels <= cdp.NumChannels)
                        {
                            throw new Exception("Insufficient channels in subsystem" + cdp.InputBlock.SS.ToString() + " for request");
                        }
                    }
                    else
                    {
                        foreach (string chanName in cdp.InputBlock.ChanNames)
                        {
                            // Named channels are looked up by name within the path's subsystem and
                            // may already belong to another path.
                            InputBlockChannel ch = (InputBlockChannel)InternalChannelList[chanName, cdp.InputBlock.SS];
                            ch.Configured = true;
                            ch.OwnerCDPs.Add(cdp);
                        }

                    }
                    // Inform client (display) of their channel configuration which
                    // they could not of known until we shook/cajoled the system into coming up
                    // to speed with what the user wanted.
                    if (cdp.InputBlock.ConfigureCallback != null)
                        cdp.InputBlock.ConfigureCallback.Invoke(cdp, cdp.InputBlock);
                }
            }
        }

        public override void MakeChannelDataSources()
        {

        }

        public override void MakePassThroughChannels()
        {
        }

        /// <summary>
        /// Populate RunInfo on the basis of which subsystems are active, it would be nice
        /// to do this from the Display<->CDP connections but there is sometimes a delay
        /// before these can be made because they are lazy.  So, we do it here.  POST
        /// PrepforRun because we assume we need display to be laid out to populate run info.
        /// </summary>
        public void PopulateRunInfo()
        {
            foreach (InputSubsystemBase ss in SubsystemList)
            {
                if (ss.HasChannelsAllocated)
                    ss.PopulateRunInfo();
            }
        }

        /// <summary>
        /// Nominally start the data collection from NI devices
        /// </summary>
        public override void StartDF()
        {
            base.StartDF();
            // Force Prestart (set up clocks for *everyone* before starting *anyone*
            foreach (InputSubsystemBase ss in SubsystemList)
            {
                if (ss.HasChannelsAllocated)
                    ss.PreStartSS();
            }
            // Start Backwards for mimimum time differences.
            // This necessitates the 'automatic reversal' of the AVCapture subsystems. 
            for (int i = SubsystemList.Count - 1; i >= 0; --i)
            {
                if (SubsystemList[i].HasChannelsAllocated)
                    SubsystemList[i].StartSS();
            }
        }

        /// <summary>
        /// Nominally stop the data acquisition from the NI devices.
        /// </summary>
        public override void StopDF()
        {
            base.StopDF();
            foreach (InputSubsystemBase ss in SubsystemList)
            {
                if (ss.HasChannelsAllocated)
                    ss.StopSS();
            }
        }

        /// <summary>
        /// Nominal cancel the data acquisition from NI devices
        /// </summary>
        public override void CancelDF()
        {
            base.CancelDF();
            foreach (InputSubsystemBase ss in SubsystemList)
            {
                if (ss.HasChannelsAllocated)
                    ss.CancelSS();
            }
        }

        /// <summary>
        /// Allow DAQmx input task to be unconfigured.
        /// <remark>
        /// Can't easily get the read to return with an error in the same thread
        /// without lumping the very lengthy clocking/amplifier stuff into the 
        /// read thread too and that might stall.  So, we temporarily 'go dumb'
        /// and change read to error state on next instance of acquisition.
        /// </remark>
        /// </summary>
        public void ReleaseResources()
        {
            foreach (InputSubsystemBase ss in SubsystemList)
            {
                ss.InRefresh = m_bInRefresh;
                ss.ReleaseResources();
            }
        }

        public InputSubsystemBase SSForName(string inName)
        {
            foreach (InputSubsystemBase ss in SubsystemList)
            {
                if (ss.Name == inName)
                {
                    return ss;
                }
            }
            return null;
        }

        public IEnumerable<InputSubsystemBase> SubsystemsOfType(EInputSubsystemType ssType)
        {
            lock (SubsystemList.SyncRoot)
            {
                // The type is kept in a field for the filter; the lock is held across the whole
                // enumeration, so iterating blocks other users of SyncRoot until it ends or is
                // disposed.
                mCurrentSsType = ssType;
                foreach (InputSubsystemBase obj in SubsystemList.Filter(
                        (InputSubsystemBase subsys) => {return IsSubsystemType(subsys); }))
                {
                    yield return obj;
                }
            }
        }

        private bool IsSubsystemType(InputSubsystemBase ss)
        {
            return (ss.SubsystemType == mCurrentSsType);
        }

        #endregion

        #region protected

        private InputSubsystemList mSubsystemList;
        private int mMasterRateRequested = 2000;
        private int mActualMasterRate = 2000;
        private EInputSubsystemType mCurrentSsType;

        #endregion

        public bool needTrignoUpdate;
    }
}
