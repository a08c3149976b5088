/*
 * Keeps one process-wide instance that collects warning callbacks in three lists (low battery, low
 * signal, self-check) through the static Warn methods, each of which starts a 10-second timer if
 * it is stopped. When the timer fires, each list is emptied under the lock and its callbacks run
 * outside it. The first callback in a list that returns true shows that list's message and ends
 * that list's pass. If any message was shown and audible warnings are on, a sound is played. The
 * timer stops once no callbacks arrived during the pass.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.Devices;

namespace Base {
	/// <summary>This class watches for error conditions,
	/// plays warning sounds, and displays warning messages.</summary>
	public class ErrorConditionWarning {
		///////////////////////////////////////////
		// preserving service for legacy interface
		///////////////////////////////////////////

		private bool mAudibleWarnings = true;
		/// <summary>
		/// Affects only whether a sound plays on later timer passes; messages are still shown.
		/// </summary>
		public static void SetAudibleWarnings(bool audibleWarnings) {
			Nested.instance.mAudibleWarnings = audibleWarnings;
		}

		///////////////////////////////////////////
		// Asynchronous callbacks
		///////////////////////////////////////////

		public delegate bool WarnCallback();
		private Audio mPlayer;
		private string mSoundFileName;
		private List<WarnCallback> mLowBattCallbacks;
		private List<WarnCallback> mLowSignalCallbacks;
		private List<WarnCallback> mSensorSelfCheckCallbacks;
		private readonly object mLock = new object();

		public ErrorConditionWarning() {
			//initialize sound file system
			RegistryKey soundKey = Microsoft.Win32.Registry.CurrentUser
						 .OpenSubKey(@"AppEvents\Schemes\Apps\.Default\LowBatteryAlarm\.Current");
			// GetValue("") reads the key's default value; the name stays null when the key is
			// absent.
			mSoundFileName = soundKey != null ? (string)soundKey.GetValue("") : null;
			mPlayer = new Microsoft.VisualBasic.Devices.Audio();

			mLowBattCallbacks = new List<WarnCallback>();
			mLowSignalCallbacks = new List<WarnCallback>();
			mSensorSelfCheckCallbacks = new List<WarnCallback>();

			//initialize the coalescing timer
			mTimer = new System.Timers.Timer();
			mTimer.Elapsed += new System.Timers.ElapsedEventHandler(mTimer_Elapsed);
			// Callbacks added within one interval are handled together, so a burst of warnings
			// yields at most one message per category per pass.
			mTimer.Interval = 10 * 1000; //10s to request a warning
		}

		/// <summary>
		/// Empties a list of callbacks under the lock and returns what it held, so the callbacks
		/// run outside the lock while Warn calls go on adding.
		/// </summary>
		private List<WarnCallback> TakeAll(List<WarnCallback> callbacks) {
			lock (mLock) {
				List<WarnCallback> pending = new List<WarnCallback>(callbacks);
				callbacks.Clear();
				return pending;
			}
		}

		/// <summary>
		/// Runs on a timer thread, so the callbacks and message display run off the UI thread.
		/// </summary>
		private void mTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
			bool anyWarning = false;

			// The list is already cleared, so callbacks after the first true one in a batch are
			// dropped without being called.
			foreach (var cb in TakeAll(mLowBattCallbacks)) {
				if (cb()) {
					Sysout.Get().DisplayUserMessage(EMessageSeverity.eWarning, "Trigno Sensor has low battery");
					anyWarning = true;
					break;
				}
			}

			foreach (var cb in TakeAll(mLowSignalCallbacks)) {
				if (cb()) {
					Sysout.Get().DisplayUserMessage(EMessageSeverity.eWarning, "Trigno Sensor may be out of range");
					anyWarning = true;
					break;
				}
			}

			foreach (var cb in TakeAll(mSensorSelfCheckCallbacks)) {
				if (cb()) {
					Sysout.Get().DisplayUserMessage(EMessageSeverity.eWarning, "Trigno Sensor failed self-check.  Discontinue use and contact Evrelix.");
					anyWarning = true;
					break;
				}
			}

			// Any exception from playing the registry sound, including one caused by a missing
			// file name, falls back to the system beep.
			if (mAudibleWarnings & anyWarning) {try {
					mPlayer.Play(mSoundFileName, AudioPlayMode.Background);
				} catch {
					System.Media.SystemSounds.Beep.Play();
				}
			}

			// Checked under the lock so a Warn call made while callbacks ran keeps the timer
			// running; Warn starts the timer only when it is not enabled.
			lock (mLock) {
				if (mLowBattCallbacks.Count == 0 && mLowSignalCallbacks.Count == 0 && mSensorSelfCheckCallbacks.Count == 0) {
					mTimer.Stop();
				}
			}
		}

		/// <summary>
		/// The static constructor builds the instance on first use of Nested.instance, and the
		/// runtime runs it only once even across threads.
		/// </summary>
		class Nested {
			static internal readonly ErrorConditionWarning instance;
			static Nested() {
				instance = new ErrorConditionWarning();
			}
		}
		public static void WarnLowBattery(WarnCallback callback) {
			lock (Nested.instance.mLock) {
				Nested.instance.mLowBattCallbacks.Add(callback);
				if (!Nested.instance.mTimer.Enabled) {
					Nested.instance.mTimer.Start();
				}
			}
		}
		public static void WarnLowSignal(WarnCallback callback) {
			lock (Nested.instance.mLock) {
				Nested.instance.mLowSignalCallbacks.Add(callback);
				if (!Nested.instance.mTimer.Enabled) {
					Nested.instance.mTimer.Start();
				}
			}
		}
		public static void WarnSelfCheck(WarnCallback callback) {
			lock (Nested.instance.mLock) {
				Nested.instance.mSensorSelfCheckCallbacks.Add(callback);
				if (!Nested.instance.mTimer.Enabled) {
					Nested.instance.mTimer.Start();
				}
			}
		}
		private System.Timers.Timer mTimer;
	}
}
