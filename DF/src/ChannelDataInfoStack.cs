using System;
using System.Collections.Generic;

namespace DF
{
    #region ChannelDataPathList
    [Serializable]
    public class PipelineConfigurationCollectionList : List<PipelineConfigurationCollection>
    {
        public PipelineConfigurationCollectionList()
        {
        }
    }
    #endregion

    #region CDPDescription
    [Serializable]
    public class CDPDescription
    {
        #region ctors

        public CDPDescription(SensorBase inSensor, ChannelBase inChan, InputSubsystemBase inSS, PipelineConfigurationCollection inParentPCC)
        {
            ParentPCC = inParentPCC;
            // CommonInit must run after ParentPCC is set because the two filter stack lists
            // capture ParentPCC when they are built; CommonInit also resets ChanName, so it has to
            // come before ChanName is assigned.
            CommonInit();
            SensorName = inSensor.UserAssignedName;
            SSName = inSS.Name;
            ChanName = inChan.Name;
            InChanPBII = new ParameterizedBlockInstanceInfo(inChan);
            IChan = inChan as InputBlockChannel;
            // DisplayName is written on the shared InputBlockChannel, so every CDPDescription
            // referencing this channel sees the sensor name prefix. The cast means inChan must be
            // an InputBlockChannel, otherwise IChan is null and this line throws.
            IChan.DisplayName = inSensor.UserAssignedName + "." + IChan.HardwareChannel.ToString();
        }

        public CDPDescription(SensorBase inToSensor, CDPDescription inReferenceCDPD)
        {
            //Same as above, but we pull channelinfo from the reference CDPD and the In stack from the original
            ParentPCC = inReferenceCDPD.ParentPCC;
            // A copy gets an explicit name so it does not fall back to ChanName. The suffix is the
            // target sensor's current OwnedCDPDs count, so copying twice to a sensor with 2 CDPDs
            // gives "X-Copy.2" both times unless the list grows in between.
            Name = inReferenceCDPD.Name + "-Copy." + inToSensor.OwnedCDPDs.Count.ToString();
            CommonInit();
            SharesAnother = true;
            SensorName = inToSensor.UserAssignedName;
            SSName = inReferenceCDPD.SSName;
            ChanName = inReferenceCDPD.IChan.Name;
            // InChanPBII and IChan are shared by reference with the source description, not
            // duplicated, so changes to one are seen through the other.
            InChanPBII = inReferenceCDPD.InChanPBII;
            IChan = inReferenceCDPD.IChan;
        }

        public CDPDescription(SensorBase inToSensor, Base.DBFileMapping inMapping, string inChanName, PipelineConfigurationCollection inParentPCC)
        {
            //We're using this to load from a file
            ParentPCC = inParentPCC;
            CommonInit();
            SharesAnother = false;
            SensorName = inToSensor.UserAssignedName;
            // An empty SSName is the marker MakeCDP uses to read this channel from the file
            // mapping instead of a hardware subsystem.
            SSName = "";
            DBFileMappingKey = inMapping.Key;
            ChanName = inChanName;
            // No live channel exists for file sourced data; IChan stays null, so code reading
            // IChan.Name must not be used on these descriptions.
            InChanPBII = null;
            IChan = null;
        }
        void CommonInit()
        {
            mChanName = "";
            mInStackFII = new ParameterizedBlockInstanceInfoList(ParentPCC);
            mOutStackFII = new ParameterizedBlockInstanceInfoList(ParentPCC);
            OutputMappings = new OutputMappingList();
        }
        #endregion

        #region props
        public string SensorName
        {
            get { return mSensorName; }
            set { mSensorName = value; }
        } string mSensorName;

        /// <summary>
        /// An empty or null stored name means the description takes the channel name, so renaming
        /// the channel renames a base description.
        /// </summary>
        public string Name
        {
            //The base CDPDs automatically get the name of their channel
            //Others get their own names
            get { if (string.IsNullOrEmpty(mName)) return ChanName; return mName; }
            set { mName = value; }
        }  string mName = "";

        public ParameterizedBlockInstanceInfo InChanPBII
        {
            get { return mInChanPBII; }
            set { mInChanPBII = value; }
        } ParameterizedBlockInstanceInfo mInChanPBII;

        public InputBlockChannel IChan
        {
            get { return mIChan; }
            set { mIChan = value; }
        }  [NonSerialized] InputBlockChannel mIChan;

        public bool SharesAnother
        {
            get { return mSharesAnother; }
            set { mSharesAnother = value; }
        } bool mSharesAnother;

