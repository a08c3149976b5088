/*
 * Sounds a looping buzzer while either the Line or the Clipping flag is true. Each flag's setter
 * recomputes the buzzer state from both flags. Disposal turns the buzzer off.
 */
using System.ComponentModel;
using System.Drawing;
using System.Media;
using System.Windows.Forms;

namespace Base {
	/// <summary>This control is intended to be used in conjunction with PlotHolderEMG (any maximizable sibling).
	/// It sounds a buzzer while line noise or clipping is present.</summary>
	public class LineClippingReadout : UserControl {
		public LineClippingReadout() {
			this.InitializeComponent();
			this.DoubleBuffered = true;
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
		}

		/* ------------------------------------------------------ */
		/*                     Public methods                     */
		/* ------------------------------------------------------ */

		private bool mLine;
		public bool Line {
			get { return this.mLine; }
			set { 
				this.mLine = value;
				// Example: Clipping true, then Line set false, keeps Running true, so the buzzer
				// continues.
				mBeeper.Running = this.mClipping || this.mLine;
			}
		}

		private bool mClipping;
		public bool Clipping {
			get { return this.mClipping; }
			set {
				this.mClipping = value;
				mBeeper.Running = this.mClipping || this.mLine;
			}
		}

		// Clean up any resources being used.
		protected override void Dispose(bool disposing) {
			if (disposing && (this.components != null)) {
				this.components.Dispose();
			}
			if (disposing) {
				// Stops the looping sound so it does not outlive the control.
				this.mBeeper.Running = false;
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// LineClippingReadout
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.Name = "LineClippingReadout";
			this.Size = new System.Drawing.Size(336, 100);
			this.ResumeLayout(false);
		}

		private class Beeper {
			private System.Media.SoundPlayer mPlayer =
				new System.Media.SoundPlayer(Base.Properties.Resources.BUZZER);

			private bool mRunning;
			public bool Running { 
				get { return this.mRunning; } 
				set {
					bool audWarn = AppPrefs.Get().Prefs.AudibleSignalQualityWarning;
					// The preference is read on each set. If Running was set true while the
					// preference was off, the player is stopped, yet mRunning becomes true. A
					// later true with the preference on then does not start playback, because
					// mRunning is already true. Playback starts again only after a false.
					if (!this.mRunning & value & audWarn) {
						this.mPlayer.PlayLooping();
					} else if (!value || !audWarn) {
						this.mPlayer.Stop();
					}
					this.mRunning = value;
				}
			}

			public Beeper() {
				this.mRunning = false;
			}
		}
		private Beeper mBeeper = new Beeper();
		// Required methods
		private System.ComponentModel.IContainer components = null;
		private const int kPadding = 2;
	}
}
