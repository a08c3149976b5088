/*
 * Shows a stack of plot bands under one shared time axis, with a marker readout panel, a global
 * options split button and a zoom/pan bar. The constructor builds the child controls and binds the
 * zoom/pan bar to the axis. PrepForRun then rebuilds the bands from POList, wires wheel, idle and
 * axis-change events, finishes band setup, applies any restored parameters and syncs the axis.
 * Time-axis changes flow through MainTimeAxis_TimeAxisChanged to every band and then to
 * UpdateReadouts. Context menus and command bindings connect menu items and buttons to named
 * commands whose Execute and Update overrides toggle marker display, Y-zoom linking, marker
 * syncing and scope mode, while GetParameters and SetParameters save and restore the axis state as
 * an ordered list.
 */
using System.Collections.Generic;

namespace DF
{
    public class ScrollingPOC : PipelineOutputContainerBase
    {
        /// <summary>
        /// Used as both Name and InstanceName in the constructor, and again as Name in
        /// InitializeComponent.
        /// </summary>
        public const string ksScrollingPOC = "ScrollingPOC";

        /// <summary>
        /// Backing field for MultiColumn. False means the control shows its own zoom/pan bar.
        /// </summary>
        bool mMultiColumn = false;

        /// <summary>
        /// Setting this only changes the bar's visibility. It doesn't rebind TimeZoomPanControls,
        /// so the axis keeps the same scroll bar and zoom control.
        /// </summary>
        public bool MultiColumn
        {
            get { return mMultiColumn; }
            // In multi-column layout the own zoom/pan bar is hidden.
            set { mMultiColumn = value; timeZoomPanControls1.Visible = !mMultiColumn; }
        }

        /// <summary>
        /// Holds the zoom/pan bar whose scroll bar and zoom control drive TimeAxis. Assign it
        /// through the property so the axis binding happens too.
        /// </summary>
        TimeZoomPanControls mTimeZoomPanControls;

        public TimeZoomPanControls TimeZoomPanControls
        {
            get { return mTimeZoomPanControls; }
            // This hands the bar's scroll bar and zoom control to TimeAxis, so TimeAxis must
            // already be set. The constructor runs InitUIStuff before this setter. A null value
            // throws as soon as TimeAxisScrollBar is read from it.
            set
            {
                mTimeZoomPanControls = value;
                TimeAxis.TimeSB = TimeZoomPanControls.TimeAxisScrollBar;
                TimeAxis.TimeZoomControl = TimeZoomPanControls.ZoomControl;
                // The zoom slider starts at the midpoint of its range. For 0..100 that is 50.
                TimeZoomPanControls.ZoomControl.Value = (int)((TimeZoomPanControls.ZoomControl.Maximum -
                    TimeZoomPanControls.ZoomControl.Minimum) / 2f);
                // Takes the scroll bar out of the Tab cycle, so tabbing through the control skips
                // it.
                TimeZoomPanControls.TimeAxisScrollBar.TabStop = false;
            }
        }

        /// <summary>
        /// Wheel delta of one notch as defined by Windows. ScrollingPOC_MouseWheel divides by it to
        /// count whole notches.
        /// </summary>
        const int WHEEL_DELTA = 120;

        /// <summary>
        /// Static loggers are created once and shared by every ScrollingPOC instance.
        /// </summary>
        private static Utilities.Logger logger = new Utilities.Logger("POCControl");

        private static Utilities.Logger loggerData = new Utilities.Logger("PlottingData");

        /// <summary>
        /// The order matters. InitializeComponent creates timeAxis1 and the zoom/pan bar,
        /// InitUIStuff binds TimeAxis to timeAxis1, and only then can the TimeZoomPanControls
        /// setter hand the bar's controls to the axis. Events and bands are not set up here. That
        /// waits for PrepForRun.
        /// </summary>
        public ScrollingPOC()
        {
            InitializeComponent();
            Name = ksScrollingPOC;
            InstanceName = ksScrollingPOC;
            InitUIStuff();
            TimeZoomPanControls = timeZoomPanControls1;
        }

        /// <summary>
        /// Delegates copying to the base and only casts the result. The cast throws
        /// InvalidCastException if the base returns any other type.
        /// </summary>
        public override object Clone()
        {
            return (ScrollingPOC)base.Clone();
        }

        /// <summary>
        /// Returns the child timeAxis1 regardless of any value assigned to TimeAxis elsewhere.
        /// </summary>
        public override TimeAxis TimeAxis
        {
            get { return timeAxis1; }
        }

        /// <summary>
        /// Links the axis and the readout panel both ways, so each can reach the other, and turns
        /// on markers and grids. The tooltip shows this control's ToString text after one second
        /// and hides it after three. With ShowAlways it appears even when the form is not active.
        /// </summary>
        void InitUIStuff()
        {
            TimeAxis = timeAxis1;

            TimeAxis.MarkerReadoutWindow = markerReadoutPanel1;
            TimeAxis.MarkerReadoutWindow.MainTimeAxis = TimeAxis;
            TimeAxis.ShowMarkers = true;
            ShowGrids = true;
            ToolTip.AutoPopDelay = 3000;
            ToolTip.InitialDelay = 1000;
            ToolTip.ReshowDelay = 500;
            ToolTip.ShowAlways = true;
            ToolTip.SetToolTip(this, this.ToString());
        }

        void WireInEvents()
        {
            // Unsubscribing first makes this idempotent. PrepForRun can run more than once without
            // each handler being attached twice.
            TimeAxis.TimeAxisChanged -= MainTimeAxis_TimeAxisChanged;
            MouseWheel -= ScrollingPOC_MouseWheel;
            BandListArea.MouseWheel -= ScrollingPOC_MouseWheel;
            System.Windows.Forms.Application.Idle -= Application_Idle;

            TimeAxis.TimeAxisChanged += MainTimeAxis_TimeAxisChanged;
            // Wheel events are taken from both this control and BandListArea, so turning the wheel
            // over a band also pans the axis.
            MouseWheel += ScrollingPOC_MouseWheel;
            BandListArea.MouseWheel += ScrollingPOC_MouseWheel;
            // Application.Idle is a static event. Dispose detaches this handler again.
            System.Windows.Forms.Application.Idle += Application_Idle;
        }

        /// <summary>
        /// Pans by whole tickmarks by moving LeftTime. Marking the event handled keeps the wheel
        /// from also scrolling a parent control.
        /// </summary>
        private void ScrollingPOC_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // One wheel notch is WHEEL_DELTA (120), so a delta of 240 pans two tickmark widths.
            // Integer division drops partial deltas, so high-resolution wheels sending less than
            // 120 per event don't pan at all. A negative delta (wheel toward the user) pans
            // backward in time.
            int Clicks = e.Delta / WHEEL_DELTA;

            Utilities.SampleTime delta = TimeAxis.TickmarkWidth * (double)Clicks;
            (e as System.Windows.Forms.HandledMouseEventArgs).Handled = true;

            // The new left edge is LeftTime plus the step. The two flags are passed the same way
            // as for the Home and End keys.
            TimeAxis.MoveTime(TimeAxis.LeftTime + delta, false, true);
        }

        /// <summary>
        /// Runs on every idle pass for as long as the handler stays attached, so the check mark
        /// tracks focus without any focus events.
        /// </summary>
        void Application_Idle(object sender, System.EventArgs e)
        {
            // Polled on idle so the Focus menu item shows whether this panel contains keyboard
            // focus.
            if (ContainsFocus == true)
                focusToolStripMenuItem.Checked = true;
            else
                focusToolStripMenuItem.Checked = false;
        }