        public PipelineConfigurationCollection ParentPCC
        {
            get { return mParentPCC; }
            set { mParentPCC = value; }
        } [NonSerialized] PipelineConfigurationCollection mParentPCC;

        public string SSName
        {
            get { return mSSName; }
            set { mSSName = value; }
        } string mSSName;

        public string ChanName
        {
            get { return mChanName; }
            set { mChanName = value; }
        } string mChanName;

        public ParameterizedBlockInstanceInfoList InStackFII
        {
            get { return mInStackFII; }
            set { mInStackFII = value; }
        }  ParameterizedBlockInstanceInfoList mInStackFII;

        public long DBFileMappingKey
        {
            get { return mDBFileMappingKey; }
            set { mDBFileMappingKey = value; }
        }  long mDBFileMappingKey;

        public ParameterizedBlockInstanceInfoList OutStackFII
        {
            get { return mOutStackFII; }
            set { mOutStackFII = value; }
        } ParameterizedBlockInstanceInfoList mOutStackFII;

        public OutputMappingList OutputMappings
        {
            get { return mOutputMappings; }
            set { mOutputMappings = value; }
        } OutputMappingList mOutputMappings;
        #endregion

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Throws when the port cannot take the sensor's channel type, so callers should check
        /// CanConnectToPO first if they want to avoid the exception.
        /// </summary>
        public OutputMapping AddMainPortOutputMapping(PipelineOutputContainerBase inPOC, PipelineOutputBase inPO, Base.DrawingParameters inDP)
        {
            if (!CanConnectToPO(inPO))
                throw new Exception("Specified PO cannot display this channel's data");

            OutputMapping newOM = new OutputMapping(ParentPCC, inPOC, inPO, inPO.MainPort, inDP);
            OutputMappings.Add(newOM);
            return newOM;
        }

        /// <summary>
        /// Builds a runtime ChannelDataPath. The sensor lookup by SensorName and, for files, the
        /// mapping and dataset lookups by key must all succeed or this fails.
        /// </summary>
        public ChannelDataPath MakeCDP()
        {
            //We need to make our channel and add it to the correct subsystem

            ChannelDataPath rChan = null;

            SensorBase sb = ParentPCC.Sensors[SensorName];
            // File sourced descriptions name the path by ChanName; subsystem ones use Name, which
            // may be a "-Copy" name.
            if (String.IsNullOrEmpty(SSName))
            {
                //We expect this channel to come from a file

                Base.DBFileMapping fileMapping = (Base.DBFileMapping)(Base.DB.Get().FileMappingCollection.FindItemByKey(DBFileMappingKey));
                Base.DBDataset ds = Base.DB.Get().DatasetCollection.FindItemByKey(fileMapping.ForDataset);

                //Make the chan and setup the storage manager so that it reads from the file.
                rChan = new ChannelDataPath(ChanName, 1, ds, sb.SensorChannelType);
                Utilities.StringList chanNames = new Utilities.StringList(1);
                chanNames.Add(ChanName);
                FileAccessRequest newFAR = new FileAccessRequest(fileMapping, chanNames);
                // Replaces any existing request list, so the path reads exactly one file channel.
                rChan.StorageManagerBlock.FileAccessList = new FileAccessRequestList();
                rChan.StorageManagerBlock.FileAccessList.Add(newFAR);
            }
            else
            { 
                //We expect this channel to come from a subsystem
                rChan = new ChannelDataPath(Name, 1, DFController.Get().DFHardwareInputBlock.SSForName(SSName));
                rChan.InputBlock.ChanNames = new String[1];
                rChan.InputBlock.ChanNames[0] = ChanName;

                //The SS still has the initial hardware settings. Restore them to try to
                //match what the channel managed. If you don't do this, some features in the
                //old channel might work differently b/c the SS hardware settings weren't synced.
                InputSubsystemBase newSS = rChan.InputBlock.SS;
                // Subsystem settings saved on the sensor overwrite the subsystem's current
                // hardware settings; with no saved settings the subsystem is left as it is.
                if (sb.SubsystemParameters != null)
                    newSS.DeserializeParameters(sb.SubsystemParameters);
            }

            rChan.Sensor = sb;

            return rChan;
        }

        public void AddFilter(DFFilterBase inNewFilter, bool inInputFilter)
        {
            // Reuses the PCC-wide info for a block already registered, so the same filter instance
            // shared by several stacks has one UID.
            int fii = ParentPCC.FilterPBIIs.RefOrMakePBIIForPB(inNewFilter);

            if (inInputFilter)
                InStackFII.Add(ParentPCC.FilterPBIIs.FindGivenID(fii));
            else
                OutStackFII.Add(ParentPCC.FilterPBIIs.FindGivenID(fii));
        }

