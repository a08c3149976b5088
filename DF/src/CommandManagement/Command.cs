using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace CommandManagement
{
    /// <summary>
    /// A named UI command. Menu items and buttons registered in CommandUIControls run the
    /// execute handler when clicked; the update handler sets Enabled and Checked, which are
    /// carried to those controls.
    /// </summary>
    public class Command
    {
        public delegate void ExecuteHandler(object sender, Command cmd);
        public delegate void UpdateHandler(object sender, Command cmd);

        /// <summary>
        /// Tags of commands that are identified by number rather than by name.
        /// </summary>
        public enum TagID
        {
        }

        private ExecuteHandler mExecute;
        private UpdateHandler mUpdate;
        private bool mLocal;
        private bool mEnabled = true;
        private bool mChecked;
        private object mUpdatingSender;
        private CommandUIControlList mCommandUIControls;

        public Command(string inTag, ExecuteHandler inExecute, UpdateHandler inUpdate)
            : this(inTag, inExecute, inUpdate, false)
        {
        }

        /// <summary>
        /// inLocal is true for a command of a handler's own list that stands behind the global
        /// command of the same name (see MainCommand).
        /// </summary>
        public Command(string inTag, ExecuteHandler inExecute, UpdateHandler inUpdate, bool inLocal)
        {
            Tag = inTag;
            mExecute = inExecute;
            mUpdate = inUpdate;
            mLocal = inLocal;
            mCommandUIControls = new CommandUIControlList(this);
        }

        public object Tag { get; set; }

        public bool ContextSpecific { get; set; }

        internal CommandManager.CommandsList Owner { get; set; }

        /// <summary>
        /// The global command of the same name that a local command stands behind, or null.
        /// </summary>
        public Command MainCommand
        {
            get
            {
                if (!mLocal || Owner == null || Owner.Manager == null)
                    return null;
                Command main = Owner.Manager.Commands[Tag as string];
                return main == this ? null : main;
            }
        }

        /// <summary>
        /// True when this local command is reached through a global command.
        /// </summary>
        public bool Indirect
        {
            get { return MainCommand != null; }
        }

        public Collection<object> CommandUIControls
        {
            get { return mCommandUIControls; }
        }

        public bool Enabled
        {
            get { return mEnabled; }
            set
            {
                mEnabled = value;
                foreach (object o in mCommandUIControls)
                    ApplyEnabled(o, value);
                ApplyEnabled(mUpdatingSender, value);
            }
        }

        public bool Checked
        {
            get { return mChecked; }
            set
            {
                mChecked = value;
                foreach (object o in mCommandUIControls)
                    ApplyChecked(o, value);
                ApplyChecked(mUpdatingSender, value);
            }
        }

        /// <summary>
        /// A context-specific command acts on the focused part, so a menu item first gives the
        /// focus to the control its menu belongs to.
        /// </summary>
        public void Execute(object sender)
        {
            if (ContextSpecific && sender is ToolStripItem)
            {
                Control source = SourceControl((ToolStripItem)sender);
                if (source != null)
                    source.Focus();
            }
            if (mExecute != null)
                mExecute(sender, this);
        }

        static Control SourceControl(ToolStripItem inItem)
        {
            ToolStrip strip = inItem.Owner;
            while (strip is ToolStripDropDown && ((ToolStripDropDown)strip).OwnerItem != null)
                strip = ((ToolStripDropDown)strip).OwnerItem.Owner;
            if (strip is ContextMenuStrip)
                return ((ContextMenuStrip)strip).SourceControl;
            return strip != null ? strip.Parent : null;
        }

        /// <summary>
        /// Runs the update handler; Enabled and Checked set by it also go to the sender.
        /// </summary>
        public void Update(object sender)
        {
            if (mUpdate == null)
                return;
            mUpdatingSender = sender;
            try
            {
                mUpdate(sender, this);
            }
            finally
            {
                mUpdatingSender = null;
            }
        }

        internal void UpdateUIControls()
        {
            foreach (object o in mCommandUIControls)
            {
                if (o != null)
                {
                    Update(o);
                    return;
                }
            }
        }

        static void ApplyEnabled(object inControl, bool inValue)
        {
            if (inControl is ToolStripItem)
                ((ToolStripItem)inControl).Enabled = inValue;
            else if (inControl is Control)
                ((Control)inControl).Enabled = inValue;
        }

        static void ApplyChecked(object inControl, bool inValue)
        {
            if (inControl is ToolStripMenuItem)
                ((ToolStripMenuItem)inControl).Checked = inValue;
            else if (inControl is ToolStripButton)
                ((ToolStripButton)inControl).Checked = inValue;
            else if (inControl is CheckBox)
                ((CheckBox)inControl).Checked = inValue;
        }

        void UIControl_Click(object sender, EventArgs e)
        {
            Execute(sender);
        }

        /// <summary>
        /// The UI controls of a command: a click on one of them executes the command. A control
        /// is held once, however often it is added.
        /// </summary>
        class CommandUIControlList : Collection<object>
        {
            Command mCommand;

            public CommandUIControlList(Command inCommand)
            {
                mCommand = inCommand;
            }

            protected override void InsertItem(int index, object item)
            {
                if (item != null && Contains(item))
                    return;
                base.InsertItem(index, item);
                if (item is ToolStripItem)
                    ((ToolStripItem)item).Click += mCommand.UIControl_Click;
                else if (item is Control)
                    ((Control)item).Click += mCommand.UIControl_Click;
            }

            protected override void RemoveItem(int index)
            {
                object item = this[index];
                base.RemoveItem(index);
                if (item is ToolStripItem)
                    ((ToolStripItem)item).Click -= mCommand.UIControl_Click;
                else if (item is Control)
                    ((Control)item).Click -= mCommand.UIControl_Click;
            }

            protected override void ClearItems()
            {
                while (Count > 0)
                    RemoveItem(Count - 1);
            }
        }
    }
}
