using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Base;
using Utilities;

namespace DF
{
    /// <summary>
    // Summary description for PlugInManager
  /// A true singleton because it must have only one instance for a given plugin group
  /// </summary>
    public class PlugInManager : IOwnedBySequencer
    {


        SnapInInfoList mSnapInTestList;
        SnapInInfoList mSnapInFilterList;
        DFFilterBaseList[] mSnapInFilterListByType;
        SnapInInfoList mSnapInPipelineOutputList;
        SnapInInfoList mSnapInSensorList;

        /// <summary>
        /// Returns an instance of the singleton PlugInManager
        /// </summary>
        public static PlugInManager Get()
        {
            // The nested class's static initializer runs on first access, so the single instance
            // is created lazily and the CLR makes that creation thread-safe without a lock.
            return Nested.instance;

      }

        /// <summary>
        /// The empty static constructor keeps the type from being marked beforefieldinit, so the
        /// instance is built no earlier than the first call to Get.
        /// </summary>
        class Nested
        {
            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            static Nested()
            {
            }

            internal static readonly PlugInManager instance
                 = new PlugInManager();
        }//Nested
    
        // - - Properties - - -
        public SnapInInfoList SnapInTestList { get { return mSnapInTestList; } }
        public SnapInInfoList SnapInFilterList { get { return mSnapInFilterList; } }
        public DFFilterBaseList[] SnapInFilterListByType { get { return mSnapInFilterListByType; } }
        public SnapInInfoList SnapInPipelineOutputList { get { return mSnapInPipelineOutputList; } }
        public SnapInInfoList SnapInSensorList { get { return mSnapInSensorList; } }


        #region IOwnedBySequencer
       
        // - - interface IOwnedBySequencer - - - -
        void IOwnedBySequencer.InitPhase1(SequencerBase inSeq)
        {
            // Init our data structures first
            mSnapInFilterList = new SnapInInfoList();
            // One list per channel data type, indexed by the enum's integer value; an
            // EDFChannelDataType value of 9 or more would throw in ProcessNewFilter and
            // GetFilterListByChanType.
            mSnapInFilterListByType = new DFFilterBaseList[9];
            for (int i = 0; i < 9; i++)
            {
                mSnapInFilterListByType[i] = new DFFilterBaseList();
            }

            mSnapInTestList = new SnapInInfoList();
            mSnapInPipelineOutputList = new SnapInInfoList();
            mSnapInSensorList = new SnapInInfoList();
            // Remember, others will come to us for these lists in IOB2 and IOB3
        }

        // - - -
        void IOwnedBySequencer.InitPhase2()
        {
            // But before anything else we must scan all the directories for all the 
            // plugin dll's and add them. Note that in NOT true "Nirvana" modeu, we will
            // treat the executable directory as a directory to search for plug ins!
            int aLoadedPlugInCount = LoadAllExternalPlugins();
            // Every list must exist before plugins load, because AddSnapin writes into them; that
            // is why loading waits until phase 2.
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eDebug, "Loaded " + aLoadedPlugInCount.ToString() + " external plugins total");
        }

        // - - -
        void IOwnedBySequencer.InitPhase3()
        {
        }

        #endregion