        public void RemoveFilter(ParameterizedBlockInstanceInfo inVictimFilter, bool inInputFilter)
        {
            ParameterizedBlockInstanceInfoList fiiList = OutStackFII;

            if (inInputFilter)
                fiiList = InStackFII;

            // Removes by reference; a filter info that is not in the chosen stack is ignored.
            fiiList.Remove(inVictimFilter);
        }

        public bool CanConnectToPO(PipelineOutputBase inPO)
        {
            SensorBase sb = ParentPCC.Sensors[SensorName];
            return inPO.MainPort.CanConnectChannelType(sb.SensorChannelType);
        }
    }
    #endregion

    #region CDPDList
    [Serializable]
    public class CDPDescriptionList : List<CDPDescription>
    {
        //returns -1 if no CDPD holds the specified chan.
        internal int FindIndexGivenChan(ChannelBase inChan)
        {
            if (inChan == null)
                return -1;

            int i = 0;
            foreach (CDPDescription cdpd in this)
            {
                // The channel itself, or one made from it down the path ("->output",
                // "->filter (...)", or "_<file>->" for a stored file). The first match in list
                // order wins.
                if (inChan.Name == cdpd.ChanName || inChan.Name.StartsWith(cdpd.ChanName + DFController.kNameSep) ||
                    inChan.Name.StartsWith(cdpd.ChanName + "_"))
                    return i;
                i++;
            }
            return -1;
        }

    }
    #endregion

    #region OutputMapping
    //Output mappings map a channel data path to a POInstance
    //This is here b/c the channel data descriptions will need to remember
    // what display they are mapped to.

    [Serializable]
    public class OutputMapping
    {
        /// <summary>
        /// PCC internal destination POC instance for this OutputMapping.
        /// i.e., this is the POC to which we are mapping data (and display.)
        /// </summary>
        public int POCInstancePBIID
        {
            get { return mPOCInstancePBIID; }
            set { mPOCInstancePBIID = value; }
        } int mPOCInstancePBIID;

        /// <summary>
        /// PCC internal index to the PO template used to make an instance for POCInstancePBII.
        /// </summary>
        public int POTemplateID
        {
            get { return mPOTemplateID; }
            set { mPOTemplateID = value; }
        } int mPOTemplateID;

        public string PortName
        {
            get { return mPortName; }
            set { mPortName = value; }
        } string mPortName;

        public Base.DrawingParameters DP
        {
            get { return mDP; }
            set { mDP = value; }
        } Base.DrawingParameters mDP;

        /// <summary>
        /// Registers the container and the output in the PCC lists, or reuses their existing
        /// entries, and writes the resulting IDs back onto both objects as their TemplateID.
        /// </summary>
        public OutputMapping(PipelineConfigurationCollection inPCC, PipelineOutputContainerBase inPOC, PipelineOutputBase inPO, POPort inPort, Base.DrawingParameters inDP)
        {
            POCInstancePBIID = inPCC.POCPBIIs.RefOrMakePBIIForPB(inPOC);
            POTemplateID = inPCC.POPBIIs.RefOrMakePBIIForPB(inPO);
            PortName = inPort.Name;
            DP = inDP;
            inPOC.TemplateID = POCInstancePBIID;
            inPO.TemplateID = POTemplateID;
        }
    }
    #endregion

    #region OMList
    [Serializable]
    public class OutputMappingList : List<OutputMapping>
    {
        public OutputMappingList()
        {
        }

    }
    #endregion

    #region ParameterizedBlockInstanceInfo
    [Serializable]
    public class ParameterizedBlockInstanceInfo
    {

        public ParameterizedBlockInstanceInfo(string inName, int inVersion, byte[] inParams)
        {
            ParameterizedBlockName = inName;
            ParameterizedBlockVersion = inVersion;
            SerializedParameters = inParams;

            //For things that are retored, we will try later to find the appropriate tmeplate
            //instance. We couldn't do it here b/c the PE might not be hosted yet (since we
            //don't rehost blocks until after we've found all the POs that each channel ends
            //in.)
            ParameterizedBlockInstance = null;
        }

