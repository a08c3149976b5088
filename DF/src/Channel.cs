/*
 * Keeps a data-flow block's channels in an ordered list, along with the settings that travel with
 * each channel. DFChannelList numbers each added channel by its position. It offers linear lookups
 * by name, by name within an input subsystem or creator, and by position among channels on a data
 * path. ChannelPairList records input/output name pairs with the data source that forces them.
 * ChannelBase finds its data source and path by following SourceChannel names back through
 * SourceChanList until it reaches a channel with a local data source, and it writes and reads its
 * parameters as an ObjectList in a fixed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Utilities;

namespace DF
{
  /// <summary>
  /// Every lookup here is a linear scan that returns the first match, so duplicate names resolve to
  /// the earliest-added channel.
  /// </summary>
  public class DFChannelList : List<ChannelBase>
  {
    public DFChannelList() { }

    public DFChannelList(ChannelBase inOneChan)
    {
      this.Add(inOneChan);
    }

    /// <summary>
    /// Hides List.Add so that a channel's Number becomes its position at insertion: the first
    /// channel added gets 0, the third gets 2. Hiding only applies through a DFChannelList-typed
    /// reference, so adds made through List&lt;ChannelBase&gt; skip the numbering, and Insert or
    /// Remove leave existing numbers unchanged.
    /// </summary>
    new public void Add(ChannelBase inNewChan)
    {
      inNewChan.Number = this.Count;
      base.Add(inNewChan);
    }

    public void DumpChannelList(Utilities.Logger inLogger, string inHeader)
    {
      DumpChannelList(false, inLogger, inHeader);
    }

    /// <summary>
    /// The header comes from the first channel only and is skipped in brief mode; an empty list
    /// skips both the header and the value loop.
    /// </summary>
    public void DumpChannelList(bool inBrief, Utilities.Logger inLogger, string inHeader)
    {
      if (inBrief == false && this.Count > 0)
        this[0].DumpChannelHeader(inLogger);
      foreach (ChannelBase ch in this)
        ch.DumpChannelValues(inBrief, inLogger);
    }

    /// <summary>
    /// Matches names with case-sensitive string.Equals and returns null when no channel has the
    /// name.
    /// </summary>
    public ChannelBase this[string inName]
    {
      get
      {
        foreach (ChannelBase ch in this)
        {
          if (ch.Name.Equals(inName))
            return ch;
        }
        return null;
      }
    }

    public ChannelBase this[string inName, InputSubsystemBase ss]
    {
      get
      {
        // The cast requires each channel reached by the filter to be an InputBlockChannel; any
        // other channel type throws InvalidCastException during enumeration.
        foreach (ChannelBase ch in Filter(x => ((InputBlockChannel)x).OwnerSubsystem == ss))
        {
          if (ch.Name.Equals(inName))
            return ch;
        }
        return null;
      }
    }

    public ChannelBase this[string inName, EChannelCreator inCreator]
    {
      get
      {
        foreach (ChannelBase ch in Filter(chan => chan.Creator == inCreator))
        {
          if (ch.Name.Equals(inName))
            return ch;
        }
        return null;
      }
    }

    public delegate bool Predicate(ChannelBase inputValue);

    /// <summary>
    /// Runs lazily, so the predicate is evaluated as the caller enumerates, and changing the list
    /// during that enumeration makes the List enumerator throw.
    /// </summary>
    public IEnumerable<ChannelBase> Filter(Predicate condition)
    {
      foreach (var i in this)
      {
        if (condition(i))
        {
          yield return i;
        }
      }
    }

    /// <summary>
    /// Counts through the subsystem's own MyChannels sequence, not this list: index 2 returns the
    /// third channel yielded there. An index past the end throws IndexOutOfRangeException instead
    /// of returning null.
    /// </summary>
    public InputBlockChannel this[int index, InputSubsystemBase inputSS]
    {
      get
      {
        int curIndex = 0;
        foreach (InputBlockChannel chan in inputSS.MyChannels())
        {
          if (curIndex == index)
            return chan;
          curIndex++;
        }
        throw new IndexOutOfRangeException();
      }
    }

    /// <summary>
    /// Counts only channels whose OwnerCDPs contain the path, so if channels 0, 3 and 5 belong to
    /// it, index 1 returns channel 3. Returns null when there are fewer matches than the index
    /// needs.
    /// </summary>
    public ChannelBase this[int inIndex, ChannelDataPath inCDP]
    {
      get
      {
        int i = 0;
        foreach (ChannelBase ch in this)
        {
          if (ch.OwnerCDPs.Contains(inCDP))
          {
            if (i == inIndex)
              return ch;
            i++;
          }
        }
        return null;
      }
    }


  }

  /// <summary>
  /// Stores channel names rather than references, so later lookups match by name. A null input
  /// channel is stored as an empty name, while the output channel must be non-null.
  /// </summary>
  public class ChannelPair
  {
    public string mInChanName;
    public string mOutChanName;
    public ChannelDataSource mForcingCDS;

    public ChannelPair(ChannelBase inIn, ChannelBase inOut, ChannelDataSource inCDS)
    {
      if (inIn != null)
        mInChanName = inIn.Name;
      else
        mInChanName = "";
      mOutChanName = inOut.Name;
      this.mForcingCDS = inCDS;
    }
  }

  public class ChannelPairList : List<ChannelPair>
  {
    /// <summary>
    /// Each finder returns the first pair that matches, or null; the two name finders compare with
    /// string equality and the data-source finder uses ==.
    /// </summary>
    public ChannelPair FindGivenLeft(ChannelBase inLeft)
    {
      foreach (ChannelPair cp in this)
      {
        if (inLeft.Name == cp.mInChanName)
          return cp;
      }
      return null;
    }
    public ChannelPair FindGivenRight(ChannelBase inRight)
    {
      foreach (ChannelPair cp in this)
      {
        if (inRight.Name == cp.mOutChanName)
          return cp;
      }
      return null;
    }
    public ChannelPair FindGivenCDS(ChannelDataSource inCDS)
    {
      foreach (ChannelPair cp in this)
      {
        if (inCDS == cp.mForcingCDS)
          return cp;
      }
      return null;
    }

  }

  [Serializable]
  public class ChannelBase : Base.IParameterizedBlock
  {
    /// <summary>
    /// Static counter shared by all channels and not part of any instance's serialized state. Each
    /// constructor increments it before reading it, so the first channel created gets UID 1.
    /// </summary>
    private static int smUIDnum;

    /// <summary>
    /// Stays -1 until DFChannelList.Add or SetParameters assigns it.
    /// </summary>
    private int mNumber = -1;

    private int mUIDnum = -1;

    /// <summary>
    /// NonSerialized fields come back as null or default after binary deserialization, because
    /// constructors and field initializers do not run then; mOwnerCDPs is therefore null rather
    /// than an empty list.
    /// </summary>
    [NonSerialized]
    private SignalCache.DataUser mDataUser;   // do not serialize...
    private EChannelCreator mCreator;
    [NonSerialized]
    private ChannelDataPathList mOwnerCDPs = new ChannelDataPathList();// do not serialize.
    [NonSerialized]
    private DFChannelList mSourceChanList;    // do not serialize
    private int mHardwareChannel = -1;
    private EDFChannelDataType mType;
    private EChannelFlowType mFlowType;
    private bool mEnabled;
    private string mName = "Chan";
    private string mDisplayName = "";       // if not set we'll generate something, see code lower down
    private string mDescription = "Default channel settings";
    private bool mConfigured;
    [NonSerialized]
    private bool mOwnerBlockNeedsDriver;
    [NonSerialized]
    private ChannelBase mSourceChannel;
    [NonSerialized]
    private ChannelDataSource mLocalChannelDataSource;
    [NonSerialized]
    private ChannelBase mOriginChannel;
    private double mExternalGain = 1.0;
    private double mExternalOffset;
    private double mInternalGain = 1.0;
    private double mInternalOffset;
    protected const int kNumParams = 11;

    public ChannelBase()
    {
      ChannelBase.smUIDnum++;
      mUIDnum = ChannelBase.smUIDnum;
    }

    //
    // Copy an existing channel when the specification of the acquired chanbase is already known.
    public ChannelBase(ChannelBase inCopyFrom)
    {
      // The copy gets a fresh UID, an unknown creator and an empty path list, but shares the
      // original's source links and settings. Gains, offsets, DataUser, DisplayName and TemplateID
      // are not copied and keep their defaults.
      ChannelBase.smUIDnum++;
      mUIDnum = ChannelBase.smUIDnum;
      Number = inCopyFrom.Number;
      this.Name = inCopyFrom.Name;
      this.Creator = EChannelCreator.eUnknown;
      this.OwnerCDPs = new ChannelDataPathList();
      this.SourceChanList = inCopyFrom.SourceChanList;
      this.Type = inCopyFrom.Type;
      this.FlowType = inCopyFrom.FlowType;
      this.HardwareChannel = inCopyFrom.HardwareChannel;
      this.Enabled = inCopyFrom.Enabled;
      this.OwnerBlockNeedsDriver = inCopyFrom.OwnerBlockNeedsDriver;
      this.Configured = inCopyFrom.Configured;
      this.Description = inCopyFrom.Description;
      this.SourceChannel = inCopyFrom.SourceChannel;
      this.LocalChannelDataSource = inCopyFrom.LocalChannelDataSource;
      this.OriginChannel = inCopyFrom.OriginChannel;
    }

    /// <summary>
    ///  index in parent's channel array of channels
    /// </summary>
    public int Number
    {
      get { return mNumber; }
      set
      {
        mNumber = value;
      }
    }

    public int UIDNum { get { return mUIDnum; } }

    public SignalCache.DataUser DataUser
    {
      get { return mDataUser; }
      set { mDataUser = value; }
    }

    public EChannelCreator Creator
    {
      get { return mCreator; }
      set { mCreator = value; }
    }

    public ChannelDataPathList OwnerCDPs
    {
      get { return mOwnerCDPs; }
      set { mOwnerCDPs = value; }
    }

    public DFChannelList SourceChanList
    {
      get { return mSourceChanList; }
      set { mSourceChanList = value; }
    }
    public EDFChannelDataType Type
    {
      get { return mType; }
      set { mType = value; }
    }
    public EChannelFlowType FlowType
    {
      get { return mFlowType; }
      set { mFlowType = value; }
    }

    public int HardwareChannel
    {
      get { return mHardwareChannel; }
      set { mHardwareChannel = value; }
    }
    public bool Enabled
    {
      get { return mEnabled; }
      set { mEnabled = value; }
    }
    public bool Configured
    {
      get { return mConfigured; }
      set { mConfigured = value; }
    }
    public string Name
    {
      get { return mName; }
      set
      {
        mName = value;
      }
    }

    public string DisplayName
    {
      get
      {
        // With no explicit display name, the text before the first dot of Name is used, so
        // "EMG.L.3" gives "EMG"; a name without a dot is returned whole.
        if (mDisplayName == "")    // only used when set to a real name
          //new display name, everything up until first '.'.
          return mName.Split(new[] { '.' }, 2)[0];
        else
          return mDisplayName;
      }
      set
      {
        mDisplayName = value;
      }
    }
    public string FullDisplayName
    {
      get { return mName; }
    }
    public bool OwnerBlockNeedsDriver
    {
      get { return mOwnerBlockNeedsDriver; }
      set { mOwnerBlockNeedsDriver = value; }
    }

    public string DataSourcePath
    {
      get
      {
        string retString = "";
        ChannelBase iter = this;
        // Walks back through source channels, prepending each name plus an underscore, until one
        // has a local data source. For a chain A→B→C where only C has a source, the result is
        // "C_B_A_". Every channel before the source holder needs both SourceChanList and
        // SourceChannel set.
        while (iter.LocalChannelDataSource == null)
        {
          retString = retString.Insert(0, iter.Name + "_");
          iter = iter.SourceChanList[iter.SourceChannel.Name];
        }
        retString = retString.Insert(0, iter.Name + "_");
        return retString;
      }
    }
    public string Description
    {
      get { return mDescription; }
      set { mDescription = value; }
    }
    public ChannelBase SourceChannel
    {
      get { return mSourceChannel; }
      set { mSourceChannel = value; }
    }
    public ChannelDataSource LocalChannelDataSource
    {
      get { return mLocalChannelDataSource; }
      set { mLocalChannelDataSource = value; }
    }

    // Traverse to Origin channel to find best available CDS
    public ChannelDataSource ChannelDataSource
    {
      get
      {
        // Recurses by looking up SourceChannel's name in SourceChanList, so the channel stored
        // under that name decides the result. Returns null once a channel has neither a local
        // source nor a source channel.
        if (LocalChannelDataSource != null)
          return LocalChannelDataSource;
        else if (SourceChannel != null)
          return SourceChanList[SourceChannel.Name].ChannelDataSource;
        return null;
      }
    }
    public ChannelBase OriginChannel
    {
      get { return mOriginChannel; }
      set { mOriginChannel = value; }
    }
    public double ExternalGain
    {
      get { return mExternalGain; }
      set
      {
        mExternalGain = value;
      }
    }
    public double ExternalOffset
    {
      get { return mExternalOffset; }
      set
      {
        mExternalOffset = value;
      }
    }
    public double InternalGain
    {
      get { return mInternalGain; }
      set
      {
        mInternalGain = value;
      }
    }
    public double InternalOffset
    {
      get { return mInternalOffset; }
      set
      {
        mInternalOffset = value;
      }
    }

    public override string ToString()
    {
      return Name;
    }

    internal void DumpChannelHeader(Logger inLogger)
    {
      // Reflects over the runtime type, so properties declared in subclasses are included as well.
      System.Reflection.PropertyInfo[] infoA = this.GetType().GetProperties();

      string sB = "";
      for (int i = 0; i < infoA.GetLength(0); i++)
        sB = sB + infoA[i].Name + ", ";
    }

    int mTemplateIndex = -1;
    public virtual int TemplateID
    {
      get { return mTemplateIndex; }
      set { mTemplateIndex = value; }
    }

    internal void DumpChannelValues(bool inBrief, Logger inLogger)
    {
      System.Reflection.PropertyInfo[] infoA = this.GetType().GetProperties();
      string sA = "";
      // Brief mode lists number, name, configured state, owning paths, whether a local source
      // exists, and the resolved source. Full mode reads every public property, which runs getters
      // such as DataSourcePath and ChannelDataSource that walk the source chain.
      if (inBrief)
      {
        sA = sA + "\t Number: " + this.Number;
        sA = sA + ",  Name: " + this.Name;
        sA = sA + ", Configured: " + this.Configured;
        sA = sA + ", CDP: {";
        foreach (ChannelDataPath cdp in this.OwnerCDPs)
          sA = sA + cdp.Name + ",";
        sA = sA + "}";

        sA = sA + ", LocalCDS != null: " + (this.LocalChannelDataSource
          != null);
        sA = sA + ", Configured: " + this.Configured;
        sA = sA + ", CDS: " + this.ChannelDataSource;

        return;
      }
      for (int i = 0; i < infoA.GetLength(0); i++)
      {
        if (infoA[i].GetValue(this, null) != null)
          sA = sA + infoA[i].GetValue(this, null) + ", ";
        else
          sA += "null, ";
      }
    }

    /// <summary>
    /// serialize self and then return byte[] stream that contains serialized parameters
    /// </summary>
    /// <returns></returns>
    public virtual byte[] SerializeParameters()
    {
      // Serializes whatever list the most-derived GetParameters returns, so subclass parameters
      // are included.
      object oF = this.GetParameters();

      return Utilities.Utilities.SerializeOneObject(oF);
    }

    object mDeserializedParameters;

    public virtual void DeserializeParameters(byte[] inFromThisStream)
    {
      // Keeps the deserialized object, then passes it to the virtual SetParameters, so the
      // most-derived override reads it.
      mDeserializedParameters = Utilities.Utilities.DeserializeStream(inFromThisStream);
      this.SetParameters(mDeserializedParameters);
    }

    /// <summary>
    /// MUST CALL BASE FIRST!
    /// MUST CALL BASE FIRST!
    /// MUST CALL BASE FIRST!
    /// </summary>
    /// <returns></returns>
    public virtual ObjectList GetParameters()
    {

      // Eleven entries, matching kNumParams, are stored in this order, and SetParameters reads
      // them back by the same positions, so any change here must be mirrored there. DisplayName is
      // read through its getter, so a derived name is saved and later restored as an explicit one.
      // Internal gain and offset are not stored.
      ObjectList oList = new ObjectList();
      oList.Add(this.Number);
      oList.Add(this.Creator);
      oList.Add(this.Type);
      oList.Add(this.FlowType);
      oList.Add(this.HardwareChannel);
      oList.Add(this.Configured);
      oList.Add(this.Name);
      oList.Add(this.Description);
      oList.Add(this.DisplayName);
      oList.Add(this.ExternalGain);
      oList.Add(this.ExternalOffset);
      return oList;
    }

    public virtual void SetParameters(object inTopObj)
    {
      int i = 0;
      // Each slot is cast by position, so a shorter list or a different type in any slot throws.
      // Internal gain and offset keep their current values.
      ObjectList oList = inTopObj as ObjectList;
      this.Number = (int)oList[i++];
      this.Creator = (EChannelCreator)oList[i++];
      this.Type = (EDFChannelDataType)oList[i++];
      this.FlowType = (EChannelFlowType)oList[i++];
      this.HardwareChannel = (int)oList[i++];
      this.Configured = (bool)oList[i++];
      this.Name = (string)oList[i++];
      // Any "IMU" in a restored name is replaced with "IM", so "IMU1.x" becomes "IM1.x";
      // DisplayName is restored separately from its own slot.
      if (this.Name.Contains("IMU"))
        this.Name = this.Name.Replace("IMU", "IM");
      this.Description = (string)oList[i++];
      this.DisplayName = (string)oList[i++];
      this.ExternalGain = (double)oList[i++];
      this.ExternalOffset = (double)oList[i++];
    }

    public virtual bool ParameterStreamsEqual(byte[] inA, byte[] inB)
    {
      return Utilities.Utilities.CompareStreamsAsObjects(inA, inB);
    }

    /// <summary>
    /// Always throws, so callers must not reach this on a plain channel.
    /// </summary>
    public virtual void UpdateUIFromParameters()
    {
      throw new Exception("Never call this code");
    }

    /// <summary>
    /// Returns false, so a plain channel offers no parameter UI, and the two display methods below
    /// do nothing.
    /// </summary>
    public virtual bool CanDisplayParameters()
    {
      return false;
    }
    public virtual void DisplayParametersUI(Base.IParameterizedBlockUIHost inHost) { }
    public virtual void DoneDisplayParameters() { }

  }
}
