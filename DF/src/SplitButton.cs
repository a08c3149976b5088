/*
 * Turns a button into a toggle for a drop-down ContextMenuStrip shown below it, and paints the
 * button itself from a tracked PushButtonState. A left click opens the menu and marks the button
 * pressed, or closes the menu if it is already pressed. Whenever the menu closes, its Closing
 * handler resets the state and blocks clicks for 100 ms through a timer, so the click that
 * dismissed the menu cannot reopen it at once. Mouse enter, mouse leave and enabled changes move
 * the state between hot, normal, default and disabled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.ComponentModel;

namespace DF
{
	/// <summary>
	/// Adds support for a context menu to a button
	/// </summary>
	public class SplitButton : System.Windows.Forms.Button
	{
		private static int BorderSize = SystemInformation.Border3DSize.Width * 2;

		// Prevents menu from reappearing right after closing it
		protected override void OnMouseClick(System.Windows.Forms.MouseEventArgs e)
		{
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
			// Clicks are ignored while the button is disabled and during the blocking window after
			// the menu has closed.
			if (State.Equals(PushButtonState.Disabled))
			{
				return;
			}
			if (mBlockClicks)
            {
                return;
            }
			if (!State.Equals(PushButtonState.Pressed))
			{
				ShowContextMenuStrip();
			}
			else
			{
				this.HideContextMenuStrip();
			}
		}

		bool mBlockClicks; // we don't want the context menu to hide itself then immediately reshow itself
		System.Windows.Forms.Timer mTimer;

		private const int SplitSectionWidth = 14;

		private ContextMenuStrip m_SplitMenu;
		[DefaultValue(null)]
		public ContextMenuStrip SplitMenu
		{
			get { return m_SplitMenu; }
			set
			{
				// The old menu's Closing handler is detached first, so a replaced menu no longer
				// resets this button and reassigning the same menu does not subscribe twice.
				if (m_SplitMenu != null) m_SplitMenu.Closing -= m_SplitMenu_Closing;
					m_SplitMenu = value;
				if (m_SplitMenu != null) m_SplitMenu.Closing += m_SplitMenu_Closing;
			}
		}

		void m_SplitMenu_Closing(object sender, ToolStripDropDownClosingEventArgs e)
		{
			HideContextMenuStrip();
		}

		public SplitButton()
			: base()
		{
			// The timer clears mBlockClicks once and then stops itself; HideContextMenuStrip
			// restarts it.
			mTimer = new Timer();
			mTimer.Interval = 100;
			mTimer.Tick += new EventHandler(mTimer_Tick);
		}

		void mTimer_Tick(object sender, EventArgs e)
		{
			mBlockClicks = false;
			mTimer.Stop();
		}

		PushButtonState _state;
		PushButtonState State
		{
			get { return _state; }
			set
			{
				// Repaints only when the state actually changes.
				if (!_state.Equals(value))
				{
					_state = value;
					Invalidate();
				}
			}
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			if (Enabled)
            {
                State = PushButtonState.Normal;
            }
			else
            {
                State = PushButtonState.Disabled;
            }
			base.OnEnabledChanged(e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			if (!State.Equals(PushButtonState.Pressed)
				&& !State.Equals(PushButtonState.Disabled))
			{
				State = PushButtonState.Hot;
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			if (!State.Equals(PushButtonState.Pressed)
				&& !State.Equals(PushButtonState.Disabled))
			{
				if (this.Focused)
                {
                    State = PushButtonState.Default;
                }
                else
                {
                    State = PushButtonState.Normal;
                }
			}
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			// The base drawing is painted over: the button face is redrawn from State and the text
			// is drawn centred on top.
			base.OnPaint( pevent );

			System.Drawing.Graphics g = pevent.Graphics;
			Rectangle bounds = this.ClientRectangle;

			// draw button
			if (State != PushButtonState.Pressed && IsDefault
				&& !Application.RenderWithVisualStyles)
			{
				// A default button drawn without visual styles is inset by one pixel and framed
				// with a window-frame rectangle.
				Rectangle buttonBounds = bounds;
				buttonBounds.Inflate( -1, -1 );

				ButtonRenderer.DrawButton( g, buttonBounds, State );
				g.DrawRectangle( SystemPens.WindowFrame, 0, 0, bounds.Width - 1, bounds.Height - 1);
			}
			else
            {
                ButtonRenderer.DrawButton( g, bounds, State );
            }

			// draw text
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;
			g.DrawString(Text, Font, SystemBrushes.ControlText, bounds, sf);
		}

		private void ShowContextMenuStrip()
		{
			State = PushButtonState.Pressed;
			if (m_SplitMenu != null)
			{
				// The menu opens at the button's lower-left corner and extends down and to the
				// right.
				m_SplitMenu.Show(this, new Point(0, this.Height), ToolStripDropDownDirection.BelowRight);
			}
		}

		private void HideContextMenuStrip()
		{
			State = PushButtonState.Normal;
			if (m_SplitMenu != null)
			{
				this.m_SplitMenu.Hide();
			}
			// Blocks clicks until the next timer tick, 100 ms later.
			mBlockClicks = true;
			mTimer.Start();
		}
	}
}
