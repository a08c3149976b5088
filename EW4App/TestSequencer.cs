using System.Collections.Generic;
using System.Windows.Forms;
using Base;
using DF;

namespace EW4App
{
    /// <summary>
    /// The start-up sequencer. It owns the database, the data-flow controller and the plug-in
    /// manager, and runs each init phase on all of them before the next phase.
    /// </summary>
    public class TestSequencer : SequencerBase
    {
        private List<IOwnedBySequencer> mOwned = new List<IOwnedBySequencer>();

        public TestSequencer(Form inMainForm)
        {
            // Every dialog of the parts is owned by the main window.
            Sysout.MF = inMainForm;

            // Phase 1 opens (or creates) the database before the pipeline is built; phase 2 loads
            // the snap-ins once the plug-in manager's lists exist.
            mOwned.Add(DB.Get());
            mOwned.Add(DFController.Get());
            mOwned.Add(PlugInManager.Get());
        }

        public void Run()
        {
            InitPhase1();
            InitPhase2();
            InitPhase3();
        }

        public override void InitPhase1()
        {
            foreach (IOwnedBySequencer owned in mOwned)
                owned.InitPhase1(this);
        }

        public override void InitPhase2()
        {
            foreach (IOwnedBySequencer owned in mOwned)
                owned.InitPhase2();
        }

        public override void InitPhase3()
        {
            foreach (IOwnedBySequencer owned in mOwned)
                owned.InitPhase3();
            RegisterTests();
        }

        /// <summary>
        /// A test finds its database description by its qualified name when it is called
        /// (TestDefinitionBase.InitTestOnCall), so every Test snap-in gets one.
        /// </summary>
        private void RegisterTests()
        {
            foreach (SnapInInfo test in PlugInManager.Get().SnapInTestList)
            {
                string name = DBTestDescription.MakeTestQualifiedName(test.Description);
                if (DB.Get().TestDescriptionCollection.FindItemByName(name) == null)
                    DB.Get().TestDescriptionCollection.Add(new DBTestDescription(name, test.Description.LongName));
            }
        }
    }
}
