/*
 * A control that lets the user pick a waveform file and shows its path, raising NewFilespecEntered
 * after each confirmed pick.
 */
using System;
using System.Windows.Forms;

namespace DF
{
	public partial class SynthesizedSensorUI : UserControl
	{
        public delegate void NewFilespecEnteredDelegate(Object sender, EventArgs e);

		public event NewFilespecEnteredDelegate NewFilespecEntered;
		public SynthesizedSensorUI()
		{
			InitializeComponent();
		}
		
		private string mFileSpec = "";
		/// <summary>
		/// Setting FileSpec also updates the label, so the path shown always follows the stored
		/// value.
		/// </summary>
		public string FileSpec
		{
			get { return mFileSpec; }
			set
			{
				mFileSpec = value;
				filespecLabel.Text = value;
			}
		}

		private void getFilespecButton_Click(object sender, EventArgs e)
		{            
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.FileName	= FileSpec;
			dlg.Filter = "EMGworks 4 Trajectory File (*.swd)|*.swd";
			// Only an OK result changes FileSpec and raises the event; a cancel leaves both
			// unchanged.
			if(DialogResult.OK == dlg.ShowDialog(Base.Sysout.MF))
			{
				FileSpec = dlg.FileNames[0];
				if(NewFilespecEntered != null)
					NewFilespecEntered.Invoke(this, new EventArgs());
			}
		}	
	}
}
