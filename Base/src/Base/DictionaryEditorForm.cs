/*
 * The constructor loads each pair of the given dictionary as a grid row and never changes that
 * dictionary itself. Pressing OK snapshots the grid into mDictionary through ReadGrid before the
 * dialog closes. The Dictionary property returns that snapshot; if OK was never pressed, it reads
 * the grid as it stands, so after Cancel it still returns the edited rows.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Base
{
    /// <summary>
    /// Edits a copy of a string dictionary as a two-column grid of names and values. After OK,
    /// Dictionary holds the edited rows; rows without a name are dropped, and a repeated name keeps
    /// its last value.
    /// </summary>
    public class DictionaryEditorForm : Form
    {
        private DataGridView mGrid = new DataGridView();
        private Dictionary<string, string> mDictionary;

        public DictionaryEditorForm(Dictionary<string, string> inDictionary)
        {
            Text = "Edit values";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 300);
            mGrid.Dock = DockStyle.Fill;
            mGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            mGrid.Columns.Add("Name", "Name");
            mGrid.Columns.Add("Value", "Value");
            // A null dictionary leaves the grid empty.
            if (inDictionary != null)
                foreach (KeyValuePair<string, string> pair in inDictionary)
                    mGrid.Rows.Add(pair.Key, pair.Value);

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 32;
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            // This handler runs on the click, before the DialogResult closes the form, so the grid
            // is still there to read.
            ok.Click += delegate { mDictionary = ReadGrid(); };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(mGrid);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public Dictionary<string, string> Dictionary
        {
            get { return mDictionary ?? ReadGrid(); }
        }

        private Dictionary<string, string> ReadGrid()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (DataGridViewRow row in mGrid.Rows)
            {
                // Skips the empty new-row placeholder at the bottom and any row whose name cell
                // was never set.
                if (row.IsNewRow || row.Cells[0].Value == null)
                    continue;
                string name = row.Cells[0].Value.ToString();
                if (name.Length > 0)
                    result[name] = row.Cells[1].Value == null ? "" : row.Cells[1].Value.ToString();
            }
            return result;
        }
    }
}
