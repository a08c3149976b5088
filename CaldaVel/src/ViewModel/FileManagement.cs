namespace CaldaVel.ViewModel
{
	using System.IO;
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
	using ZenveRen;
	using ZenveRen.Sessions;
	using ZenveRen.Utilities;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.MessageBox;
/// <summary>
/// Builds the export CSV with magnetometer samples and accelerometer offsets, one block of six
/// columns per sensor. The separator comes from the current culture's list separator.
/// </summary>
internal class FileManagement
	{
		/// <summary>
		/// Our CSV to store the Mag calibration data, and
		/// Acc calibration offset values.
		/// </summary>
		private StringBuilder mCsv;

		/// <summary>
		/// Session manager for the previous session we programmed, containing
		/// our Mag calibration and Acc calibration instances so
		/// we can get the data for the CSV.
		/// </summary>
		private SessionManager mSession;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileManagement"/> class.
		/// </summary>
		/// <param name="session">
		/// The session manager for our sensors in our task
		/// </param>
		/// <param name="sdk">
		/// An instance of our sensors. Currently not used
		/// but could be used if a calibration type is not stored within the current
		/// session manager.
		/// </param>
		public FileManagement(SessionManager session, SdkDataCollection sdk)
		{
			// Instantiate the sensors and mag/acc calibrations
			mSession = session;

			// Other variables
			mCsv = new StringBuilder();
		}

		/// <summary>
		/// Opens our window to save the CSV file.
		/// </summary>
		/// <returns>if file was saved successfully.</returns>
		public bool Save()
		{
			bool saved = false;
			using (SaveFileDialog saveFileDialog = new SaveFileDialog())
			{
				saveFileDialog.Filter = "csv file (*.csv)|*.csv";
				// The filter has only one entry, so index 2 does not match any entry.
				saveFileDialog.FilterIndex = 2;
				saveFileDialog.RestoreDirectory = true;

				// Fill our CSV with the Mag Cal + Acc Offset data
				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					// BuildCsv appends to mCsv, so it is cleared before each save.
					mCsv.Clear();
					BuildCsv();

					// if filename is successful, save CSV
					if (saveFileDialog.FileName != null && mCsv.Length > 0)
					{
						File.WriteAllText(saveFileDialog.FileName, mCsv.ToString());
						saved = true;
					}
				}
			}

			// This returns false when the dialog is cancelled or BuildCsv writes nothing.
			return saved;
		}

		/// <summary>
		/// Gather our variables, quantify our data, and insert it into our CSV.
		/// </summary>
		public void BuildCsv()
		{
			// Using the culture's list separator means the file opens in columns in locales that
			// use ";" instead of ",". Numbers are also formatted in the current culture.
			string csvSeperator = new CultureInfo((CultureInfo.CurrentCulture).Name).TextInfo.ListSeparator;

			MagCalSession tempMagSession = null;
			AccCalSession tempAccSession = null;
			foreach (SessionBase session in mSession.TaskList.Values)
			{
				// If several sessions share a type, the last one enumerated is kept.
				if (session is MagCalSession)
					tempMagSession = (MagCalSession)session;
				if (session is AccCalSession)
					tempAccSession = (AccCalSession)session;
			}

			// Fatal exception if tempMagSession or tempAccSession is null
			if (tempMagSession == null || tempAccSession == null)
				return;

			// Rows run to the longest magnetometer series; shorter sensors are padded with 0. For
			// example, counts of 120 and 95 give 120 rows, and the second sensor's rows 95 to 119
			// are zeros.
			int sampleLength = 0;
			for (int i = 0; i < tempMagSession.SensorsInSessionIdx.Count; i++)
			{
				sampleLength = Math.Max(tempMagSession.MeasurementGroup
					[tempMagSession.SensorsInSessionIdx[i]].Count(), sampleLength);
			}

			// Head object
			for (int i = 0; i < tempMagSession.SensorsInSessionIdx.Count; i++)
			{
				mCsv.Append("MAGX_" + tempMagSession.SensorsInSessionIdx[i] + csvSeperator);
				mCsv.Append("MAGY_" + tempMagSession.SensorsInSessionIdx[i] + csvSeperator);
				mCsv.Append("MAGZ_" + tempMagSession.SensorsInSessionIdx[i] + csvSeperator);
				// The accelerometer session's index list is read at the same position i, which
				// assumes both sessions list at least as many sensors as the magnetometer session.
				mCsv.Append("ACCOFFSETX_" + tempAccSession.SensorsInSessionIdx[i] + csvSeperator);
				mCsv.Append("ACCOFFSETY_" + tempAccSession.SensorsInSessionIdx[i] + csvSeperator);

				// Terminate without adding sep.
				if (i == tempMagSession.SensorsInSessionIdx.Count - 1)
				{
					// The last column has no trailing separator so the row does not end with an
					// empty field.
					mCsv.Append("ACCOFFSETZ_" + tempAccSession.SensorsInSessionIdx[i]);
				}
				else
				{
					mCsv.Append("ACCOFFSETZ_" + tempAccSession.SensorsInSessionIdx[i] + csvSeperator);
				}
			}

			mCsv.Append(Environment.NewLine);

			// Data
			for (int i = 0; i < sampleLength; i++)
			{
				for (int j = 0; j < tempMagSession.SensorsInSessionIdx.Count; j++)
				{
					// Count() is run again for each axis and each row, because MeasurementGroup is
					// read through LINQ.
					if (tempMagSession.MeasurementGroup[tempMagSession.SensorsInSessionIdx[j]]
						.Count() <= i) //If our measurement size < sensor length, add 0
					{
						mCsv.Append(0 + csvSeperator);
					}
					else
					{
						mCsv.Append(
							tempMagSession.MeasurementGroup[tempMagSession.SensorsInSessionIdx[j]][i].X +
							csvSeperator);
					}

					if (tempMagSession.MeasurementGroup[tempMagSession.SensorsInSessionIdx[j]]
						.Count() <= i)
					{
						mCsv.Append(0 + csvSeperator);
					}
					else
					{
						mCsv.Append(
							tempMagSession.MeasurementGroup[tempMagSession.SensorsInSessionIdx[j]][i].Y +
							csvSeperator);
					}

					if (tempMagSession.MeasurementGroup[tempMagSession.SensorsInSessionIdx[j]]
						.Count() <= i)
					{
						mCsv.Append(0 + csvSeperator);
					}
					else
					{
						mCsv.Append(
							tempMagSession.MeasurementGroup[tempMagSession.SensorsInSessionIdx[j]][i].Z +
							csvSeperator);
					}

					// Only need this data once, Acc calibration assigns the
					// mean accelerometer offset to only its first index.
					if (i < 1)
					{
						// The offsets are computed only in the first data row; every later row
						// carries zeros in the three offset columns.
						float[] tempAccOffset = CalculateAccOffsets.Calculate(
							tempAccSession.MeasurementGroup[tempAccSession.SensorsInSessionIdx[j]]);
						float tempX = tempAccOffset[0];
						float tempY = tempAccOffset[1];
						float tempZ = tempAccOffset[2];

						mCsv.Append(tempX + csvSeperator);
						mCsv.Append(tempY + csvSeperator);

						// Terminate without adding sep.
						if (j == tempMagSession.SensorsInSessionIdx.Count - 1)
						{
							mCsv.Append(tempZ);
						}
						else
						{
							mCsv.Append(tempZ + csvSeperator);
						}
					}
					else
					{
						mCsv.Append(0 + csvSeperator);
						mCsv.Append(0 + csvSeperator);

						// Terminate without adding sep
						if (j == tempMagSession.SensorsInSessionIdx.Count - 1)
						{
							mCsv.Append(0);
						}
						else
						{
							mCsv.Append(0 + csvSeperator);
						}
					}
				}

				mCsv.Append(Environment.NewLine);
			}
		}
	}
}
