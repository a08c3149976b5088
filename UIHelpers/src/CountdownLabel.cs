/*
 * Counts a number of seconds down on a label, ten updates a second from a WinForms timer.
 * StartTimer records the start time and the total in tenths of a second. Each tick works out what
 * is left and shows it. At zero the tick stops the timer, clears the text, may beep, and raises
 * CountdownDone. StopTimer only zeroes the count, so the countdown ends on the next tick with the
 * same beep and event.
 */
using System;
using System.Windows.Forms;
using Utilities;

namespace UIHelpers {
	using System.Drawing;

	public class CountdownLabel: Label {
		private bool mPlayBeep;
		private Microsoft.VisualBasic.Devices.Audio mPlayer;
		private Timer m_timer;
		private DateTime m_startTime;
		/// <summary>
		/// Time left in tenths of a second; zero means finished and makes the tick handler skip the
		/// recompute.
		/// </summary>
		private int m_tickCount;
		private int m_tickMax;

		private System.Drawing.Color mIndicatorColor=System.Drawing.Color.Red;

		public CountdownLabel() {
			TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			Text = "";
			this.Font=new System.Drawing.Font("Microsoft Sans Serif",10,System.Drawing.FontStyle.Bold);
			m_timer=new Timer();
			m_timer.Tick+=new EventHandler(this.m_timer_Tick);
			m_timer.Interval=100;//ten ticks a second.
			MinimumSize=new System.Drawing.Size(16, 16);
			mPlayer=new Microsoft.VisualBasic.Devices.Audio();
		}

		public void StartTimer(int countdownTimeSec) {
			m_startTime=System.DateTime.Now;
			// Both counters are in tenths, so 90 seconds gives 900; a value of 0 ends the
			// countdown on the first tick.
			m_tickMax=10*countdownTimeSec;
			m_tickCount=10*countdownTimeSec;
			m_timer.Start();
		}
		public void StopTimer() {
			m_tickCount=0;
		}

		#region Public Properties
		public System.Drawing.Color IndicatorColor {
			get {
				return mIndicatorColor;
			}
			set {
				mIndicatorColor=value;
				Invalidate();
			}
		}
		public bool PlayBeep {
			get {
				return mPlayBeep;
			}
			set {
				mPlayBeep=value;
			}
		}
		#endregion

		#region Events
		public event EventHandler CountdownDone;
		private void m_timer_Tick(object sender, EventArgs e) {
			int sec;
			if (m_tickCount!=0) {
				TimeSpan elapsed=System.DateTime.Now-m_startTime;
				double decisubElapsed=elapsed.TotalSeconds*10;
				// The time left comes from elapsed wall-clock time rather than from counting
				// ticks, so late ticks do not make the countdown drift.
				m_tickCount=m_tickMax-Utilities.Utilities.RoundI(decisubElapsed);
			}
			// Rounding up holds the label at 1 sec until zero: 775 tenths gives 78 sec, which is
			// over 60 and reads 1 m 18 s.
			sec=(int) (Math.Ceiling(((double)m_tickCount)/10.0));
			if (sec <= 60) {
				this.Text=sec.ToString("0")+" sec";
			}
			else {
				this.Text=(sec/60).ToString("0")+" m "+(sec%60).ToString("00")+" s";
			}
			if (m_tickCount<=0) {
				m_timer.Stop();
				this.Text="";
				if (PlayBeep) {
					mPlayer.Play(UIHelpers.Properties.Resources.BEEPPURE, Microsoft.VisualBasic.AudioPlayMode.Background);
				}
				if (CountdownDone!=null) {
					CountdownDone(this, new EventArgs());
				}
			}
			Invalidate();
		}
		#endregion

	}
}