        /// <summary>
        /// Handles navigation keys before normal key processing. Page keys move one screen, arrows
        /// step the center marker by one tickmark, and Home and End jump to time zero and to the
        /// controller's last available time. Any key not listed goes to the base.
        /// </summary>
        protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData)
        {
            System.Windows.Forms.Keys modifyKeys = System.Windows.Forms.Control.ModifierKeys;
            switch (keyData)
            {
                case System.Windows.Forms.Keys.Next: // page down
                    TimeAxis.MoveOneScreen(true);
                    break;
                case System.Windows.Forms.Keys.Prior: // page up
                    TimeAxis.MoveOneScreen(false);
                    break;
                case System.Windows.Forms.Keys.Left: // arrow
                    // The arrows move CTI.Time by one tickmark width, while the wheel moves
                    // LeftTime.
                    TimeAxis.CTI.Time -= TimeAxis.TickmarkWidth;
                    break;
                case System.Windows.Forms.Keys.Right: // arrow
                    TimeAxis.CTI.Time += TimeAxis.TickmarkWidth;
                    break;
                case System.Windows.Forms.Keys.Home: // home key
                    // Home puts the left edge of the view at time zero.
                    TimeAxis.MoveTime(Utilities.SampleTime.Zero, false, true);
                    break;
                case System.Windows.Forms.Keys.End: // end key
                    // End puts LeftTime itself at the last available time, the same way Home uses
                    // zero.
                    TimeAxis.MoveTime(DFController.Get().LastAvailableTime, false, true);
                    break;

                case System.Windows.Forms.Keys.Space: // space key
                    // Space starts playback when the controller is ready to play, and otherwise
                    // stops it. Nothing happens without a current test.
                    if (DFController.Get().CurrentTest != null)
                    {
                        if (DFController.Get().ReadyToPlay)
                            DFController.Get().CurrentTest.StartDF();
                        else
                            DFController.Get().CurrentTest.StopDF();
                    }
                    break;

                default:
                    return base.ProcessDialogKey(keyData);
            }
            // Every key handled above is consumed so that it doesn't move focus.
            return true;
        }

        void MainTimeAxis_TimeAxisChanged(object sender, TimeAxisChangedEventArgs e)
        {
            // Left time, zoom and marker changes are passed to every band before the readouts
            // refresh. A change that only asks for readouts skips the bands.
            if (e.mLeftTimeChanged == true || e.mZoomChanged == true || e.mMarkerChanged == true)
            {
                // Only band controls that are PipelineOutputBase receive the change. Other
                // controls in the band list are skipped.
                for (int i = 0; i < BandListArea.BandControls.Count; i++)
                    if (BandListArea.BandControls[i] is PipelineOutputBase)
                        ((PipelineOutputBase)BandListArea.BandControls[i]).TimeAxisChanged(e);
                UpdateReadouts();
            }
            else if (e.mUpdateReadouts == true)
            {
                UpdateReadouts();
            }
        }

        /// <summary>
        /// The readout panel repaints on every call. The bands refresh their non-curve data only
        /// when no marker drag is blocking it.
        /// </summary>
        public void UpdateReadouts()
        {
            bool dragging = false;
            bool dragging_ctrl = (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control);

            if (TimeAxis.LM.InDrag || TimeAxis.RM.InDrag)
                dragging = true;
            if (SynchManager.Get().InSyncOperation)
            {
                // This assumes the sync owner is a TimeAxis whenever a sync operation is in
                // progress. Any other owner type gives null here.
                var Owner = SynchManager.Get().SynchOwner as TimeAxis;
                if (Owner.LM.InDrag || Owner.RM.InDrag)
                    dragging = true;
            }

            // Invalidate(true) also invalidates the panel's child controls, and it runs before the
            // early return so readouts update even mid-drag.
            markerReadoutPanel1.Invalidate(true);

            // While a left or right marker is dragged, on this axis or on the axis that owns a
            // running sync operation, only the readout panel repaints. Band non-curve data is
            // refreshed during a drag only when Ctrl alone is held. This keeps drags responsive.
            if (dragging && !dragging_ctrl)
                return;

            for (int i = 0; i < BandListArea.BandControls.Count; i++)
                if (BandListArea.BandControls[i] is PipelineOutputBase)
                    ((PipelineOutputBase)BandListArea.BandControls[i]).UpdateNonCurveData(false);
        }

        /// <summary>
        /// Passes straight to the base. Band controls are built from POList later, in
        /// MakeAllDrawingBands.
        /// </summary>
        public override void AddPO(PipelineOutputBase inPO)
        {
            base.AddPO(inPO);
        }

        public override void InitUICommandHandlers()
        {
            if (LocalCommands == null)
                base.InitUICommandHandlers();

            // Menus are built only once, and later calls keep them. LocalCommands is created
            // through base first, because the menus bind to it.
            if (TimeAxis.ContextMenu == null)
            {
                // Each label carries an '&' mnemonic whose digit TimeLevelSubmenu_Click reads back
                // as the zoom in seconds. Changing these labels changes what they zoom to.
                var ZoomSubmenu = new System.Windows.Forms.ToolStripMenuItem("Zoom levels", null, new System.Windows.Forms.ToolStripItem[]
                {
                    new System.Windows.Forms.ToolStripMenuItem("&1 sec", null, TimeLevelSubmenu_Click),
                    new System.Windows.Forms.ToolStripMenuItem("&2 sec", null, TimeLevelSubmenu_Click),
                    new System.Windows.Forms.ToolStripMenuItem("&5 sec", null, TimeLevelSubmenu_Click),
                    new System.Windows.Forms.ToolStripMenuItem("1&0 sec", null, TimeLevelSubmenu_Click),
                });
                // The editable zoom field commits through TimeLevelEntered_TextChangeCommitted and
                // is pre-filled by TimeLevelEntered_TextChangeStarting. The rest are command names
                // from LocalCommands, '-' entries and the ready-made submenu, given in the order
                // passed.
                TimeAxis.ContextMenuStrip = CommandManagement.CommandManager.MakeContextMenu(LocalCommands,
                    new ToolStripEnterZoom(TimeLevelEntered_TextChangeCommitted, TimeLevelEntered_TextChangeStarting),
                    "ZoomInTime",
                    "ZoomOutTime",
                    "-",
                    "ZoomFullInTime",
                    "ZoomFullOutTime",
                    "ZoomToLRTime",
                    "-",
                    "LockLRDelta",
                    ZoomSubmenu,
                    "-",
                    "TimeFormatMilliseconds",
                    "TimeFormatSeconds",
                    "TimeFormatMinutes",
                    "TimeFormatSampleNumber",
                    "TimeFormatTimeOfDay"
                    );
            }
            if (markerReadoutPanel1.ContextMenu == null)
            {
                markerReadoutPanel1.ContextMenuStrip = CommandManagement.CommandManager.MakeContextMenu(LocalCommands,
                    new string[]
                    {
                        "TimeFormatMinutes", "TimeFormatSeconds", "TimeFormatMilliseconds", "TimeFormatSampleNumber", "TimeFormatTimeOfDay",
                        "-",
                        "ShowGrid"
                    }
                    );
            }
        }

        /// <summary>
        /// Pre-fills the editor with the focused band's current half-range in scientific notation.
        /// A visible range of 0.01 gives "+-5.000e-3". With no focused band the text is left as it
        /// was.
        /// </summary>
        void ValueLevelEntered_TextChangeStarting(object sender, System.EventArgs e)
        {
            ToolStripEnterZoom T = sender as ToolStripEnterZoom;
            if (FocusPO != null)
                T.InputString = "+-" + string.Format("{0:0.000e+0}", FocusPO.BandYAxis.VisibleSampleValueRange / 2d);
        }

        void ValueLevelEntered_TextChangeCommitted(object sender, System.EventArgs e)
        {
            ToolStripEnterZoom T = sender as ToolStripEnterZoom;
            string s = T.InputString;
            // double.TryParse uses the current culture, so the decimal separator the user must
            // type follows the system locale.
            var Min = -1.0;
            // A bare number is taken as the half-range, so "5e-3" zooms to -0.005..+0.005. A
            // negative entry flips the bounds passed to ZoomToFit. The "+-" prefix form matches
            // what TextChangeStarting pre-fills.
            if (double.TryParse(s, out Min))
            {
                if (FocusPO != null)
                    FocusPO.BandYAxis.ZoomToFit(-Min, Min, true);
            }
            else if (s.StartsWith("+-"))
            {
                // If the text after "+-" fails to parse, nothing happens and no message is shown.
                // Only input with neither form reports an error.
                if (double.TryParse(s.Substring(2), out Min))
                {
                    if (FocusPO != null)
                        FocusPO.BandYAxis.ZoomToFit(-Min, Min, true);
                }
            }
            else
            {
                Base.Sysout.Get().DisplayUserMessage(Base.EMessageSeverity.esSevErrorUserMessage, "Unable to parse input \"" + s + "\".  Please enter the Y-range as +-5e-3 or 5e-3.");
                return;
            }
        }

        /// <summary>
        /// Turns a zoom preset's label back into a value. The two loops below locate the first
        /// digit run, and the focused band's Y axis then fits from minus to plus that value.
        /// </summary>
        void ValueLevelSubmenu_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.ToolStripMenuItem Item = sender as System.Windows.Forms.ToolStripMenuItem;
            // First stops at the first digit only. A leading '.' is not counted, so ".5" starts at
            // '5'.
            int First = 0;
            for (; First < Item.Text.Length; First++)
                if (char.IsDigit(Item.Text[First]))
                    break;
            // Last keeps going through digits and dots, so "12.5" stays one run while a space,
            // comma or letter ends it.
            int Last = First;
            for (; Last < Item.Text.Length; Last++)
                if (!char.IsDigit(Item.Text[Last]) && Item.Text[Last] != '.')
                    break;
            // Takes the first run of digits and dots in the item text as the magnitude. The length
            // is one past that run, so one trailing character such as a space or a unit letter is
            // included and left to EngineeringParse. For "+/- &2 mV" the digit starts at index 5,
            // the run ends at 6, and "2 " is parsed. If the text has no digit at all, First equals
            // the length, and Substring with a length of one throws.
            double Magnitude = Utilities.Utilities.EngineeringParse(Item.Text.Substring(First, Last - First + 1));
            // With no focused band the parsed value is discarded.
            if (FocusPO != null)
                FocusPO.BandYAxis.ZoomToFit(-Magnitude, Magnitude, true);
        }

        /// <summary>
        /// Pre-fills the editor with the visible span, RightTime minus LeftTime, formatted in
        /// seconds using the controller's current sample rate.
        /// </summary>
        void TimeLevelEntered_TextChangeStarting(object sender, System.EventArgs e)
        {
            ToolStripEnterZoom T = sender as ToolStripEnterZoom;
            T.InputString = Utilities.SampleTime.FormatTimeString(TimeAxis.RightTime - TimeAxis.LeftTime, new Utilities.TimeImagerInfo(DFController.Get().SampleRate),
                Utilities.SampleTime.SampleTimeDisplayFormat.Seconds);
        }

        void TimeLevelEntered_TextChangeCommitted(object sender, System.EventArgs e)
        {
            ToolStripEnterZoom T = sender as ToolStripEnterZoom;
            string s = T.InputString;
            // A trailing "s" is stripped so both "3.5" and "3.5s" parse. This matches the Seconds
            // format used to pre-fill the editor.
            if (s.EndsWith("s"))
                s = s.Substring(0, s.Length - 1);
            // As with the Y-range entry, the parse follows the current culture's number format.
            var Seconds = -1.0;
            if (!double.TryParse(s, out Seconds))
            {
                Base.Sysout.Get().DisplayUserMessage(Base.EMessageSeverity.esSevErrorUserMessage, "Unable to parse input \"" + s + "\".  Please enter the zoom in seconds as 3.5 or 3.5s.");
                return;
            }
            // A zero span is rejected before it reaches ZoomToFit. Negative values are not checked
            // here.
            if (Seconds == 0)
            {
                Base.Sysout.Get().DisplayUserMessage(Base.EMessageSeverity.esSevErrorUserMessage, "Can't set the time zoom to zero seconds.");
                return;
            }
            // The sample rate is read at commit time, so the seconds are converted with whatever
            // rate the controller has now.
            var TI = new Utilities.TimeImagerInfo(DFController.Get().SampleRate);
            var Range = new Utilities.SampleTime(TI, Seconds);
            // Zooms keeping the left edge fixed, so the new span always starts at the current
            // LeftTime.
            TimeAxis.ZoomToFit(TimeAxis.LeftTime, TimeAxis.LeftTime + Range, true);
        }

        void TimeLevelSubmenu_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.ToolStripMenuItem Item = sender as System.Windows.Forms.ToolStripMenuItem;
            // The digit after the '&' mnemonic is the zoom in seconds, so "&5 sec" gives 5. "1&0
            // sec" yields '0', and that is mapped to 10 below. Items without '&', or whose
            // mnemonic is not a digit, are ignored through the parse failure.
            int First = Item.Text.IndexOf('&');
            string C = (First != -1) ? Item.Text[First + 1].ToString() : "";
            int Mult = -1;
            try
            {
                // For "&2 sec" C is "2", so Mult is 2 and the view spans 2 seconds starting at
                // LeftTime.
                Mult = int.Parse(C);
            }
            catch (System.Exception)
            {
                return;
            }

            // A '0' mnemonic stands for ten seconds, since a single mnemonic character can't hold
            // "10".
            if (Mult == 0)
                Mult = 10;
            // Same conversion as the typed entry: Mult seconds become a SampleTime at the current
            // sample rate, added to LeftTime.
            var TI = new Utilities.TimeImagerInfo(DFController.Get().SampleRate);
            var Range = new Utilities.SampleTime(TI, (double)Mult);
            TimeAxis.ZoomToFit(TimeAxis.LeftTime, TimeAxis.LeftTime + Range, true);
        }

        /// <summary>
        /// Removes the "StandardPlotSetup" command from both the local table and the global command
        /// manager before the base clears the rest. It then detaches the axis and readout context
        /// menus from LocalCommands.
        /// </summary>
        public override void ClearCommandHandlers()
        {
            LocalCommands.Remove("StandardPlotSetup");
            CommandManagement.CommandManager.Get().Commands.Remove("StandardPlotSetup");
            base.ClearCommandHandlers();
            CommandManagement.CommandManager.DisconnectContextMenu(TimeAxis.ContextMenu, LocalCommands);
            CommandManagement.CommandManager.DisconnectContextMenu(markerReadoutPanel1.ContextMenu, LocalCommands);
        }

        /// <summary>
        /// Binds UI items to commands after the base has connected its own. Container-wide items go
        /// to LocalCommands, while maximize-self, equal-size and the zoom buttons go to the global
        /// manager. Each band's buttons are added to the same per-band commands, which are marked
        /// ContextSpecific. Every command name looked up here must already be registered.
        /// DisconnectCommands removes these bindings again.
        /// </summary>
        public override void ConnectCommands()
        {
            base.ConnectCommands();

            LocalCommands["POCRestoreAllBands"].CommandUIControls.Add(maximizePlotBandToolStripMenuItem);
            LocalCommands["POCToggleShowAllYMarkers"].CommandUIControls.Add(displayYMarkersToolStripMenuItem);
            LocalCommands["POCToggleYLinkZoomAll"].CommandUIControls.Add(linkYZoomingToolStripMenuItem);
            LocalCommands["POCToggleCollapseLeftArea"].CommandUIControls.Add(buttonExpandCollapse);
            LocalCommands["POCToggleScopeMode"].CommandUIControls.Add(oscilloscopeModeToolStripMenuItem);
            LocalCommands["POCToggleLRSyncing"].CommandUIControls.Add(synchronizeLRMarkersToolStripMenuItem);
            LocalCommands["POCToggleCTISyncing"].CommandUIControls.Add(synchronizeCenterMarkerToolStripMenuItem);

            CommandManagement.CommandManager.Get().Commands["POCMaximizeSelf"].CommandUIControls.Add(maximizeHorizontallyToolStripMenuItem);
            maximizeHorizontallyToolStripMenuItem.Tag = this;

            CommandManagement.CommandManager.Get().Commands["POCEqualSizeSelf"].CommandUIControls.Add(equalSizeHorizontallyToolStripMenuItem);
            equalSizeHorizontallyToolStripMenuItem.Tag = this;

            CommandManagement.CommandManager.Get().Commands["ZoomInTime"].CommandUIControls.Add(timeZoomPanControls1.buttonZoomIn);
            CommandManagement.CommandManager.Get().Commands["ZoomOutTime"].CommandUIControls.Add(timeZoomPanControls1.buttonZoomOut);

            foreach (PipelineOutputBase PO in POList)
            {
                LocalCommands["POMaximizeBand"].CommandUIControls.Add(PO.POMaximizeButton);
                LocalCommands["POMaximizeBand"].ContextSpecific = true;
                LocalCommands["POShowYMarkers"].CommandUIControls.Add(PO.POShowYMarkersButton);
                LocalCommands["POShowYMarkers"].ContextSpecific = true;
                LocalCommands["POGetYMarkers"].CommandUIControls.Add(PO.POGetYMarkersButton);
                LocalCommands["POGetYMarkers"].ContextSpecific = true;
                LocalCommands["POYLinkZoom"].CommandUIControls.Add(PO.POYLinkZoomButton);
                LocalCommands["POYLinkZoom"].ContextSpecific = true;
            }
        }

        /// <summary>
        /// Undoes ConnectCommands after the base. If LocalCommands is null the method returns at
        /// once, so the global bindings below are left in place as well.
        /// </summary>
        public override void DisconnectCommands()
        {
            base.DisconnectCommands();

            if (LocalCommands == null)
                return;

            LocalCommands["POCRestoreAllBands"].CommandUIControls.Remove(maximizePlotBandToolStripMenuItem);
            LocalCommands["POCToggleShowAllYMarkers"].CommandUIControls.Remove(displayYMarkersToolStripMenuItem);
            LocalCommands["POCToggleYLinkZoomAll"].CommandUIControls.Remove(linkYZoomingToolStripMenuItem);
            LocalCommands["POCToggleScopeMode"].CommandUIControls.Remove(oscilloscopeModeToolStripMenuItem);
            LocalCommands["POCToggleLRSyncing"].CommandUIControls.Remove(synchronizeLRMarkersToolStripMenuItem);
            LocalCommands["POCToggleCTISyncing"].CommandUIControls.Remove(synchronizeCenterMarkerToolStripMenuItem);

            CommandManagement.CommandManager.Get().Commands["POCMaximizeSelf"].CommandUIControls.Remove(maximizeHorizontallyToolStripMenuItem);
            CommandManagement.CommandManager.Get().Commands["POCEqualSizeSelf"].CommandUIControls.Remove(equalSizeHorizontallyToolStripMenuItem);

            CommandManagement.CommandManager.Get().Commands["ZoomInTime"].CommandUIControls.Remove(timeZoomPanControls1.buttonZoomIn);
            CommandManagement.CommandManager.Get().Commands["ZoomOutTime"].CommandUIControls.Remove(timeZoomPanControls1.buttonZoomOut);

            foreach (PipelineOutputBase PO in POList)
            {
                LocalCommands["POMaximizeBand"].CommandUIControls.Remove(PO.POMaximizeButton);
                LocalCommands["POShowYMarkers"].CommandUIControls.Remove(PO.POShowYMarkersButton);
                LocalCommands["POGetYMarkers"].CommandUIControls.Remove(PO.POGetYMarkersButton);
                LocalCommands["POYLinkZoom"].CommandUIControls.Remove(PO.POYLinkZoomButton);
            }
        }

        protected override void HandleCommandExecute(object sender, CommandManagement.Command cmd)
        {
            base.HandleCommandExecute(sender, cmd);
        }

        protected override void HandleCommandUpdate(object sender, CommandManagement.Command cmd)
        {
            base.HandleCommandUpdate(sender, cmd);
        }

        /// <summary>
        /// Can be called more than once. Events are rewired without duplication, bands are rebuilt
        /// from POList, and menus that already exist are kept.
        /// </summary>
        public override void PrepForRun()
        {
            // This reassigns the axis before base.PrepForRun, which may rely on TimeAxis being
            // set.
            TimeAxis = timeAxis1; // lame
            base.PrepForRun();

            TimeAxis.PrepForRun();

            // Bands must be rebuilt before the events are wired and FinalBandsPrep runs, because
            // both walk BandListArea.BandControls.
            MakeAllDrawingBands();

            WireInEvents();
            FinalBandsPrep();

            // Position, zoom and LR markers are synced on every run. CTI sync stays opt-in through
            // POCToggleCTISyncing.
            TimeAxis.SynchToProperty(SynchManager.ESynchProperty.eSPTimeAxisPosition);
            TimeAxis.SynchToProperty(SynchManager.ESynchProperty.eSPTimeAxisZoom);
            TimeAxis.SynchToProperty(SynchManager.ESynchProperty.eSPLRMarkers);

            // Reapplies the saved link-all-Y preference. The toggle links all bands only if at
            // least one band is currently unlinked, so after a fresh rebuild it ends up linking
            // them.
            if (Base.AppPrefs.Get().Prefs.SynchAllYZoom == true)
                this.POCToggleYLinkZoomAllExecute(this as System.Object);

            // The first band gets keyboard focus and becomes the target of the per-band commands.
            // With no bands, FocusPO is left unchanged.
            if (POList.Count > 0)
            {
                ActiveControl = POList[0];
                FocusPO = POList[0];
            }
        }

        /// <summary>
        /// Sets each band's Y zoom factor to 1.0. Controls that are not PipelineOutputBase, and
        /// bands without a Y axis, are skipped.
        /// </summary>
        public override void ZoomAllBandsFullOutY()
        {
            for (int i = 0; i < BandListArea.BandControls.Count; i++)
            {
                if (BandListArea.BandControls[i] is PipelineOutputBase)
                {
                    PipelineOutputBase PO = BandListArea.BandControls[i] as PipelineOutputBase;
                    if (PO.BandYAxis != null)
                        PO.BandYAxis.SetZoomFactor(1.0, false, false, true);
                }
            }
        }

        /// <summary>
        /// Lets the base act first, then asks the band list to size all bands equally. With no band
        /// list only the base action happens.
        /// </summary>
        public override void POCFitAllPlotsExecute(object sender)
        {
            base.POCFitAllPlotsExecute(sender);

            if (BandListArea == null)
                return;

            BandListArea.EqualSize();
        }

        protected override void POCFitAllPlotsUpdate(object sender, CommandManagement.Command cmd)
        {
            cmd.Enabled = true;
        }

        /// <summary>
        /// Gives the focused band the band area and clears FitAllPlots. With no focused band
        /// nothing changes.
        /// </summary>
        protected override void POMaximizeBandExecute(object sender)
        {
            if (FocusPO == null)
                return;

            BandListArea.MaximizeBand(FocusPO);
            FitAllPlots = false;
        }

        protected override void POMaximizeBandUpdate(object sender, CommandManagement.Command cmd)
        {
            cmd.Enabled = true;
        }

        /// <summary>
        /// Toggles between both markers and none. Any other ShowMarkers state counts as not shown,
        /// so the next toggle switches to both.
        /// </summary>
        protected override void POShowYMarkersExecute(object sender)
        {
            if (FocusPO.BandYAxis == null)
                return;

            SampleValueAxis v = FocusPO.BandYAxis;
            if (v.ShowMarkers == EShowYMarkers.eShowBoth)
                v.ShowMarkers = EShowYMarkers.eShowNone;
            else
                v.ShowMarkers = EShowYMarkers.eShowBoth;
        }

        protected override void POShowYMarkersUpdate(object sender, CommandManagement.Command cmd)
        {
            HandleCheckButtonUpdate(sender, cmd, UpdateShowMarkersCheckState);
        }

        /// <summary>
        /// HandleCheckButtonUpdate calls this with the band that owns the clicked menu item, so
        /// each band's menu reflects its own marker state.
        /// </summary>
        void UpdateShowMarkersCheckState(CommandManagement.Command cmd, System.Windows.Forms.ToolStripMenuItem mi, PipelineOutputBase po)
        {
            mi.Checked = po.BandYAxis.ShowMarkers == EShowYMarkers.eShowBoth;
            // For an indirect command, the main command's check state follows only the focused
            // band.
            if (po == FocusPO && cmd.Indirect)
                cmd.MainCommand.Checked = mi.Checked;
        }

        protected override void POGetYMarkersExecute(object sender)
        {
            if (FocusPO.BandYAxis == null)
                return;

            SampleValueAxis v = FocusPO.BandYAxis;
            v.GetMarkersInView();
            v.UpdateMarkers();
        }

        protected override void POGetYMarkersUpdate(object sender, CommandManagement.Command cmd)
        {
            cmd.Enabled = true;
        }

        /// <summary>
        /// Signature shared by the check-state callbacks passed to HandleCheckButtonUpdate.
        /// </summary>
        private delegate void UpdateCheckState(CommandManagement.Command cmd, System.Windows.Forms.ToolStripMenuItem mi, PipelineOutputBase po);

        /// <summary>
        /// Finds the band whose split-button menu or Y-axis menu owns the clicked item, then
        /// updates the check state for that band only. Senders that are not menu items only get
        /// enabled.
        /// </summary>
        void HandleCheckButtonUpdate(object sender, CommandManagement.Command cmd, UpdateCheckState whoToCall)
        {
            cmd.Enabled = true;
            System.Windows.Forms.ToolStripMenuItem mi = sender as System.Windows.Forms.ToolStripMenuItem;
            if (mi == null)
                return;
            System.Windows.Forms.ToolStrip containedIn = mi.Owner;
            // Only POPlotCurveHWAcc bands are searched. A menu item owned by any other band type,
            // or by no band, keeps its check state.
            foreach (System.Windows.Forms.Control co in BandListArea.BandControls)
            {
                POPlotCurveHWAcc po = co as POPlotCurveHWAcc;
                if (po == null)
                    continue;
                // A menu item has one Owner, so the first band whose split-button menu or Y-axis
                // menu matches is the only one updated.
                if ((po.SplitButtonContextMenu == containedIn) ||
                    (po.BandYAxis.ContextMenuStrip == containedIn))
                {
                    whoToCall(cmd, mi, po);
                    return;
                }
            }
        }

        protected override void POYLinkZoomExecute(object sender)
        {
            // Toggles Y-zoom linking for the focused band alone.
            if (SynchManager.Get().IsSunkToProperty(FocusPO.BandYAxis, SynchManager.ESynchProperty.eSPYaxisZoom))
                FocusPO.BandYAxis.UnsynchFromProperty(SynchManager.ESynchProperty.eSPYaxisZoom);
            else
                FocusPO.BandYAxis.SynchToProperty(SynchManager.ESynchProperty.eSPYaxisZoom);
        }

        protected override void POYLinkZoomUpdate(object sender, CommandManagement.Command cmd)
        {
            HandleCheckButtonUpdate(sender, cmd, UpdateYLinkZoomCheckState);
        }

        void UpdateYLinkZoomCheckState(CommandManagement.Command cmd, System.Windows.Forms.ToolStripMenuItem mi, PipelineOutputBase po)
        {
            // Checked means the band's Y axis is currently synced to the shared Y-zoom property.
            mi.Checked = SynchManager.Get().IsSunkToProperty(po.BandYAxis, SynchManager.ESynchProperty.eSPYaxisZoom);
            if (po == FocusPO && cmd.Indirect)
                cmd.MainCommand.Checked = mi.Checked;
        }

        /// <summary>
        /// Restoring all bands does the same as fitting all plots, including the equal sizing.
        /// </summary>
        protected override void POCRestoreAllBandsExecute(object sender)
        {
            POCFitAllPlotsExecute(sender);
        }

        protected override void POCRestoreAllBandsUpdate(object sender, CommandManagement.Command cmd)
        {
            cmd.Enabled = true;
        }

        protected override void POCToggleShowAllYMarkersExecute(object sender)
        {
            // If any band hides its markers, markers are shown on all bands. Only when every band
            // already shows them are they hidden on all. Bands without a Y axis are skipped.
            bool Show = false;
            // With three bands where one hides its markers, Show becomes true and all three switch
            // to both markers.
            foreach (PipelineOutputBase po in POList)
                if (po.BandYAxis != null && po.BandYAxis.ShowMarkers == EShowYMarkers.eShowNone)
                    Show = true;
            foreach (PipelineOutputBase po in POList)
                if (po.BandYAxis != null)
                    po.BandYAxis.ShowMarkers = Show ? EShowYMarkers.eShowBoth : EShowYMarkers.eShowNone;
        }

        protected override void POCToggleShowAllYMarkersUpdate(object sender, CommandManagement.Command cmd)
        {
            cmd.Enabled = true;
        }

        protected override void POCToggleYLinkZoomAllExecute(object sender)
        {
            // Same rule as the marker toggle: link all bands if any is unlinked, otherwise unlink
            // all. The result is stored as the preference that PrepForRun reapplies.
            bool Show = false;
            foreach (PipelineOutputBase po in POList)
                if (po.BandYAxis != null && SynchManager.Get().IsSunkToProperty(po.BandYAxis, SynchManager.ESynchProperty.eSPYaxisZoom) == false)
                    Show = true;
            foreach (PipelineOutputBase po in POList)
                if (po.BandYAxis != null)
                {
                    if (Show == true)
                        po.BandYAxis.SynchToProperty(SynchManager.ESynchProperty.eSPYaxisZoom);
                    else
                        po.BandYAxis.UnsynchFromProperty(SynchManager.ESynchProperty.eSPYaxisZoom);
                }

            // Saved even when no band has a Y axis, in which case false is stored.
            Base.AppPrefs.Get().Prefs.SynchAllYZoom = Show;
        }

        protected override void POCToggleYLinkZoomAllUpdate(object sender, CommandManagement.Command cmd)
        {
            // The command shows as checked only when every band with a Y axis is linked. With no
            // such bands it stays checked.
            bool On = true;
            foreach (PipelineOutputBase po in POList)
                if (po.BandYAxis != null && SynchManager.Get().IsSunkToProperty(po.BandYAxis, SynchManager.ESynchProperty.eSPYaxisZoom) == false)
                    On = false;
            cmd.Enabled = true;
            cmd.Checked = On;
        }

        protected override void POCToggleCollapseLeftAreaExecute(object sender)
        {
            base.POCToggleCollapseLeftAreaExecute(sender);

            // CollapseLeftArea is read after the base call, so the label and icon follow the state
            // the base left.
            if (CollapseLeftArea)
            {
                splitButton1.Text = "Opt";
                buttonExpandCollapse.Image = DF.Properties.Resources.chevron_expand;
            }
            else
            {
                splitButton1.Text = "Global Options";
                buttonExpandCollapse.Image = DF.Properties.Resources.chevron_collapse;
            }

            // Collapsing shrinks the left strip and its children by 115 px, and expanding adds the
            // same back, so the two must alternate. The axis layout is redone because the strip
            // width changed.
            int Width = CollapseLeftArea ? -115 : +115;
            // From the initial sizes, collapsing takes the readout panel from 167 to 52, the split
            // button from 138 to 23, the button x from 147 to 32 and the panel from 170 to 55.
            markerReadoutPanel1.Width = markerReadoutPanel1.Width + Width;
            splitButton1.Width = splitButton1.Width + Width;
            buttonExpandCollapse.Location = new System.Drawing.Point(buttonExpandCollapse.Location.X + Width, buttonExpandCollapse.Location.Y);
            panel1.Width = panel1.Width + Width;
            timeAxis1.DoLayout();

            // Each band gets the same collapse state so its own left area matches the top strip.
            foreach (PipelineOutputBase po in POList)
                po.SetCollapseLeftArea(CollapseLeftArea);
        }

        protected override void POCToggleCollapseLeftAreaUpdate(object sender, CommandManagement.Command cmd)
        {
            cmd.Enabled = true;
        }

        /// <summary>
        /// Toggles LR marker sync on this axis. PrepForRun turns it back on at the next run.
        /// </summary>
        protected override void POCToggleLRSyncingExecute(object sender)
        {
            if (SynchManager.Get().IsSunkToProperty(TimeAxis, SynchManager.ESynchProperty.eSPLRMarkers))
                TimeAxis.UnsynchFromProperty(SynchManager.ESynchProperty.eSPLRMarkers);
            else
                TimeAxis.SynchToProperty(SynchManager.ESynchProperty.eSPLRMarkers);
        }

        protected override void POCToggleLRSyncingUpdate(object sender, CommandManagement.Command cmd)
        {
            cmd.Enabled = true;
            cmd.Checked = SynchManager.Get().IsSunkToProperty(TimeAxis, SynchManager.ESynchProperty.eSPLRMarkers);
        }

        protected override void POCToggleCTISyncingExecute(object sender)
        {
            if (SynchManager.Get().IsSunkToProperty(TimeAxis, SynchManager.ESynchProperty.eSPCTIMarker))
                TimeAxis.UnsynchFromProperty(SynchManager.ESynchProperty.eSPCTIMarker);
            else
            {
                // Turning CTI sync on isn't checked here. POCToggleCTISyncingUpdate disables the
                // command while position or zoom sync is off.
                TimeAxis.SynchToProperty(SynchManager.ESynchProperty.eSPCTIMarker);
            }
        }

        protected override void POCToggleCTISyncingUpdate(object sender, CommandManagement.Command cmd)
        {
            // CTI sync can only be toggled while both time position and zoom are synced.
            bool EnableToogle =
                SynchManager.Get().IsSunkToProperty(TimeAxis, SynchManager.ESynchProperty.eSPTimeAxisPosition) &&
                SynchManager.Get().IsSunkToProperty(TimeAxis, SynchManager.ESynchProperty.eSPTimeAxisZoom);
            cmd.Enabled = EnableToogle;

            cmd.Checked = SynchManager.Get().IsSunkToProperty(TimeAxis, SynchManager.ESynchProperty.eSPCTIMarker);
        }

        void UpdateCTISynch()
        {
            bool EnableToogle =
                SynchManager.Get().IsSunkToProperty(TimeAxis, SynchManager.ESynchProperty.eSPTimeAxisPosition) &&
                SynchManager.Get().IsSunkToProperty(TimeAxis, SynchManager.ESynchProperty.eSPTimeAxisZoom);
            // Drops CTI sync once position or zoom sync is lost, keeping the rule enforced by
            // POCToggleCTISyncingUpdate.
            if ((EnableToogle == false) && SynchManager.Get().IsSunkToProperty(TimeAxis, SynchManager.ESynchProperty.eSPCTIMarker))
                TimeAxis.UnsynchFromProperty(SynchManager.ESynchProperty.eSPCTIMarker);
        }

        /// <summary>
        /// Flips scope mode on the axis. POCToggleScopeModeUpdate reads the same property for the
        /// check mark.
        /// </summary>
        protected override void POCToggleToggleScopeModeExecute(object sender)
        {
            TimeAxis.ScopeMode = !TimeAxis.ScopeMode;
        }

        protected override void POCToggleScopeModeUpdate(object sender, CommandManagement.Command cmd)
        {
            cmd.Enabled = true;
            cmd.Checked = TimeAxis.ScopeMode;
        }

        /// <summary>
        /// Layout is suspended on both this control and the band list during the rebuild, so
        /// everything is laid out once at the end.
        /// </summary>
        void MakeAllDrawingBands()
        {
            this.SuspendLayout();
            BandListArea.SuspendLayout();

            // The old bands are released while BandControls still holds them. Clearing first would
            // leave nothing to release.
            DoneWithOldBands();
            BandListArea.BandControls.Clear();
            TimeAxis.MarkerTailControls.Clear();

            // Each PO gets this container as parent and the shared axis, and is added to
            // BandControls in POList order.
            for (int i = 0; i < POList.Count; i++)
            {
                PipelineOutputBase PO = POList[i];
                PO.ParentPOC = this;
                PO.ThisTimeAxis = TimeAxis;
                BandListArea.BandControls.Add(PO);
                // Only bands that support marker tails are registered on the axis for tail
                // drawing.
                if (PO.SupportMarkerTails == true)
                    TimeAxis.MarkerTailControls.Add(PO.MarkerTailSurface);
            }
            // RebuildControls runs only after every band is in BandControls, before layout
            // resumes.
            BandListArea.RebuildControls();

            BandListArea.ResumeLayout();
            this.ResumeLayout();
            this.Invalidate(true);
        }

        void DoneWithOldBands()
        {
            for (int i = 0; i < BandListArea.BandControls.Count; i++)
                if (BandListArea.BandControls[i] is PipelineOutputBase)
                    ((PipelineOutputBase)BandListArea.BandControls[i]).DoneWithBand();
        }

        /// <summary>
        /// Runs after the events are wired. Each band runs FinalInit, any restored parameters are
        /// applied, and each band with a Y axis gets a context menu built from its own value range.
        /// </summary>
        void FinalBandsPrep()
        {
            for (int i = 0; i < BandListArea.BandControls.Count; i++)
                if (BandListArea.BandControls[i] is PipelineOutputBase)
                    ((PipelineOutputBase)BandListArea.BandControls[i]).FinalInit();

            // Saved parameters are applied after every band's FinalInit, so restored values are
            // not overwritten by initialization defaults.
            if (RestoredParameterStream != null)
                DeserializeParameters(RestoredParameterStream);

            foreach (var po in POList)
            {
                System.Windows.Forms.ToolStripItem[] SubItems;
                if (po.BandYAxis != null)
                {
                    // Zoom presets are 10%, 20% and 50% of the band's whole value range.
                    // ValueLevelSubmenu_Click parses the magnitude back out of the formatted text.
                    double RightMax = po.BandYAxis.WholeSampleValueRange;
                    // For a whole range of 10, the three presets are 1, 2 and 5, each formatted
                    // for the band's nominal channel.
                    string NextItem = "+/- " + po.BandYAxis.FormatValueStringFromSensor(0.1 * RightMax, po.BandYAxis.NominalOMChannel);
                    string BigItem = "+/- " + po.BandYAxis.FormatValueStringFromSensor(0.2 * RightMax, po.BandYAxis.NominalOMChannel);
                    string LargeItem = "+/- " + po.BandYAxis.FormatValueStringFromSensor(0.5 * RightMax, po.BandYAxis.NominalOMChannel);

                    SubItems = new System.Windows.Forms.ToolStripItem[3]
                    {
                        new System.Windows.Forms.ToolStripMenuItem(NextItem, null, ValueLevelSubmenu_Click),
                        new System.Windows.Forms.ToolStripMenuItem(BigItem, null, ValueLevelSubmenu_Click),
                        new System.Windows.Forms.ToolStripMenuItem(LargeItem, null, ValueLevelSubmenu_Click),
                    };
                }
                else
                {
                    SubItems = new System.Windows.Forms.ToolStripItem[3]
                    {
                        new System.Windows.Forms.ToolStripMenuItem("+/- &1 mV", null, ValueLevelSubmenu_Click),
                        new System.Windows.Forms.ToolStripMenuItem("+/- &2 mV", null, ValueLevelSubmenu_Click),
                        new System.Windows.Forms.ToolStripMenuItem("+/- &5 mV", null, ValueLevelSubmenu_Click),
                    };
                }

                // The submenu is built for every band on every call, but it is used only when a
                // new context menu is created.
                var ZoomSubmenu = new System.Windows.Forms.ToolStripMenuItem("Zoom levels", null, SubItems);
                // Each band axis gets a context menu only once. A menu that already exists is kept
                // on later runs.
                if (po.BandYAxis != null && po.BandYAxis.ContextMenu == null)
                    po.BandYAxis.ContextMenuStrip = CommandManagement.CommandManager.MakeContextMenu(LocalCommands,
                        new ToolStripEnterZoom(ValueLevelEntered_TextChangeCommitted, ValueLevelEntered_TextChangeStarting),
                        "ZoomInY",
                        "ZoomOutY",
                        "ZoomFullInY",
                        "ZoomFullOutY",
                        "ZoomAutoY",
                        ZoomSubmenu,
                        "-",
                        "POMaximizeBand",
                        "POShowYMarkers",
                        "POGetYMarkers",
                        "POYLinkZoom"
                        );
            }
        }


        public override Utilities.ObjectList GetParameters()
        {
            Utilities.ObjectList result = new Utilities.ObjectList();
            // The order here is the read order in SetParameters. New fields must be appended at
            // the end.
            result.Add(TimeAxis.ZoomFactor);
            result.Add(TimeAxis.LeftTime);
            result.Add(TimeAxis.ShowMarkers);
            result.Add(ShowGrids);
            result.Add(TimeAxis.ScopeMode);
            result.Add(TimeAxis.SampleTimeFormat);
            return result;
        }

        /// <summary>
        /// Reads the list written by GetParameters by position, after base.SetParameters has seen
        /// the same object.
        /// </summary>
        public override void SetParameters(object inTopObj)
        {
            base.SetParameters(inTopObj);
            Utilities.ObjectList Stuff = inTopObj as Utilities.ObjectList;
            var SubL = 0;
            // Zoom is applied before the left time, so the restored left edge is not moved by the
            // later zoom.
            TimeAxis.SetZoomFactor((double)Stuff[SubL++], false, TimeAxis.CTI.Time, true);
            TimeAxis.MoveTime((Utilities.SampleTime)Stuff[SubL++], false, true);
            TimeAxis.ShowMarkers = (bool)Stuff[SubL++];
            ShowGrids = (bool)Stuff[SubL++];
            TimeAxis.ScopeMode = (bool)Stuff[SubL++];
            // The time format is optional, so parameter lists saved without it still load.
            if (SubL < Stuff.Count)
                TimeAxis.SampleTimeFormat = (Utilities.SampleTime.SampleTimeDisplayFormat)(int)Stuff[SubL++];
        }

        /// <summary>
        /// Application.Idle is static and holds a reference to this handler, so detaching it here
        /// stops the application from calling back into a disposed control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            System.Windows.Forms.Application.Idle -= Application_Idle;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Child controls and menu items created in InitializeComponent. BandListArea hosts one
        /// control per band.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private TimeAxis timeAxis1;
        private BandListControl BandListArea;
        private MarkerReadoutPanel markerReadoutPanel1;
        private SplitButton splitButton1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem maximizePlotBandToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem linkYZoomingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem displayYMarkersToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem synchronizeCenterMarkerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem synchronizeLRMarkersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem oscilloscopeModeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem focusToolStripMenuItem;
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.Button buttonExpandCollapse;
        private System.Windows.Forms.Panel panel1;
        private TimeZoomPanControls timeZoomPanControls1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem maximizeHorizontallyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem equalSizeHorizontallyToolStripMenuItem;

        /// <summary>
        /// Creates and lays out the children. The top strip holds a 170 px left panel with the
        /// readout panel, split button and collapse button, and the time axis fills the rest of the
        /// strip. The band list fills the middle and the zoom/pan bar docks at the bottom. The
        /// split button's menu holds the global option items that ConnectCommands binds to
        /// commands. The initial time format comes from the saved application preference, scope
        /// mode starts on and the zoom factor starts at 0.5.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.markerReadoutPanel1 = new MarkerReadoutPanel();
            this.splitButton1 = new SplitButton();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.maximizePlotBandToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.linkYZoomingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displayYMarkersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.synchronizeCenterMarkerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.synchronizeLRMarkersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.oscilloscopeModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.focusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timeAxis1 = new TimeAxis();
            this.BandListArea = new BandListControl();
            this.panelTop = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonExpandCollapse = new System.Windows.Forms.Button();
            this.timeZoomPanControls1 = new TimeZoomPanControls();
            this.maximizeHorizontallyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.equalSizeHorizontallyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.contextMenuStrip1.SuspendLayout();
            this.panelTop.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // markerReadoutPanel1
            // 
            this.markerReadoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.markerReadoutPanel1.MainTimeAxis = null;
            this.markerReadoutPanel1.Name = "markerReadoutPanel1";
            this.markerReadoutPanel1.Size = new System.Drawing.Size(167, 30);
            this.markerReadoutPanel1.TabIndex = 5;
            // 
            // splitButton1
            // 
            this.splitButton1.ContextMenuStrip = this.contextMenuStrip1;
            this.splitButton1.Location = new System.Drawing.Point(3, 35);
            this.splitButton1.Name = "splitButton1";
            this.splitButton1.Size = new System.Drawing.Size(138, 23);
            this.splitButton1.SplitMenu = this.contextMenuStrip1;
            this.splitButton1.TabIndex = 11;
            this.splitButton1.Text = "Global Options";
            this.splitButton1.UseVisualStyleBackColor = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.maximizePlotBandToolStripMenuItem,
                this.linkYZoomingToolStripMenuItem,
                this.displayYMarkersToolStripMenuItem,
                this.toolStripSeparator2,
                this.maximizeHorizontallyToolStripMenuItem,
                this.equalSizeHorizontallyToolStripMenuItem,
                this.toolStripSeparator1,
                this.synchronizeCenterMarkerToolStripMenuItem,
                this.synchronizeLRMarkersToolStripMenuItem,
                this.oscilloscopeModeToolStripMenuItem,
                this.focusToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(217, 236);
            // 
            // maximizePlotBandToolStripMenuItem
            // 
            this.maximizePlotBandToolStripMenuItem.Image = DF.Properties.Resources.FitAllBandsBut;
            this.maximizePlotBandToolStripMenuItem.Name = "maximizePlotBandToolStripMenuItem";
            this.maximizePlotBandToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.maximizePlotBandToolStripMenuItem.Text = "Fit Plots Vertically";
            // 
            // linkYZoomingToolStripMenuItem
            // 
            this.linkYZoomingToolStripMenuItem.Image = DF.Properties.Resources.YLink;
            this.linkYZoomingToolStripMenuItem.Name = "linkYZoomingToolStripMenuItem";
            this.linkYZoomingToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.linkYZoomingToolStripMenuItem.Text = "Link Y Zooming";
            // 
            // displayYMarkersToolStripMenuItem
            // 
            this.displayYMarkersToolStripMenuItem.Image = DF.Properties.Resources.YMarkersOnOff;
            this.displayYMarkersToolStripMenuItem.Name = "displayYMarkersToolStripMenuItem";
            this.displayYMarkersToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.displayYMarkersToolStripMenuItem.Text = "Display Y Markers";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(213, 6);
            // 
            // synchronizeCenterMarkerToolStripMenuItem
            // 
            this.synchronizeCenterMarkerToolStripMenuItem.Image = DF.Properties.Resources.pocSyncCTIBut;
            this.synchronizeCenterMarkerToolStripMenuItem.Name = "synchronizeCenterMarkerToolStripMenuItem";
            this.synchronizeCenterMarkerToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.synchronizeCenterMarkerToolStripMenuItem.Text = "Synchronize Center Marker";
            // 
            // synchronizeLRMarkersToolStripMenuItem
            // 
            this.synchronizeLRMarkersToolStripMenuItem.Image = DF.Properties.Resources.pocSyncLRBut;
            this.synchronizeLRMarkersToolStripMenuItem.Name = "synchronizeLRMarkersToolStripMenuItem";
            this.synchronizeLRMarkersToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.synchronizeLRMarkersToolStripMenuItem.Text = "Synchronize L R Markers";
            // 
            // oscilloscopeModeToolStripMenuItem
            // 
            this.oscilloscopeModeToolStripMenuItem.Image = DF.Properties.Resources.pocScopeBut;
            this.oscilloscopeModeToolStripMenuItem.Name = "oscilloscopeModeToolStripMenuItem";
            this.oscilloscopeModeToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.oscilloscopeModeToolStripMenuItem.Text = "Oscilloscope Mode";
            // 
            // focusToolStripMenuItem
            // 
            this.focusToolStripMenuItem.Image = DF.Properties.Resources.Focus;
            this.focusToolStripMenuItem.Name = "focusToolStripMenuItem";
            this.focusToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.focusToolStripMenuItem.Text = "Focus";
            // 
            // timeAxis1
            // 
            this.timeAxis1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.timeAxis1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.timeAxis1.InitialVisibleTimeMs = 1000D;
            this.timeAxis1.Location = new System.Drawing.Point(170, 0);
            this.timeAxis1.LockLRDelta = false;
            this.timeAxis1.MarkerReadoutWindow = null;
            this.timeAxis1.Name = "timeAxis1";
            this.timeAxis1.PlayheadRelativePosition = 0.85D;
            this.timeAxis1.SampleTimeFormat = (Utilities.SampleTime.SampleTimeDisplayFormat)Base.AppPrefs.Get().Prefs.SampleTimeFormat;
            this.timeAxis1.ScopeMode = true;
            this.timeAxis1.Size = new System.Drawing.Size(637, 61);
            this.timeAxis1.TabIndex = 1;
            this.timeAxis1.TimeImagerInfo = null;
            this.timeAxis1.TimeSB = null;
            this.timeAxis1.TimeZoomControl = null;
            this.timeAxis1.ZoomFactor = 0.5D;
            // 
            // BandListArea
            // 
            this.BandListArea.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.BandListArea.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BandListArea.Location = new System.Drawing.Point(0, 61);
            this.BandListArea.Name = "BandListArea";
            this.BandListArea.Size = new System.Drawing.Size(807, 376);
            this.BandListArea.TabIndex = 3;
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.timeAxis1);
            this.panelTop.Controls.Add(this.panel1);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(807, 61);
            this.panelTop.TabIndex = 9;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonExpandCollapse);
            this.panel1.Controls.Add(this.markerReadoutPanel1);
            this.panel1.Controls.Add(this.splitButton1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(170, 61);
            this.panel1.TabIndex = 13;
            // 
            // buttonExpandCollapse
            // 
            this.buttonExpandCollapse.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonExpandCollapse.Image = DF.Properties.Resources.chevron_collapse;
            this.buttonExpandCollapse.Location = new System.Drawing.Point(147, 35);
            this.buttonExpandCollapse.Name = "buttonExpandCollapse";
            this.buttonExpandCollapse.Size = new System.Drawing.Size(23, 23);
            this.buttonExpandCollapse.TabIndex = 12;
            this.buttonExpandCollapse.UseVisualStyleBackColor = true;
            // 
            // timeZoomPanControls1
            // 
            this.timeZoomPanControls1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.timeZoomPanControls1.Location = new System.Drawing.Point(0, 437);
            this.timeZoomPanControls1.Name = "timeZoomPanControls1";
            this.timeZoomPanControls1.Size = new System.Drawing.Size(807, 22);
            this.timeZoomPanControls1.TabIndex = 0;
            // 
            // maximizeHorizontallyToolStripMenuItem
            // 
            this.maximizeHorizontallyToolStripMenuItem.Name = "maximizeHorizontallyToolStripMenuItem";
            this.maximizeHorizontallyToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.maximizeHorizontallyToolStripMenuItem.Text = "Maximize Horizontally";
            // 
            // equalSizeHorizontallyToolStripMenuItem
            // 
            this.equalSizeHorizontallyToolStripMenuItem.Name = "equalSizeHorizontallyToolStripMenuItem";
            this.equalSizeHorizontallyToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.equalSizeHorizontallyToolStripMenuItem.Text = "Equal Size Horizontally";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(213, 6);
            // 
            // ScrollingPOC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.Controls.Add(this.BandListArea);
            this.Controls.Add(this.timeZoomPanControls1);
            this.Controls.Add(this.panelTop);
            this.Name = ksScrollingPOC;
            this.Size = new System.Drawing.Size(807, 459);
            this.contextMenuStrip1.ResumeLayout(false);
            this.panelTop.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