        private void AddSnapin(Type inNewSnapper)
        {
            // First, see if its a valid snapin.
            String sKind = "";
            // The branches are tested in order, so a type deriving from more than one base lands
            // only in the first matching list. Types matching none are ignored without a log line.
            if (inNewSnapper.IsSubclassOf(typeof(DFFilterBase)))
            {
                sKind = "Filter";
                SnapInInfo aSII = new SnapInInfo(inNewSnapper);
                SnapInFilterList.Add(aSII);
                // The SnapInInfo constructor has already created an instance; Instance hands it
                // back only while the weak reference still holds it, otherwise a new one is made.
                ProcessNewFilter((DFFilterBase)aSII.Instance);
            }
            else if (inNewSnapper.IsSubclassOf(typeof(TestDefinitionBase)))
            {
                sKind = "Test";


                 mSnapInTestList.Add(new SnapInInfo(inNewSnapper));
            }
            else if (inNewSnapper.IsSubclassOf(typeof(PipelineOutputBase)))
            {
                sKind = "Plotter";
                 mSnapInPipelineOutputList.Add(new SnapInInfo(inNewSnapper));
            }
            else if (inNewSnapper.IsSubclassOf(typeof(SensorBase)))
            {
                sKind = "Sensor";
                 mSnapInSensorList.Add(new SnapInInfo(inNewSnapper));
            }
            else
                return;		// not our dll.
            // The type name goes to the log as Base64 of its ASCII bytes, not as plain text.
            Base.Sysout.Get().DisplayUserMessage(EMessageSeverity.eDebug, "Loading " + sKind + " Plug In, signature: " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(inNewSnapper.Name)));
        }

        public SensorBase FindSensor(string inWho)
        {
            // Every Instance read may construct a new sensor object if the earlier one was
            // collected.
            foreach (SnapInInfo aSII in SnapInSensorList)
            {
                SensorBase aPO = (SensorBase)aSII.Instance;
                if (aPO.Name == inWho)
                {
                    return aPO;
                }
            }
            return null;

        }


        // - - - - - - 
        private void ProcessNewFilter(DFFilterBase inNewFilter)
        {

            // Just add to the list according to it's channel type.
            SnapInFilterListByType[(int)inNewFilter.ReqChannelType].Add(inNewFilter);
        }

        // - - - - - - - - - -

        /// <summary>
        /// Returns a filter based on filter name and version
        /// </summary>
        /// <param name="inWho"></param>
        /// <param name="inVersion"></param>
        /// <returns></returns>
        public DFFilterBase FindFilter(String inWho, int inVersion)
        {
            foreach (SnapInInfo aSII in SnapInFilterList)
            {
                SnapInDescription aDesc = aSII.Description;
                if (aDesc.SnapinName == inWho)
                {
                    // A version of -1 matches any version, and the first name match in load order
                    // wins.
                    if ((inVersion == -1) || (aDesc.Version == inVersion))
                    {
                        // found.
                        return aSII.Instance as DFFilterBase;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns just the SnapIn names, in string list to accommodate Winforms controls
        /// </summary>
        public StringList GetPOsAsStrings()
        {
            StringList aRetSL = new StringList(SnapInPipelineOutputList.Count);
            foreach (SnapInInfo aSII in SnapInPipelineOutputList)
            {
                PipelineOutputBase aPO = (PipelineOutputBase)aSII.Instance;
                aRetSL.Add(aPO.Name);
            }
            return aRetSL;
        }

        // - - - - - - - -

        /// <summary>
        /// Returns just the Filter SnapIn names, in string list to accommodate Winforms controls
        /// </summary>
        public StringList GetFilterListAsStrings()
        {
            StringList aRetSL = new StringList(SnapInFilterList.Count);
            // "None" is always first, so a drop-down index is one higher than the list index.
            aRetSL.Add("None");		// make the edit box drop down behave
            foreach (SnapInInfo aSII in SnapInFilterList)
            {
                DFFilterBase aPO = (DFFilterBase)aSII.Instance;
                aRetSL.Add(aPO.Name);
            }
            return aRetSL;
        }
        public StringList GetFilterListByChanType(EDFChannelDataType inType)
        {
            DFFilterBaseList aPL = SnapInFilterListByType[(int)inType];

            StringList aRetSL = new StringList(aPL.Count + 1);
            aRetSL.Add("None");		// make the edit box drop down behave
            foreach (DFFilterBase aDFO in aPL)
            {
                aRetSL.Add(aDFO.Name);
            }
            return aRetSL;
        }

        // - - - - - - - -

        /// <summary>
        /// Returns just the Sensor SnapIn names, in string list to accommodate Winforms controls
        /// </summary>
        public StringList GetSensorListAsStrings()
        {
            // The capacity comes from the filter count; it is only a starting size, and the list
            // still grows past it.
            StringList aRetSL = new StringList(SnapInFilterList.Count);

            foreach (SnapInInfo aSII in SnapInSensorList)
            {
                SensorBase aPO = (SensorBase)aSII.Instance;
                // Sensors the user cannot create are left out, so this list may be shorter than
                // SnapInSensorList.
                if (aPO.CanUserCreate)
                {
                    aRetSL.Add(aPO.Name);
                }
            }
            return aRetSL;
        }

        /// <summary>
        /// Returns a Test Def based on test name and version - for converting saved Layouts
        /// </summary>
        /// <param name="inWho"></param>
        /// <param name="inVersion"></param>
        /// <returns></returns>
        public TestDefinitionBase FindTest(String inWho, int inVersion)
        {
            foreach (SnapInInfo aSII in SnapInTestList)
            {
                SnapInDescription aDesc = aSII.Description;
                if (aDesc.SnapinName == inWho)
                {
                    // Here 0, not -1, is the wildcard version, unlike FindFilter.
                    if ((aDesc.Version == inVersion) || (inVersion == 0))
                    {

                        return (TestDefinitionBase)aSII.Instance;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns a PipelineOutput based on name - for converting saved Layouts
        /// </summary>
        /// <param name="inWho"></param>
        /// <returns></returns>
        public PipelineOutputBase FindPipelineOutput(String inWho)
        {
            foreach (SnapInInfo aSII in SnapInPipelineOutputList)
            {
                PipelineOutputBase aPO = (PipelineOutputBase)aSII.Instance;
                // Substring match: the first output whose POName contains inWho is returned, so a
                // short name can match a longer one. An empty inWho matches the first entry.
                if (aPO.POName.Contains(inWho))
                {
                        return aPO;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks all subdirectories looking for plugins - Dll's that quack the right way. And loads'em in.
        /// </summary>
        /// <returns>The count of newly loaded plugins</returns>
        public int LoadAllExternalPlugins()
        {
            // Next, search for plug ins - always look in the current (in this case, exec'ing) dir.
            int aLoadedPlugInCount = 0;
            List<String> alDirList = new List<String>(10);

            Assembly eeAssembly = Assembly.GetExecutingAssembly();
            Assembly caAssembly = Assembly.GetCallingAssembly();
            // GetEntryAssembly returns null when managed entry code is not present, and reading
            // Location would then throw.
            string strEntryAssemblyFullName = Assembly.GetEntryAssembly().Location;

            // Go to our release Bin directory hack - the main executable is usually not in Bin
            string strexePath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(strEntryAssemblyFullName), @"..\..\..\Bin"));

            // The two directories may be the same, and then each DLL is loaded twice and counted
            // twice.
            alDirList.Add(strexePath);

            // The next one is mostly for debugging only, so we can find bin dirs even when running from Debug
            // If the local scope directory is not this, the "first" directory colleciton has  no self reference
            // or if the colleciton is empty, this will just return 0 - always look in the current dir.
            alDirList.Add(Path.GetDirectoryName(strEntryAssemblyFullName));

            foreach (string strpath in alDirList)
            {
                // A missing directory only logs a warning, so startup still goes on.
                if (!Directory.Exists(strpath))//to allow non-admin users to start the application
                {
                    Sysout.Get().DisplayUserMessage(EMessageSeverity.eWarning, "Cannot locate DLL directory " + strpath.ToString());
                }
                else
                    foreach (string s in Directory.GetFiles(strpath, "*.dll"))
                    {
                        bool bLoaded = false;
                        try
                        {
                            // One bad DLL must not stop the scan, so each load gets its own try
                            // block.
                            bLoaded = LoadExternalModule(s);
                        }
                        catch (Exception e)
                        {
                            bLoaded = false;
                            // Don't log where its expected
                            if (e.GetBaseException().GetType() != typeof(System.BadImageFormatException))
                            {
                                Sysout.Get().DisplayUserMessage(EMessageSeverity.eDebug, "Error " + e.Message + " Loading " + s.ToString());

                                if (e.InnerException != null)
                                {
                                    Sysout.Get().DisplayUserMessage(EMessageSeverity.eDebug, "Inner Error " + e.InnerException.Message + " Loading " + s.ToString());

                                }
                            }
                            ReflectionTypeLoadException re = e as ReflectionTypeLoadException;
                            if (re != null)
                            {
                                // Only the first loader exception is shown; the array may hold
                                // more.
                                Sysout.Get().DisplayUserMessage(EMessageSeverity.eDebug, "LoaderException: " + re.LoaderExceptions[0].Message);
                            }
                        }
                        // The count is per DLL that held at least one snap-in, not per snap-in
                        // type.
                        if (bLoaded)
                            aLoadedPlugInCount++;
                    }
            }
            return aLoadedPlugInCount;
        }

        /// <summary>
        /// Given a dll path, loads it and searches for snap ins.
        /// </summary>
        public bool LoadExternalModule(string path)
        {
            bool aRet = false;
            // LoadFrom puts the assembly in the load-from context; it stays loaded for the life of
            // the AppDomain.
            Assembly ass = Assembly.LoadFrom(path);

            // Types that fail to load (those built on WPF, under Mono) are left out, and the rest
            // of the DLL is still searched.
            Type[] allTypes;
            try { allTypes = ass.GetTypes(); }
            catch (ReflectionTypeLoadException e) { allTypes = Array.FindAll(e.Types, t => t != null); }
            for (int i = 0; i < allTypes.Length; i++)
            {
                // The interface is matched by name only, so any interface named IEMGSnapIn
                // qualifies, whatever its namespace.
                if (allTypes[i].GetInterface("IEMGSnapIn") != null)
                {
                    // The first matching type sets the result to true even when AddSnapin then
                    // skips it for having no known base class.
                    AddSnapin(allTypes[i]);
                    aRet = true;
                }
            }
            return aRet;
        }
        // - - - - - - -
        private void JITRightNow(Assembly a)
        {
            // if its GAC'ed, forget it!
            if (a.GlobalAssemblyCache)
                return;

            foreach (Type t in a.GetTypes())
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                {
                    try
                    {
                        // Generic or abstract methods can throw here, so each failure is swallowed
                        // and the loop goes on.
                        RuntimeHelpers.PrepareMethod(mi.MethodHandle);
                    }
                    catch
                    {
                    }
                }

            }
        }
        
        // - - - - - - - - - 
        private void DisplayCompanyData(Type t)
        {
            foreach (CompanyInfoAttribute cia in t.GetCustomAttributes(typeof(CompanyInfoAttribute), false))
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eDebug, String.Format("More info about {0} can be found at {1}", cia.Name, cia.Url.ToString()));
            }
        }
    }
}
