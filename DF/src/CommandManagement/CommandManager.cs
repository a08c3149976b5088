using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace CommandManagement
{
    /// <summary>
    /// Something that owns local commands, e.g. a test or a POC. The global command of the same
    /// name is dispatched to the first active handler whose local list has it.
    /// </summary>
    public interface IUICommandHandler
    {
        bool UIHandlerActive { get; }

        CommandManager.CommandsList LocalCommands { get; }
    }

    /// <summary>
    /// Holds the global commands and the command handlers. While the application is idle the
    /// update handlers of every command that has UI controls are run.
    /// </summary>
    public class CommandManager
    {
        private CommandsList mCommands;
        private List<IUICommandHandler> mHandlers = new List<IUICommandHandler>();
        // The thread whose message loop runs the updates, the one that made the commands.
        private System.Threading.Thread mThread = System.Threading.Thread.CurrentThread;

        CommandManager()
        {
            mCommands = new CommandsList(this);
            Application.Idle += Application_Idle;
        }

        public static CommandManager Get()
        {
            return Nested.instance;
        }

        class Nested
        {
            static Nested() { }
            internal static readonly CommandManager instance = new CommandManager();
        }

        public CommandsList Commands
        {
            get { return mCommands; }
        }

        public void AddCommandHandler(IUICommandHandler inHandler)
        {
            if (!mHandlers.Contains(inHandler))
                mHandlers.Add(inHandler);
        }

        Command FindActiveLocalCommand(Command inMain)
        {
            string tag = inMain.Tag as string;
            foreach (IUICommandHandler h in mHandlers.ToArray())
            {
                if (h.LocalCommands == null || !h.UIHandlerActive)
                    continue;
                Command local = h.LocalCommands[tag];
                if (local != null && local != inMain)
                    return local;
            }
            return null;
        }

        /// <summary>
        /// Execute handler of a global command: runs the local command of the active handler.
        /// </summary>
        public void DispatchCommandExecute(object sender, Command cmd)
        {
            Command local = FindActiveLocalCommand(cmd);
            if (local != null)
                local.Execute(sender);
        }

        /// <summary>
        /// Update handler of a global command: takes the state of the active handler's local
        /// command, and is disabled when no handler has one.
        /// </summary>
        public void DispatchCommandUpdate(object sender, Command cmd)
        {
            Command local = FindActiveLocalCommand(cmd);
            if (local == null)
            {
                cmd.Enabled = false;
                return;
            }
            local.Update(sender);
            cmd.Enabled = local.Enabled;
            cmd.Checked = local.Checked;
        }

        void Application_Idle(object sender, EventArgs e)
        {
            // Mono raises Idle in every thread's message loop (the PM base's TPM runs forms on
            // threads of its own), where .NET raises it in the adding thread's only.
            if (System.Threading.Thread.CurrentThread != mThread)
                return;
            foreach (Command c in mCommands.ToArray())
                c.UpdateUIControls();
            foreach (IUICommandHandler h in mHandlers.ToArray())
            {
                Control hc = h as Control;
                if (h.LocalCommands == null || (hc != null && hc.IsDisposed))
                    continue;
                foreach (Command c in h.LocalCommands.ToArray())
                    c.UpdateUIControls();
            }
        }

        /// <summary>
        /// Builds a context menu from command names (looked up in inCommands, then in the global
        /// list), "-" for a separator, and ready-made ToolStripItems. The items' states are
        /// updated when the menu opens.
        /// </summary>
        public static ContextMenuStrip MakeContextMenu(CommandsList inCommands, params object[] inItems)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (object o in inItems)
            {
                string name = o as string;
                if (name == "-")
                    menu.Items.Add(new ToolStripSeparator());
                else if (name != null)
                {
                    Command cmd = (inCommands != null ? inCommands[name] : null) ?? Get().Commands[name];
                    if (cmd == null)
                        continue;
                    ToolStripMenuItem item = new ToolStripMenuItem(MakeMenuText(name));
                    item.Tag = cmd;
                    item.Click += ContextMenuItem_Click;
                    menu.Items.Add(item);
                }
                else if (o is ToolStripItem)
                    menu.Items.Add((ToolStripItem)o);
            }
            menu.Opening += ContextMenu_Opening;
            return menu;
        }

        /// <summary>
        /// Unbinds the command items of a menu made by MakeContextMenu.
        /// </summary>
        public static void DisconnectContextMenu(ContextMenu inMenu, CommandsList inCommands)
        {
            if (inMenu == null)
                return;
            foreach (MenuItem mi in inMenu.MenuItems)
            {
                if (mi.Tag is Command)
                    mi.Tag = null;
            }
        }

        static void ContextMenuItem_Click(object sender, EventArgs e)
        {
            Command cmd = ((ToolStripItem)sender).Tag as Command;
            if (cmd != null)
                cmd.Execute(sender);
        }

        static void ContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            foreach (ToolStripItem item in ((ContextMenuStrip)sender).Items)
            {
                Command cmd = item.Tag as Command;
                if (cmd != null)
                    cmd.Update(item);
            }
        }

        /// <summary>
        /// "ZoomFullInTime" gives "Zoom Full In Time", "ZoomToLRTime" "Zoom To LR Time".
        /// </summary>
        static string MakeMenuText(string inName)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < inName.Length; i++)
            {
                if (i > 0 && char.IsUpper(inName[i]) && (!char.IsUpper(inName[i - 1]) ||
                    (i + 1 < inName.Length && char.IsLower(inName[i + 1]))))
                    sb.Append(' ');
                sb.Append(inName[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A list of commands looked up by name.
        /// </summary>
        public class CommandsList : List<Command>
        {
            public CommandsList(CommandManager inManager)
            {
                Manager = inManager;
            }

            public CommandManager Manager { get; private set; }

            /// <summary>
            /// A second command of a name already in the list is not added.
            /// </summary>
            public new void Add(Command inCommand)
            {
                if (this[inCommand.Tag as string] != null)
                    return;
                inCommand.Owner = this;
                base.Add(inCommand);
            }

            public void Remove(string inName)
            {
                Command c = this[inName];
                if (c != null)
                    base.Remove(c);
            }

            public Command this[string inName]
            {
                get
                {
                    if (inName == null)
                        return null;
                    foreach (Command c in this)
                    {
                        if (inName.Equals(c.Tag as string))
                            return c;
                    }
                    return null;
                }
            }
        }
    }
}
