/*
 * Turns a tool strip text box into an enter-to-commit zoom entry field, with an italic "Enter Zoom
 * Level" prompt shown while it is unfocused. Gaining focus clears the stored input, raises
 * TextChangeStarting, then shows InputString in the normal font. Pressing Enter stores the typed
 * text in InputString, hides the owning strip and raises TextChangeCommitted.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace DF
{
	public class ToolStripEnterZoom : ToolStripTextBox
	{
		// these are for to filter out pointless changes (i.e. changes that don't done by the user)
		string mInputString;
		Font mUnfocusedFont;
		Font mFocusedFont;

		public event EventHandler TextChangeCommitted;
		public event EventHandler TextChangeStarting;

		public ToolStripEnterZoom(EventHandler inTextChangeCommitted, EventHandler inTextChangeStarting)
		{
			TextChangeCommitted += inTextChangeCommitted;
			TextChangeStarting += inTextChangeStarting;

			GotFocus += new EventHandler(ToolStripEnterZoom_GotFocus);
			LostFocus += new EventHandler(ToolStripEnterZoom_LostFocus);
			KeyPress += new KeyPressEventHandler(ToolStripEnterZoom_KeyPress);
			Click += new EventHandler(ToolStripEnterZoom_Click);

			mFocusedFont = Font;
			mUnfocusedFont = new Font(Font, FontStyle.Italic);
			// Calls the focus-loss handler directly so the prompt text and italic font are in
			// place before the box is ever focused.
			ToolStripEnterZoom_LostFocus(null, new EventArgs());


		}

		void ToolStripEnterZoom_Click(object sender, EventArgs e)
		{
			this.SelectAll();
		}

		void ToolStripEnterZoom_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				// Marks the Enter key as handled so the text box does not process the carriage
				// return itself.
				e.Handled = true;

				mInputString = this.Text;
				this.Owner.Hide();

				if (TextChangeCommitted != null)
				{
					TextChangeCommitted.Invoke(this, new EventArgs());
				}
			}
		}

		void ToolStripEnterZoom_LostFocus(object sender, EventArgs e)
		{
			this.Text = "Enter Zoom Level";
			this.Font = mUnfocusedFont;
		}

		void ToolStripEnterZoom_GotFocus(object sender, EventArgs e)
		{
			mInputString = "";

			if (TextChangeStarting != null)
			{
				TextChangeStarting.Invoke(this, new EventArgs());
			}

			this.Text = mInputString;
			this.Font = mFocusedFont;

			SelectAll();
		}

		public string InputString
		{
			get { return (mInputString); }
			set { mInputString = value; }
		}

	}
}
