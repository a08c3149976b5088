/*
 * Builds a dialog with one multiline, read-only text box filling the window above a Close button
 * docked along the bottom. The caller fills the text through DisplayTextBox before showing the
 * dialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Base
{
    /// <summary>
    /// Shows a long text (such as the message log) in a read-only, scrollable box.
    /// </summary>
    public class DialogTextBox : Form
    {
        private TextBox mTextBox = new TextBox();

        public DialogTextBox(string inTitle)
        {
            Text = inTitle;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(600, 400);
            mTextBox.Multiline = true;
            mTextBox.ReadOnly = true;
            mTextBox.ScrollBars = ScrollBars.Both;
            // With word wrap off, long lines run past the edge and are reached with the horizontal
            // scroll bar instead of wrapping.
            mTextBox.WordWrap = false;
            mTextBox.Dock = DockStyle.Fill;
            Button close = new Button();
            close.Text = "Close";
            close.DialogResult = DialogResult.OK;
            close.Dock = DockStyle.Bottom;
            Controls.Add(mTextBox);
            Controls.Add(close);
            // Enter and Escape both press Close, whose OK result ends a modal ShowDialog.
            AcceptButton = close;
            CancelButton = close;
        }

        public TextBox DisplayTextBox
        {
            get { return mTextBox; }
        }
    }
}