        /// <summary>
        /// Snap-ins keep their declared name and version; any other block is named by ToString()
        /// with version 1. Parameters are captured once here and are not refreshed when the block
        /// changes later.
        /// </summary>
        public ParameterizedBlockInstanceInfo(Base.IParameterizedBlock inParameterizedBlockInstance)
        {
            Base.IEMGSnapIn snapBlock = inParameterizedBlockInstance as Base.IEMGSnapIn;

            if (snapBlock != null)
            {
                ParameterizedBlockName = snapBlock.Description.SnapinName;
                ParameterizedBlockVersion = snapBlock.Description.Version;
            }
            else
            {
                ParameterizedBlockName = inParameterizedBlockInstance.ToString();
                ParameterizedBlockVersion = 1;
            }
            ParameterizedBlockInstance = inParameterizedBlockInstance;
            SerializedParameters = inParameterizedBlockInstance.SerializeParameters();
        }

        public string ParameterizedBlockName
        {
            get { return mParameterizedBlockName; }
            set { mParameterizedBlockName = value; }
        } string mParameterizedBlockName;

        public int ParameterizedBlockVersion
        {
            get { return mParameterizedBlockVersion; }
            set { mParameterizedBlockVersion = value; }
        } int mParameterizedBlockVersion;

        public string ParameterizedBlockInstanceName
        {
            get { return mParameterizedBlockInstanceName; }
            set { mParameterizedBlockInstanceName = value; }
        } string mParameterizedBlockInstanceName;

        public Base.IParameterizedBlock ParameterizedBlockInstance
        {
            get { return mParameterizedBlockInstance; }
            set { mParameterizedBlockInstance = value; }
        } [NonSerialized] Base.IParameterizedBlock mParameterizedBlockInstance;

        public byte[] SerializedParameters
        {
            get { return mSerializedParameters; }
            set { mSerializedParameters = value; }
        } byte[] mSerializedParameters;

        /// <summary>
        /// -1 means no UID has been assigned yet; ParameterizedBlockInstanceInfoList.Add gives it
        /// one.
        /// </summary>
        public int UID
        {
            get { return mUID; }
            set { mUID = value; }
        } int mUID = -1;
    }
    #endregion 

    #region PBIIList
    [Serializable]
    public class ParameterizedBlockInstanceInfoList : List<ParameterizedBlockInstanceInfo>
    {
        public ParameterizedBlockInstanceInfoList(PipelineConfigurationCollection inParentPCC)
        {
            ParentPCC = inParentPCC;
        }

        public PipelineConfigurationCollection ParentPCC
        {
            get { return mParentPCC; }
            set { mParentPCC = value; }
        } PipelineConfigurationCollection mParentPCC;

        /// <summary>
        /// Every Add takes a fresh UID from ParentPCC, even for an info that already has one, so
        /// adding one object to two lists leaves it with the UID of the later list. ParentPCC must
        /// be set before Add.
        /// </summary>
        public void Add(ParameterizedBlockInstanceInfo inNewPBII)
        {
            //We assign UIDs to allow the PCCPersistor to serialize references. Note that our UIDS
            //are not the same as the drawing pipelines (the PCCP and DP assign right before
            //serialization and then republish after it's safe to do so.) This is done to allow the
            //DP and the collection to live seperate, but similar lives.
            inNewPBII.UID = ParentPCC.NextPCCID++;
            base.Add(inNewPBII);
        }

        public ParameterizedBlockInstanceInfo FindGivenID(int inID)
        {
            foreach (ParameterizedBlockInstanceInfo pbiI in this)
                if (pbiI.UID == inID)
                    return pbiI;

            return null;
        }

        /// <summary>
        /// Hides the base indexer with a read-only one; the base setter can still be reached
        /// through a List cast.
        /// </summary>
        new public ParameterizedBlockInstanceInfo this[int inIndex]
        {
            get
            {
                return base[inIndex];
            }
        }

        #region gets
        public ParameterizedBlockInstanceInfo GetPBIIForPB(Base.IParameterizedBlock inParameterizedBlock)
        {
            foreach (ParameterizedBlockInstanceInfo pbiI in this)
                if (pbiI.ParameterizedBlockInstance == inParameterizedBlock)
                    return pbiI;

            return null;
        }

        /// <summary>
        /// Returns a UID, not an index; use FindGivenID to get the info. Blocks are compared by
        /// reference.
        /// </summary>
        public int RefOrMakePBIIForPB(Base.IParameterizedBlock inParameterizedBlock)
        {
            ParameterizedBlockInstanceInfo pbi = GetPBIIForPB(inParameterizedBlock);

            if (pbi == null)
            {
                pbi = new ParameterizedBlockInstanceInfo(inParameterizedBlock);
                Add(pbi);
            }
            return pbi.UID;
        }
        #endregion
    }
    #endregion
}
