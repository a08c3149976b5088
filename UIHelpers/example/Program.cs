using System;
using System.Windows.Forms;

using Base;
using DF;

namespace UIHelpersExample
{
    /// <summary>
    /// Shows the UIHelpers controls the way the acquisition application uses them: the data-flow
    /// engine is started through the sequencer phases, then one form hosts a pipeline
    /// configuration grid, the expandable sensor list, the countdown label and the start-wait
    /// dialog.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // An error in a window's message handling is reported and the program goes on, as on
            // Windows (Mono would otherwise end the message loop).
            Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eError, e.Exception.Message);
            };

            ExampleForm form = new ExampleForm();
            Sysout.MF = form;

            // The phases run in step on every owner, as the acquisition application's sequencer does.
            SequencerBase seq = new SequencerBase();
            IOwnedBySequencer[] owners = { PlugInManager.Get(), DFController.Get() };
            foreach (IOwnedBySequencer owner in owners)
                owner.InitPhase1(seq);
            foreach (IOwnedBySequencer owner in owners)
                owner.InitPhase2();
            foreach (IOwnedBySequencer owner in owners)
                owner.InitPhase3();

            form.LoadPipeline();
            Application.Run(form);
        }
    }
}
