/*
 * Holds the application's preference values as settable properties with defaults. The Category and
 * DisplayName attributes group and label each value when a property grid shows the object. Both
 * data-path settings default to an EW4Data folder under the user's Personal (Documents) folder.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace Base
{
    /// <summary>
    /// The application's preferences, held by AppPrefs and shown in a property grid.
    /// </summary>
    public class AppPrefsUI
    {
        /// <summary>
        /// Worked out once per process. SampleDataPath and AVDataPath both start from this one
        /// path, and SampleDataPath's array holds it as its only entry.
        /// </summary>
        private static readonly string smDataPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EW4Data");

        [Category("Data"), DisplayName("Sample data paths")]
        public string[] SampleDataPath { get; set; } = new string[] { smDataPath };

        [Category("Data"), DisplayName("Audio/video data path")]
        public string AVDataPath { get; set; } = smDataPath;

        /// <summary>
        /// The default of 600 s is ten minutes.
        /// </summary>
        [Category("Data"), DisplayName("Preview duration (s)")]
        public int DefaultPreviewDurationSec { get; set; } = 600;

        [Category("Data"), DisplayName("Delete TPM files after import")]
        public bool DeleteTpmFilesAfterImport { get; set; } = false;

        [Category("Display"), DisplayName("Bar plot style")]
        public EBarPlotStyle BarPlotStyle { get; set; } = EBarPlotStyle.ShadedClearBaseline;

        [Category("Display"), DisplayName("Saved zoom levels")]
        public int CycleZoomCount { get; set; } = 10;

        [Category("Display"), DisplayName("Initial zoom (s)")]
        public double InitialZoomSec { get; set; } = 10.0;

        /// <summary>
        /// Kept as the int of a SampleTimeDisplayFormat value rather than the enum itself; the
        /// default is its Seconds member.
        /// </summary>
        [Category("Display"), DisplayName("Time format")]
        public int SampleTimeFormat { get; set; } = (int)Utilities.SampleTime.SampleTimeDisplayFormat.Seconds;

        [Category("Display"), DisplayName("Zoom all Y axes together")]
        public bool SynchAllYZoom { get; set; } = false;

        [Category("Signal quality"), DisplayName("Monitor all channels")]
        public bool MonitorAllChannels { get; set; } = false;

        [Category("Signal quality"), DisplayName("Audible warning")]
        public bool AudibleSignalQualityWarning { get; set; } = true;
    }
}
