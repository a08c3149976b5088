/*
 * Defines undoable commands and one shared stack of the commands that have run. A command runs
 * either on the calling thread or on a worker thread while a modal busy dialog blocks the caller.
 * The worker runs Do and pushes the command only if Do succeeds. It records any exception and then
 * closes the dialog, and the caller rethrows that exception once ShowDialog returns.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

namespace Base
{
    /// <summary>
    /// Do, Undo and Redo do nothing by default, so subclasses override only the operations they
    /// support.
    /// </summary>
    public abstract class CmdBase
    {
        private string mName;
        public CmdBase()
        {
            Name = "Unknown";
        }
        public CmdBase(string inName)
        {
            Name = inName;
        }
        public string Name { get { return mName; } set { mName = value; } }
        public virtual void Do()
        {
            return;
        }
        public virtual void Undo()
        {
            return;
        }
        public virtual void Redo()
        {
            return;
        }
    }

    public class CommandStack : Stack<CmdBase>
    {
        /// <summary>
        /// Passes the command and dialog to the worker; the worker sets Error, and the caller reads
        /// it only after the dialog has closed.
        /// </summary>
        private class ThreadStartData
        {
            public CmdBase Cmd;
            public Form Dialog;
            public System.Exception Error;
            public ThreadStartData(CmdBase inCmd, Form inDialog)
            {
                Cmd = inCmd;
                Dialog = inDialog;
            }
        }
        public static CommandStack Get()
        {
            return Nested.instance;
        }
        public void PushAndDo(CmdBase inCmd)
        {
            // Do runs before Push, so a command whose Do throws never reaches the stack.
            inCmd.Do();
            Push(inCmd);
        }
        public void BackgroundPushAndDo(CmdBase inCmd)
        {
            BusyDialog form = new BusyDialog();
            Thread thread = new Thread(new ParameterizedThreadStart(BackgroundPushAndDoWorker));
            ThreadStartData startData = new ThreadStartData(inCmd, form);
            thread.Start(startData);
            // ShowDialog blocks this thread until the worker closes the dialog, so the command is
            // on the stack when this returns, unless Do threw, in which case that exception is thrown here.
            form.ShowDialog();
            if (startData.Error != null)
                throw startData.Error;
        }
        private void BackgroundPushAndDoWorker(object data)
        {
            ThreadStartData startData = (ThreadStartData)data;
            // The finally block closes the dialog even when Do fails; without it ShowDialog would
            // never return.
            try
            {
                startData.Cmd.Do();
                Push(startData.Cmd);
            }
            catch (System.Exception e)
            {
                // The exception is kept rather than rethrown, because an exception thrown on the
                // worker thread would not reach the caller.
                startData.Error = e;
            }
            finally
            {
                ((BusyDialog)startData.Dialog).ThreadSafeClose();
            }
        }
        class Nested // singleton holder
        {
            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            static Nested()
            {
            }

            internal static readonly CommandStack instance = new CommandStack();
        }
    }
}
