/*
 * Shows a pipeline configuration collection in a user control and lets the user edit it: an upper
 * grid is bound to its sensors, a lower grid to the input-block channels of the selected sensor,
 * and a side panel adds or removes sensors and channels and hosts a filter's parameter UI. LoadPCC
 * must be called before any button or grid event that reads PCC. Grid selection, cell and edit
 * events reload the channel grid and filter panel for the selected sensor. Button handlers change
 * the collection through its own methods, rebuild both grids and set Dirty, while button
 * enablement is recomputed on each Application.Idle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DF;
using Base;
using Utilities;
using System.Drawing.Drawing2D;

namespace UIHelpers
{
    /// <summary>
    /// SimpleConfigurationGrid provides a cost-effective and simple way to view the configuration of a DataFlow pipeline. It uses a grid to show the configured sensors and another grid to view the configuration of the channels controlled by those sensors.  Editing of configuration is limited based on the AllowConfigEditing property.
    /// </summary>
    /// <remarks>This control is layed out so as to accommodate the possibility that all sensors are filters, in which case the left panel is rather empty.  If some (non-filter) sensors exist the left panel will not be as empty.  The other reason for the layout as is is to accommodate a plug-in host panel that UI plug-ins can use to display configuration UI if both are in the control's panel areas.
    /// </remarks>
    public class SimpleConfigurationGrid : UserControl, IParameterizedBlockUIHost
    {
        #region Private fields

        private DF.TestDefinitionBase mOwnerTest;
        /// <summary>
        /// The collection on display. Only LoadPCC sets it, and every handler that reaches PCC
        /// assumes it has been set.
        /// </summary>
        private PipelineConfigurationCollection mPCC;
        /// <summary>
        /// When null, LoadSensorGrid offers the plug-in manager's whole filter list in the
        /// FilterForAll column; otherwise it offers this list.
        /// </summary>
        private StringList mApprovedFilterList;
        /// <summary>
        /// The sensor instance the Add button puts into the collection. It is replaced whenever the
        /// sensor-type combo box changes selection, and again by LoadPCC.
        /// </summary>
        private SensorBase mSensorToAdd;
        /// <summary>
        /// Holds the selected sensor's name as it was when its row was selected.
        /// sensorListBindingSource_CurrentItemChanged compares it with the edited name, so
        /// RenameSensor can be given the old name.
        /// </summary>
        private string mCurrentSensorName = "";
        /// <summary>
        /// Indicates this control has changed its content such that the owner might want to issue a save;
        /// </summary>
        private bool mDirty;
        /// <summary>
        /// Only LoadSensorGrid reads this. False makes the FilterForAll column read-only, and
        /// nothing here sets the column back to editable.
        /// </summary>
        private bool mAllowFilterEdit = true;
        private bool mAllowConfigEditing = true;
        /// <summary>
        /// The constructor overwrites this with the designer width of editingPanel (233) before
        /// DoLayout reads it.
        /// </summary>
        int mEditingPanelWidth = 42;

        #endregion Private fields
        #region Public properties

        public TestDefinitionBase OwnerTest
        {
            get { return mOwnerTest; }
            set { mOwnerTest = value; }
        }
        /// <summary>
        /// The sensors are on this collection.  You cannot change the content of the collection since this only sets the display at Load with provided collection, that is specifically what was requested of the collection. To change the collection you would need to setup a new sensor to fliter etc. A facility not currently supported.
        /// </summary>
        public PipelineConfigurationCollection PCC
        {
            get { return mPCC; }
        }
        /// <summary>
        /// Receives status of controls content and indicates if it needs to be saved to Pipeline definitions.
        /// </summary>
        public bool Dirty
        {
            get { return mDirty; }
            set { mDirty = value; }
        }
        /// <summary>
        /// Panel to host auxiliary UI
        /// </summary>
        public Panel HostPanel
        {
            get { return this.auxPanel; }
        }
        public Panel FilterPanel
        {
            get { return this.auxPanel; }
        }

        public StringList ApprovedFilterList
        {
            get { return mApprovedFilterList; }
            set { mApprovedFilterList = value; }
        }
        public SensorBase SensorToAdd
        {
            get { return mSensorToAdd; }
            set { mSensorToAdd = value; }
        }
        public bool AllowFilterEdit
        {
            get { return mAllowFilterEdit; }
            set { mAllowFilterEdit = value; }
        }
        public bool AllowConfigEditing
        {
            get { return mAllowConfigEditing; }
            set
            {
                // Setting the property runs DoLayout, so the editing panel is shown or removed at
                // once rather than at the next load.
                mAllowConfigEditing = value;
                DoLayout();
            }
        }
        public bool IsOneSensorSelected
        {
            // The sensor grid has MultiSelect off and full-row selection, so this is true whenever
            // a row is selected and false when none is.
            get { return dataGridView1.SelectedRows.Count == 1; }
        }
        public SensorBase SelectedSensor
        {
            get
            {
                // Returns the binding source's current item rather than the selected row.
                // dataGridView1_SelectionChanged keeps the two in step.
                if (IsOneSensorSelected)
                    return this.sensorListBindingSource.Current as SensorBase;
                else
                    return null;
            }
        }
        public string CurrentSensorName
        {
            get { return mCurrentSensorName; }
            set { mCurrentSensorName = value; }
        }
        #endregion Public properties
        #region Constructors
        /// <summary>
        /// Basic constructor.
        /// </summary>
        public SimpleConfigurationGrid()
        {
            InitializeComponent();
            {
                // The width is captured while the panel is still in place, so DoLayout can offset
                // the grids by the same amount after the panel has been removed and added again.
                mEditingPanelWidth = editingPanel.Width;

                // when the user/developer has access to editing, these are the top level fixed events
                this.sensorTypeComboBox.Items.Clear();

                // These grid and button events stay hooked for the life of the control. They all
                // assume LoadPCC has supplied a collection before the user can act.
                dataGridView1.DataError += new DataGridViewDataErrorEventHandler(dataGridView1_DataError);
                dataGridView1.SelectionChanged += new EventHandler(dataGridView1_SelectionChanged);
                dataGridView1.CellEnter += new DataGridViewCellEventHandler(dataGridView1_CellEnter);
                dataGridView1.CellEndEdit += new DataGridViewCellEventHandler(dataGridView1_CellEndEdit);
                dataGridView1.EditingControlShowing +=
        new DataGridViewEditingControlShowingEventHandler(dataGridView1_EditingControlShowing);
                dataGridView1.RowPrePaint += new DataGridViewRowPrePaintEventHandler(dataGridView1_RowPrePaint);
                // these are at Load time.

                this.sensorListBindingSource.CurrentItemChanged += new EventHandler(this.sensorListBindingSource_CurrentItemChanged);
                this.sensorTypeComboBox.SelectedIndexChanged += new EventHandler(sensorTypeComboBox_SelectedIndexChanged);
                this.removeSensorButton.Click += new EventHandler(removeSensorButton_Click);
                this.addSensorButton.Click += new EventHandler(addSensorButton_Click);
                this.addChannelButton.Click += new EventHandler(addChannelButton_Click);
                this.removeChannelButton.Click += new EventHandler(removeChannelButton_Click);

                // Application.Idle is a static event, so Dispose removes this handler again.
                Application.Idle += new EventHandler(Application_Idle);
            }
            this.ColorFamilyAsString.DataSource = null; // Trigger the set
            // These colors are the only choices in the color column. For a
            // DataGridViewComboBoxColumn, a sensor value that is missing from the list raises the
            // grid's DataError event.
            this.ColorFamilyAsString.DataSource = Utilities.Utilities.GetStandardColorsList();
            // At construction AllowConfigEditing is true and InitializeComponent has already added
            // editingPanel. This call therefore only enables the panel and leaves gridsPanel at
            // its designer position.
            DoLayout();
        }
        #endregion Constructors
        /// <summary>
        /// Client form may use this to warn of possible information loss
        /// </summary>
        public void SetDirty()
        {
            Dirty = true;
        }

        /// <summary>
        /// Places the two panels side by side or shows the grids alone. With a panel width of 233,
        /// re-adding the panel moves the grids to x = 234 and makes them the client width minus
        /// 233. Removing the panel moves the grids to the panel's own location (0, 7) at full
        /// client width.
        /// </summary>
        private void DoLayout()
        {
            if (AllowConfigEditing)
            {
                // The guard keeps a repeated true from shifting and narrowing the grids a second
                // time.
                if (!this.Controls.Contains(this.editingPanel))
                {
                    this.Controls.Add(this.editingPanel);
                    this.gridsPanel.SuspendLayout();
                    this.gridsPanel.Location = new Point(mEditingPanelWidth + 1, gridsPanel.Location.Y);
                    this.gridsPanel.Width = this.ClientRectangle.Width - mEditingPanelWidth;
                    this.gridsPanel.ResumeLayout();
                }
                this.editingPanel.Enabled = true;
            }
            else
            {
                // The panel is disabled as well as removed, so its buttons cannot fire while it is
                // detached.
                this.Controls.Remove(this.editingPanel);
                this.gridsPanel.SuspendLayout();
                this.gridsPanel.Location = this.editingPanel.Location;
                this.gridsPanel.Width = this.ClientRectangle.Width;
                this.gridsPanel.ResumeLayout();
                this.editingPanel.Enabled = false;
            }
            
        }
        /// <summary>
        /// This is called to reduce the columns created at design time in dataGridView1 when a model needs access to this but has different display property requests. Eventually we might be able to set this up to automatically understand the context we are in and adjust but for now there is no such concept in DataFlow.
        /// </summary>
        /// <param name="inNames">The only property names desired panel.</param>
        public void SetSensorGridDataPropertyNames(string[] inNames)
        {
            // Column names are collected first and removed after the loop, because removing a
            // column while enumerating Columns would change the collection being enumerated.
            StringList removeList = new StringList();
            foreach (DataGridViewColumn column in this.dataGridView1.Columns)
            {
                bool foundMatch = false;
                foreach (string item in inNames)
                {
                    // Matching is by substring, not equality. For example, {"Name"} keeps
                    // UserAssignedName, SSName and FilterForAll (bound to "FilterForAllName") and
                    // removes Units and the rest. An empty array removes every column.
                    if (column.DataPropertyName.Contains(item))
                    {
                        foundMatch = true;
                        break;
                    }
                }
                if (!foundMatch)
                    removeList.Add(column.Name);
            }
            foreach (string item in removeList)
                this.dataGridView1.Columns.Remove(item);
        }
        public void LoadPCC(PipelineConfigurationCollection inPCC)
        {
            mPCC = inPCC;
            // A newly loaded collection starts with nothing to save.
            this.Dirty = false;

            // Clearing DataSource before assigning makes the combo box rebuild its items from the
            // new list.
            sensorTypeComboBox.DataSource = null;
            sensorTypeComboBox.DataSource = PlugInManager.Get().GetSensorListAsStrings();
            if (sensorTypeComboBox.Items.Count>0)
                sensorTypeComboBox.SelectedIndex = 0;
            // Make add NEW a sensor default
            SensorToAdd = (SensorBase)PlugInManager.Get().SnapInSensorList[0].Instance;
            // After this, the name box shows the first snap-in sensor's UserAssignedName, whereas
            // a later change of type shows the chosen sensor's Name instead.
            SetNameBox();
            // Fill out UI grids
            UpdateUIFromPCC();
        }
        private void SetNameBox()
        {
            this.nameTextBox.Text = this.SensorToAdd.UserAssignedName;
        }
        /// <summary>
        /// Fills the subsystem combo box in two passes. Subsystems whose ChannelType is the enum's
        /// zero value come first, in list order, followed by all the others in list order.
        /// </summary>
        private void FillSubsystemSelector()
        {
            inputSubsystemComboBox.Items.Clear();
            foreach (InputSubsystemBase item in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {   // this puts those which support all Signals like Wires and EMGs at the top of the list
                if (item.ChannelType == (EDFChannelDataType)0)
                    this.inputSubsystemComboBox.Items.Add(item.Name);
            }
            foreach (InputSubsystemBase item in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {   // this puts in the rest 
                if (item.ChannelType != (EDFChannelDataType)0)
                    this.inputSubsystemComboBox.Items.Add(item.Name);
            }
            // Selects the first entry, which is one of the zero-type subsystems when any exist.
            inputSubsystemComboBox.SelectedIndex = 0;
        }
        /// <summary>
        /// Commits any edit pending on the current item of each binding source to its bound sensor
        /// or channel object. An owner should call this before saving the collection.
        /// </summary>
        public void SaveUIToPCC()
        {
            this.sensorListBindingSource.EndEdit();
            this.inputBlockChannelBindingSource.EndEdit();
        }
        #region UpdateUIFromPCC()
        /// <summary>
        /// User changed PCC contents and somebody wants us to show it.
        /// </summary>
        protected void UpdateUIFromPCC()
        {
            int count = 0;
            // References are refreshed before counting, so the totals match what the grids will
            // show.
            PCC.RefreshSensorRefs();
            foreach (SensorBase item in PCC.Sensors)
            {
                // The channel total is the sum of owned descriptions across sensors. For example,
                // sensors owning 2 and 3 descriptions show "5".
                count += item.OwnedCDPDs.Count;
            }
            this.channelCountLabel.Text = "" + count;
            this.sensorCountLabel.Text = "" + PCC.Sensors.Count;
            // Fill out UI grids
            LoadSensorGrid();
            // The channel grid is filled after the sensor grid, because it reads the selection
            // that the sensor-grid rebind restores.
            LoadChannelGrid();
        }
        #endregion UpdateUIFromPCC()
        #region LoadSensorGrid()
        protected void LoadSensorGrid()
        {
            // The selected sensor is captured before the binding source is rebound, because
            // changing its DataSource resets the current position.
            SensorBase currentSensor = SelectedSensor;
            this.PCC.RefreshSensorRefs();
            // Setting the grid's source to null first forces the grid to rebind to the possibly
            // changed sensor list, so that each column reads its property from the sensors now
            // listed.
            sensorListBindingSource.DataSource = PCC.Sensors;
            dataGridView1.DataSource = null;
            dataGridView1.DataSource = sensorListBindingSource;

            // The filter choices are reset on every load, so a changed ApprovedFilterList takes
            // effect at the next load.
            FilterForAll.DataSource = null;
            if (ApprovedFilterList == null)
                FilterForAll.DataSource = PlugInManager.Get().GetFilterListAsStrings();
            else
                FilterForAll.DataSource = ApprovedFilterList;
            // Reselects the previously selected sensor by object, which still works after rows
            // have been added or removed ahead of it.
            if (currentSensor != null)
                sensorListBindingSource.Position = sensorListBindingSource.IndexOf(currentSensor);
            if (!AllowFilterEdit)
                FilterForAll.ReadOnly = true;
            // Columns are sized to the newly bound content.
            dataGridView1.AutoResizeColumns();
        }
        #endregion LoadSensorGrid()
        #region dataGridView1_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        // Set colors by paint time
        private void dataGridView1_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            // Runs for each row as it paints, so a change to a sensor's ColorFamily shows on the
            // next repaint without rebinding.
            DataGridViewRow row = dataGridView1.Rows[e.RowIndex];
            row.DefaultCellStyle.BackColor = (row.DataBoundItem as SensorBase).ColorFamily;
        }

        #endregion dataGridView1_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        #region dataGridView1_DataError(object sender, DataGridViewDataErrorEventArgs e)
        /// <summary>
        /// Handle errors in editing the display of double values in the gris.  This error occurs in the UIConfiguration grid when scaling factors are set.  Normally, CalGain and CalOffset are inactive.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void dataGridView1_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // this is such a common part of working with pipeline, we don't need to drag the user to our crazy rabbit hole.
            if (e.Context == (DataGridViewDataErrorContexts.Formatting | DataGridViewDataErrorContexts.Display))
                e.ThrowException = false;
            else
            {
                // Only a context of exactly Formatting combined with Display is silenced. Any
                // other context, such as committing an unparsable number, shows this message with
                // one-based positions, so RowIndex 0 and ColumnIndex 3 read "(1, 4)".
                Sysout.Get().DisplayUserMessage(EMessageSeverity.ERROR, EDUMOptions.eStandard,
                    "Error in channel configuration at (row, col) (" + (e.RowIndex + 1) + ", " +
                        (e.ColumnIndex + 1) + ") '" + dataGridView1.Columns[e.ColumnIndex].HeaderText
                        + "'\n" + e.Exception.Message + "\nYou must correct this error before moving on",
                        "Data error in current grid cell");
            }
        }

        #endregion dataGridView1_DataError(object sender, DataGridViewDataErrorEventArgs e)
        #region sensorTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        void sensorTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the DataSource in LoadPCC raises this event with no selected item, and that
            // case is skipped here.
            if (sensorTypeComboBox.SelectedItem == null)
                return;

            // The sensor comes from the plug-in manager by the displayed type string. The
            // subsystem choices and the name box then follow the new sensor.
            SensorToAdd = PlugInManager.Get().FindSensor(this.sensorTypeComboBox.SelectedItem.ToString());
            LoadMatchingSubsystemList();
            this.nameTextBox.Text = SensorToAdd.Name;
        }
        /// <summary>
        /// Limits the subsystem choices to those the chosen sensor reports as matching it.
        /// </summary>
        private void LoadMatchingSubsystemList()
        {
            inputSubsystemComboBox.DataSource = null;
            inputSubsystemComboBox.DataSource = SensorToAdd.GetMatchingSubsystemList();
        }

        #endregion sensorTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        #region addSensorButton_Click(object sender, EventArgs e)
        private void addSensorButton_Click(object sender, EventArgs e)
        {
            string subsystemName = inputSubsystemComboBox.SelectedItem.ToString();
            // Sensors with a fixed channel count use NumChannels, and the text box is ignored for
            // them.
            int channelCount = SensorToAdd.NumChannels;
            Control helpMeDisplayError = null;
            
            if (SensorToAdd.VariableChannelCount)
            {
                try
                {
                    // The text box is recorded before parsing, so a parse failure or the maximum
                    // check below makes the catch flash it.
                    helpMeDisplayError = channelCountTextBox;
                    
                    // Text such as "abc" or a number too large for an int makes int.Parse throw. A
                    // count of 12 on a sensor whose MaxNumChannels is 8 throws the message below.
                    channelCount = int.Parse(channelCountTextBox.Text);
                    if (channelCount > SensorToAdd.MaxNumChannels)
                        throw new Exception("Maximum number of channels [ "
                            + SensorToAdd.MaxNumChannels + "] for sensor exceeded");
                    
                    // Reached only when the count is valid, so the catch does not flash the box
                    // for a later error.
                    helpMeDisplayError = null;
                }
                catch (Exception e2)
                {
                    if (helpMeDisplayError != null)
                        Sysout.FlashControl(helpMeDisplayError);
                    Sysout.Get().DisplayUserMessage(EMessageSeverity.ERROR, EDUMOptions.eStandard,
                        "Error: " + e2.Message + "\n\nYou must correct this error before moving on",
                        "Data error in creating new sensor");
                    return;
                }
            }
            // No lower bound is checked above, so an entry of "0" or "-2" becomes one channel
            // here.
            channelCount = Math.Max(channelCount, 1);
        
            try
            {
                // The sensor type's sensor is added once: a second Add would rename and add the
                // sensor already in the configuration.
                if (PCC.Sensors.Contains(SensorToAdd))
                    throw new Exception("Duplicate sensors not allowed: " + SensorToAdd.UserAssignedName + " is already configured");
                // The name typed in the box replaces the sensor's UserAssignedName before it is
                // added, so the collection files the sensor under that name.
                SensorToAdd.UserAssignedName = this.nameTextBox.Text;
                PCC.AddSensor(SensorToAdd, subsystemName, channelCount);
                sensorListBindingSource.Position = 0;
                // Rebuilds both grids and the count labels to include the new sensor.
                UpdateUIFromPCC();
                this.sensorListBindingSource.Position = PCC.Sensors.Count;
            }
            catch (Exception e2)
            {
                if (helpMeDisplayError != null)
                    Sysout.FlashControl(helpMeDisplayError);
                Sysout.Get().DisplayUserMessage(EMessageSeverity.ERROR, EDUMOptions.eStandard,
                    "Error trying to create this sensor: " + e2.Message + "\n\nCorrect the parameters and try again",
                    "Error creating new sensor");
                return;
            }
            // Only a successful add reaches this line, because both error paths return first.
            Dirty = true;
        }

        #endregion addSensorButton_Click(object sender, EventArgs e)
        #region removeSensorButton_Click(object sender, EventArgs e)
        private void removeSensorButton_Click(object sender, EventArgs e)
        {
            // Does nothing when the grid has no current sensor.
            if (sensorListBindingSource.Current != null)
            {
                SensorBase selectedSensor = this.SelectedSensor;
                // The position goes back to the first row while the removed sensor is still in
                // the list: it would otherwise point past the end of the shortened list.
                sensorListBindingSource.Position = 0;
                // The collection removes the sensor, and the refresh below rebinds the grids and
                // recounts the labels.
                PCC.RemoveSensor(selectedSensor);
                UpdateUIFromPCC();
                Dirty = true;
            }
        }

        #endregion removeSensorButton_Click(object sender, EventArgs e)
        #region dataGridView1_SelectionChanged(object sender, EventArgs e)
        // In order to handle the filter panel well we need this almost all the time we are loaded
        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            // Under Mono a row-header click selects the row without making it current: the
            // selected row is made current, as a click on one of its cells does.
            if (IsOneSensorSelected)
                sensorListBindingSource.Position = dataGridView1.SelectedRows[0].Index;
            DataGridViewRow selRow = this.dataGridView1.CurrentRow;
            // The name is recorded at selection time, so a later edit of the name cell can be
            // compared against it.
            SensorBase thisSensor = this.SelectedSensor;
            if (thisSensor != null)
                this.CurrentSensorName = thisSensor.UserAssignedName;
            else
                this.CurrentSensorName = "";
            // The channel grid and filter panel follow every selection change.
            LoadChannelGrid();
            LoadFilterPanel();
        }
        /// <summary>
        /// Entering a cell also reloads, so the lower panels stay in step when focus moves without
        /// the selection changing.
        /// </summary>
        private void dataGridView1_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            LoadChannelGrid();
            LoadFilterPanel();
        }
        /// <summary>
        /// Any finished cell edit marks the control dirty, even when the value itself is unchanged.
        /// </summary>
        private void dataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            LoadChannelGrid();
            LoadFilterPanel();
            Dirty = true;
        }
        /// <summary>
        /// BindingSource raises this event when a property of the current item changes, so the
        /// collection is renamed as soon as the name cell is committed.
        /// </summary>
        private void sensorListBindingSource_CurrentItemChanged(object sender, EventArgs e)
        {
            DataGridViewCell currentCell = this.dataGridView1.CurrentCell;

            // This relies on UserAssignedName being the first column added in InitializeComponent.
            // ColumnIndex is the position in Columns, not the display order the user can drag.
            if (currentCell != null && currentCell.ColumnIndex == 0) // User Assigned Name Column
            {
                SensorBase aSensor = this.SelectedSensor;
                // The collection is told the old name kept in CurrentSensorName together with the
                // new one.
                if (aSensor.UserAssignedName != this.CurrentSensorName)
                    PCC.RenameSensor(CurrentSensorName, aSensor.UserAssignedName, aSensor);
            }
        }

        #endregion dataGridView1_SelectionChanged(object sender, EventArgs e)
        #region dataGridView1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        /// <summary>
        /// Handler for bringing up filter specific menu for current sensor.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void dataGridView1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Skipped when SetSensorGridDataPropertyNames has removed the filter column or the
            // edit is in another column.
            if (this.dataGridView1.Columns["FilterForAll"] == null ||
                dataGridView1.CurrentCell.ColumnIndex != this.dataGridView1.Columns["FilterForAll"].Index)
                return;

            if (e.Control is ComboBox)
            {
                ComboBox comboControl = (ComboBox)e.Control;
                SensorBase currentSensor = this.SelectedSensor;

                // The handler is taken off before it is attached, so each editing control is hooked
                // once, whether the grid reuses one (.NET) or makes one for each edit (Mono).
                comboControl.SelectionChangeCommitted -= new EventHandler(c_SelectionChangeCommitted);
                comboControl.SelectionChangeCommitted += new EventHandler(c_SelectionChangeCommitted);
                // Replaces the editor's items with the filters that match the selected sensor. The
                // dropdown therefore differs per sensor from the column-wide list set in
                // LoadSensorGrid.
                comboControl.DataSource = null;
                comboControl.DataSource = currentSensor.GetMatchingFilterList();
                
            }
        }
        // Triggered when a new menu selection from filter menu is turned on
        private void c_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // The same guard as above, plus a null check, since a commit can arrive after the
            // current cell has moved or been cleared.
            if (this.dataGridView1.Columns["FilterForAll"] == null || dataGridView1.CurrentCell == null ||
                dataGridView1.CurrentCell.ColumnIndex != this.dataGridView1.Columns["FilterForAll"].Index)
                return;
            object choice = (sender as DataGridViewComboBoxEditingControl).SelectedItem;
            SensorBase currentSensor = this.SelectedSensor;
            // switch the filter for the sensor doesn't modify anything else
            PCC.SetSensorFilter(currentSensor, choice.ToString());
            // Reloads both panels, since a new filter can change the sensor's channels and its
            // parameter UI.
            LoadChannelGrid();
            LoadFilterPanel();
            Dirty = true;
        }
        #endregion dataGridView1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        #region LoadFilterPanel()
        /// <summary>
        /// Shows the selected sensor's filter parameters in auxPanel, or the placeholder label when
        /// there is nothing to show.
        /// </summary>
        private void LoadFilterPanel()
        {
            if (sensorListBindingSource.Current != null)
            {

                SensorBase aSensor = this.SelectedSensor;
                if ((aSensor != null) && (aSensor.FilterForAllSensorChansPBII != null))
                {
                    IParameterizedBlock pbi = aSensor.FilterForAllSensorChansPBII.ParameterizedBlockInstance;
                    // Passing this control as the IParameterizedBlockUIHost lets the block put its
                    // controls into HostPanel, which is auxPanel.
                    this.HostPanel.Controls.Clear();
                    aSensor.FilterForAllSensorChansPBII.ParameterizedBlockInstance.DisplayParametersUI(this);
                    // Returns only when the block actually added controls. Otherwise execution
                    // falls through to the placeholder.
                    if (this.HostPanel.Controls.Count > 0)
                        return;
                }
            }
            // Also reached when no sensor is selected or the sensor has no filter.
            auxPanel.Controls.Clear();
            auxPanel.Controls.Add(this.dummyFilterMessageLabel);
        }

        #endregion LoadFilterPanel()
        #region LoadChannelGrid()
        /// <summary>
        /// OK so now we have first loaded PCC and wire sensors exist (always do) along with a filter for each there will not be anything in the channel grid until the user picks something for him/herself of course.
        /// </summary>
        private void LoadChannelGrid()
        {
            // The binding source is emptied and refilled by hand rather than bound to a list.
            this.inputBlockChannelBindingSource.DataSource = null;
            this.inputBlockChannelBindingSource.Clear();
            SensorBase currentSensor = SelectedSensor;
            if (currentSensor != null)
            {
                // Adds one row for each owned description, showing that description's input-block
                // channel.
                foreach (CDPDescription cdpd in currentSensor.OwnedCDPDs)
                {
                    InputBlockChannel ibc = cdpd.IChan;
                    inputBlockChannelBindingSource.Add(ibc);
                }
            }
            // The grid is bound again, so that each column reads its property from the channels
            // now listed, as the sensor grid is in LoadSensorGrid.
            channelDataGridView.DataSource = null;
            // Rebinding the grid after refilling makes it read the new channel objects.
            channelDataGridView.DataSource = inputBlockChannelBindingSource;
        }
        #endregion LoadChannelGrid()
        #region Application_Idle(object sender, EventArgs e)
        /// <summary>
        /// Recomputes button enablement on each idle pass instead of in every handler that could
        /// change it.
        /// </summary>
        void Application_Idle(object sender, EventArgs e)
        {
            // Mono raises Idle in every thread's message loop (the PM base's TPM runs a form on a
            // thread of its own), where .NET raises it in the subscribing thread's only.
            if (InvokeRequired)
                return;
            SensorBase currentSensor = SelectedSensor;
            // Add needs a non-empty name and at least one entry in each of the type and subsystem
            // lists.
            addSensorButton.Enabled = nameTextBox.Text != "" && sensorTypeComboBox.Items.Count > 0
                && inputSubsystemComboBox.Items.Count > 0 ;
            removeSensorButton.Enabled = this.IsOneSensorSelected;
            // Remove channel needs exactly one sensor and exactly one channel row selected in a
            // channel grid that has rows.
            removeChannelButton.Enabled = (IsOneSensorSelected && channelDataGridView.SelectedRows.Count == 1) 
                && !(channelDataGridView.Rows.Count < 1);
            // Add channel reuses the remove-sensor state, which means exactly one sensor is
            // selected, and also requires that sensor's channel count to be variable.
            addChannelButton.Enabled = removeSensorButton.Enabled && currentSensor != null
                && currentSensor.VariableChannelCount;
            // The count box follows the type chosen for adding, not the sensor selected in the
            // grid.
            this.channelCountTextBox.Enabled = this.SensorToAdd != null && this.SensorToAdd.VariableChannelCount;
        }

        #endregion Application_Idle(object sender, EventArgs e)
        #region removeChannelButton_Click(object sender, EventArgs e)
        void removeChannelButton_Click(object sender, EventArgs e)
        {
            if (inputBlockChannelBindingSource.Current != null)
            {
                // The current channel row is passed to the collection together with its owning
                // sensor.
                ChannelBase cb = inputBlockChannelBindingSource.Current as ChannelBase;
                SensorBase currentSensor = this.SelectedSensor;
                PCC.RemoveChannelFromSensor(currentSensor, cb);
                Dirty = true;
                // A full refresh updates the channel count label as well as the grids.
                UpdateUIFromPCC();

            }
        }
        #endregion removeChannelButton_Click(object sender, EventArgs e)
        #region addChannelButton_Click(object sender, EventArgs e)
        void addChannelButton_Click(object sender, EventArgs e)
        {
            // This button is enabled only while exactly one variable-count sensor is selected.
            SensorBase currentSensor = this.SelectedSensor;

            // The collection decides the new channel's settings, and the refresh shows them.
            PCC.AddChannelToSensor(currentSensor);
            UpdateUIFromPCC();
            Dirty = true;
        }
        #endregion addChannelButton_Click(object sender, EventArgs e)
        #region Designer Code
        #region Dispose(bool disposing)
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // A new delegate removes the earlier handler because delegates compare equal by target
            // and method. Without this, the static Idle event would keep calling this control and
            // keep it reachable after disposal.
            if (disposing)
                Application.Idle -= new EventHandler(Application_Idle);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Dispose(bool disposing)
        #region InitializeComponent()

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.addSensorGroupBox = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.inputSubsystemComboBox = new System.Windows.Forms.ComboBox();
            this.addSensorButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.sensorTypeComboBox = new System.Windows.Forms.ComboBox();
            this.removeSensorButton = new System.Windows.Forms.Button();
            this.channelCountTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.channelCountLabel = new System.Windows.Forms.Label();
            this.channelsLabel = new System.Windows.Forms.Label();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.sensorListBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.channelDataGridView = new System.Windows.Forms.DataGridView();
            this.inputBlockChannelBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.addRemoveChannelGroupBox = new System.Windows.Forms.GroupBox();
            this.removeChannelButton = new System.Windows.Forms.Button();
            this.addChannelButton = new System.Windows.Forms.Button();
            this.sensorsLabel = new System.Windows.Forms.Label();
            this.auxPanel = new System.Windows.Forms.Panel();
            this.dummyFilterMessageLabel = new System.Windows.Forms.Label();
            this.sensorCountLabel = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.cDPDescriptionListBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.editingPanel = new System.Windows.Forms.Panel();
            this.gridsPanel = new System.Windows.Forms.Panel();
            this.DisplayName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.hardwareChannelDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.descriptionDataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.internalOffsetDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.internalGainDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.externalOffsetDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.externalGainDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rangeMaxDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rangeMinDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.perChannelSampleRateDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.nameDataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.UserAssignedName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.numChannelsDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SSName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Units = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FilterForAll = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.descriptionDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.plotAllDataGridViewCheckBoxColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ColorFamilyAsString = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.CalibrationStatusAsString = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dateTimeCalibratedDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.addSensorGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sensorListBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.channelDataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.inputBlockChannelBindingSource)).BeginInit();
            this.addRemoveChannelGroupBox.SuspendLayout();
            this.auxPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cDPDescriptionListBindingSource)).BeginInit();
            this.editingPanel.SuspendLayout();
            this.gridsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // addSensorGroupBox
            // 
            this.addSensorGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.addSensorGroupBox.Controls.Add(this.label6);
            this.addSensorGroupBox.Controls.Add(this.inputSubsystemComboBox);
            this.addSensorGroupBox.Controls.Add(this.addSensorButton);
            this.addSensorGroupBox.Controls.Add(this.label3);
            this.addSensorGroupBox.Controls.Add(this.sensorTypeComboBox);
            this.addSensorGroupBox.Controls.Add(this.removeSensorButton);
            this.addSensorGroupBox.Controls.Add(this.channelCountTextBox);
            this.addSensorGroupBox.Controls.Add(this.label2);
            this.addSensorGroupBox.Controls.Add(this.nameTextBox);
            this.addSensorGroupBox.Controls.Add(this.label1);
            this.addSensorGroupBox.Location = new System.Drawing.Point(0, 18);
            this.addSensorGroupBox.Name = "addSensorGroupBox";
            this.addSensorGroupBox.Size = new System.Drawing.Size(230, 238);
            this.addSensorGroupBox.TabIndex = 1;
            this.addSensorGroupBox.TabStop = false;
            this.addSensorGroupBox.Text = "Add Sensor";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 73);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(112, 17);
            this.label6.TabIndex = 8;
            this.label6.Text = "Input Subsystem";
            // 
            // inputSubsystemComboBox
            // 
            this.inputSubsystemComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.inputSubsystemComboBox.FormattingEnabled = true;
            this.inputSubsystemComboBox.Items.AddRange(new object[] {
            "Wire",
            "EMG Sensor",
            "Goinometer"});
            this.inputSubsystemComboBox.Location = new System.Drawing.Point(9, 90);
            this.inputSubsystemComboBox.Name = "inputSubsystemComboBox";
            this.inputSubsystemComboBox.Size = new System.Drawing.Size(203, 24);
            this.inputSubsystemComboBox.TabIndex = 7;
            // 
            // addSensorButton
            // 
            this.addSensorButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.addSensorButton.Location = new System.Drawing.Point(9, 199);
            this.addSensorButton.Name = "addSensorButton";
            this.addSensorButton.Size = new System.Drawing.Size(96, 26);
            this.addSensorButton.TabIndex = 6;
            this.addSensorButton.Text = "Add";
            this.addSensorButton.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 26);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(88, 17);
            this.label3.TabIndex = 5;
            this.label3.Text = "Sensor type:";
            // 
            // sensorTypeComboBox
            // 
            this.sensorTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sensorTypeComboBox.FormattingEnabled = true;
            this.sensorTypeComboBox.Items.AddRange(new object[] {
            "Wire",
            "EMG Sensor",
            "Goinometer"});
            this.sensorTypeComboBox.Location = new System.Drawing.Point(9, 46);
            this.sensorTypeComboBox.Name = "sensorTypeComboBox";
            this.sensorTypeComboBox.Size = new System.Drawing.Size(203, 24);
            this.sensorTypeComboBox.TabIndex = 4;
            // 
            // removeSensorButton
            // 
            this.removeSensorButton.Location = new System.Drawing.Point(137, 199);
            this.removeSensorButton.Name = "removeSensorButton";
            this.removeSensorButton.Size = new System.Drawing.Size(75, 26);
            this.removeSensorButton.TabIndex = 2;
            this.removeSensorButton.Text = "Remove";
            this.removeSensorButton.UseVisualStyleBackColor = true;
            // 
            // channelCountTextBox
            // 
            this.channelCountTextBox.Location = new System.Drawing.Point(137, 169);
            this.channelCountTextBox.Name = "channelCountTextBox";
            this.channelCountTextBox.Size = new System.Drawing.Size(75, 22);
            this.channelCountTextBox.TabIndex = 3;
            this.channelCountTextBox.Text = "1";
            this.channelCountTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 170);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(99, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "Channel count";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(9, 135);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(203, 22);
            this.nameTextBox.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 117);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "Name";
            // 
            // channelCountLabel
            // 
            this.channelCountLabel.AutoSize = true;
            this.channelCountLabel.Location = new System.Drawing.Point(325, 4);
            this.channelCountLabel.Name = "channelCountLabel";
            this.channelCountLabel.Size = new System.Drawing.Size(24, 17);
            this.channelCountLabel.TabIndex = 5;
            this.channelCountLabel.Text = "42";
            this.channelCountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // channelsLabel
            // 
            this.channelsLabel.AutoSize = true;
            this.channelsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.channelsLabel.Location = new System.Drawing.Point(195, 4);
            this.channelsLabel.Name = "channelsLabel";
            this.channelsLabel.Size = new System.Drawing.Size(124, 18);
            this.channelsLabel.TabIndex = 6;
            this.channelsLabel.Text = "Channels used:";
            this.channelsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToOrderColumns = true;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.AutoGenerateColumns = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.UserAssignedName,
            this.numChannelsDataGridViewTextBoxColumn,
            this.SSName,
            this.Units,
            this.FilterForAll,
            this.descriptionDataGridViewTextBoxColumn,
            this.plotAllDataGridViewCheckBoxColumn,
            this.ColorFamilyAsString,
            this.CalibrationStatusAsString,
            this.dateTimeCalibratedDataGridViewTextBoxColumn});
            this.dataGridView1.DataSource = this.sensorListBindingSource;
            // 
            // 
            // 
            this.dataGridView1.Location = new System.Drawing.Point(3, 25);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.dataGridView1.RowTemplate.Height = 24;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new System.Drawing.Size(897, 250);
            this.dataGridView1.TabIndex = 7;
            // 
            // sensorListBindingSource
            // 
            this.sensorListBindingSource.DataSource = typeof(DF.SensorList);
            // 
            // channelDataGridView
            // 
            this.channelDataGridView.AllowUserToAddRows = false;
            this.channelDataGridView.AllowUserToDeleteRows = false;
            this.channelDataGridView.AllowUserToOrderColumns = true;
            this.channelDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.channelDataGridView.AutoGenerateColumns = false;
            this.channelDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.channelDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.DisplayName,
            this.hardwareChannelDataGridViewTextBoxColumn,
            this.descriptionDataGridViewTextBoxColumn1,
            this.internalOffsetDataGridViewTextBoxColumn,
            this.internalGainDataGridViewTextBoxColumn,
            this.externalOffsetDataGridViewTextBoxColumn,
            this.externalGainDataGridViewTextBoxColumn,
            this.rangeMaxDataGridViewTextBoxColumn,
            this.rangeMinDataGridViewTextBoxColumn,
            this.perChannelSampleRateDataGridViewTextBoxColumn,
            this.nameDataGridViewTextBoxColumn1});
            this.channelDataGridView.DataSource = this.inputBlockChannelBindingSource;
            // 
            // 
            // 
            this.channelDataGridView.Location = new System.Drawing.Point(3, 316);
            this.channelDataGridView.Name = "channelDataGridView";
            this.channelDataGridView.RowTemplate.Height = 24;
            this.channelDataGridView.Size = new System.Drawing.Size(897, 297);
            this.channelDataGridView.TabIndex = 8;
            // 
            // inputBlockChannelBindingSource
            // 
            this.inputBlockChannelBindingSource.DataSource = typeof(DF.InputBlockChannel);
            // 
            // addRemoveChannelGroupBox
            // 
            this.addRemoveChannelGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.addRemoveChannelGroupBox.Controls.Add(this.removeChannelButton);
            this.addRemoveChannelGroupBox.Controls.Add(this.addChannelButton);
            this.addRemoveChannelGroupBox.Location = new System.Drawing.Point(0, 262);
            this.addRemoveChannelGroupBox.Name = "addRemoveChannelGroupBox";
            this.addRemoveChannelGroupBox.Size = new System.Drawing.Size(230, 49);
            this.addRemoveChannelGroupBox.TabIndex = 9;
            this.addRemoveChannelGroupBox.TabStop = false;
            this.addRemoveChannelGroupBox.Text = "Channel";
            // 
            // removeChannelButton
            // 
            this.removeChannelButton.Location = new System.Drawing.Point(137, 18);
            this.removeChannelButton.Name = "removeChannelButton";
            this.removeChannelButton.Size = new System.Drawing.Size(75, 27);
            this.removeChannelButton.TabIndex = 1;
            this.removeChannelButton.Text = "Remove";
            this.removeChannelButton.UseVisualStyleBackColor = true;
            // 
            // addChannelButton
            // 
            this.addChannelButton.Location = new System.Drawing.Point(9, 18);
            this.addChannelButton.Name = "addChannelButton";
            this.addChannelButton.Size = new System.Drawing.Size(96, 27);
            this.addChannelButton.TabIndex = 0;
            this.addChannelButton.Text = "Add";
            this.addChannelButton.UseVisualStyleBackColor = true;
            // 
            // sensorsLabel
            // 
            this.sensorsLabel.AutoSize = true;
            this.sensorsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sensorsLabel.Location = new System.Drawing.Point(3, 6);
            this.sensorsLabel.Name = "sensorsLabel";
            this.sensorsLabel.Size = new System.Drawing.Size(76, 18);
            this.sensorsLabel.TabIndex = 10;
            this.sensorsLabel.Text = "Sensors:";
            // 
            // auxPanel
            // 
            this.auxPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.auxPanel.Controls.Add(this.dummyFilterMessageLabel);
            this.auxPanel.Location = new System.Drawing.Point(0, 326);
            this.auxPanel.Name = "auxPanel";
            this.auxPanel.Size = new System.Drawing.Size(230, 293);
            this.auxPanel.TabIndex = 12;
            // 
            // dummyFilterMessageLabel
            // 
            this.dummyFilterMessageLabel.AutoSize = true;
            this.dummyFilterMessageLabel.Font = new System.Drawing.Font("Arial Narrow", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dummyFilterMessageLabel.Location = new System.Drawing.Point(30, 49);
            this.dummyFilterMessageLabel.Name = "dummyFilterMessageLabel";
            this.dummyFilterMessageLabel.Size = new System.Drawing.Size(104, 20);
            this.dummyFilterMessageLabel.TabIndex = 0;
            this.dummyFilterMessageLabel.Text = "Filter Parameters";
            this.dummyFilterMessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // sensorCountLabel
            // 
            this.sensorCountLabel.AutoSize = true;
            this.sensorCountLabel.Location = new System.Drawing.Point(108, 6);
            this.sensorCountLabel.Name = "sensorCountLabel";
            this.sensorCountLabel.Size = new System.Drawing.Size(24, 17);
            this.sensorCountLabel.TabIndex = 13;
            this.sensorCountLabel.Text = "42";
            this.sensorCountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(3, 295);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(207, 18);
            this.label4.TabIndex = 14;
            this.label4.Text = "Selected sensor channels:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cDPDescriptionListBindingSource
            // 
            this.cDPDescriptionListBindingSource.DataSource = typeof(DF.CDPDescriptionList);
            // 
            // editingPanel
            // 
            this.editingPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.editingPanel.Controls.Add(this.addSensorGroupBox);
            this.editingPanel.Controls.Add(this.addRemoveChannelGroupBox);
            this.editingPanel.Controls.Add(this.auxPanel);
            this.editingPanel.Location = new System.Drawing.Point(0, 7);
            this.editingPanel.Name = "editingPanel";
            this.editingPanel.Size = new System.Drawing.Size(233, 622);
            this.editingPanel.TabIndex = 15;
            // 
            // gridsPanel
            // 
            this.gridsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gridsPanel.Controls.Add(this.channelDataGridView);
            this.gridsPanel.Controls.Add(this.label4);
            this.gridsPanel.Controls.Add(this.sensorCountLabel);
            this.gridsPanel.Controls.Add(this.dataGridView1);
            this.gridsPanel.Controls.Add(this.sensorsLabel);
            this.gridsPanel.Controls.Add(this.channelCountLabel);
            this.gridsPanel.Controls.Add(this.channelsLabel);
            this.gridsPanel.Location = new System.Drawing.Point(239, 10);
            this.gridsPanel.Name = "gridsPanel";
            this.gridsPanel.Size = new System.Drawing.Size(910, 616);
            this.gridsPanel.TabIndex = 16;
            // 
            // DisplayName
            // 
            this.DisplayName.DataPropertyName = "DisplayName";
            this.DisplayName.HeaderText = "DisplayName";
            this.DisplayName.Name = "DisplayName";
            // 
            // hardwareChannelDataGridViewTextBoxColumn
            // 
            this.hardwareChannelDataGridViewTextBoxColumn.DataPropertyName = "HardwareChannel";
            this.hardwareChannelDataGridViewTextBoxColumn.HeaderText = "Chan #";
            this.hardwareChannelDataGridViewTextBoxColumn.Name = "hardwareChannelDataGridViewTextBoxColumn";
            // 
            // descriptionDataGridViewTextBoxColumn1
            // 
            this.descriptionDataGridViewTextBoxColumn1.DataPropertyName = "Description";
            this.descriptionDataGridViewTextBoxColumn1.HeaderText = "Description";
            this.descriptionDataGridViewTextBoxColumn1.Name = "descriptionDataGridViewTextBoxColumn1";
            // 
            // internalOffsetDataGridViewTextBoxColumn
            // 
            this.internalOffsetDataGridViewTextBoxColumn.DataPropertyName = "InternalOffset";
            this.internalOffsetDataGridViewTextBoxColumn.HeaderText = "InternalOffset";
            this.internalOffsetDataGridViewTextBoxColumn.Name = "internalOffsetDataGridViewTextBoxColumn";
            // 
            // internalGainDataGridViewTextBoxColumn
            // 
            this.internalGainDataGridViewTextBoxColumn.DataPropertyName = "InternalGain";
            this.internalGainDataGridViewTextBoxColumn.HeaderText = "InternalGain";
            this.internalGainDataGridViewTextBoxColumn.Name = "internalGainDataGridViewTextBoxColumn";
            // 
            // externalOffsetDataGridViewTextBoxColumn
            // 
            this.externalOffsetDataGridViewTextBoxColumn.DataPropertyName = "ExternalOffset";
            this.externalOffsetDataGridViewTextBoxColumn.HeaderText = "ExternalOffset";
            this.externalOffsetDataGridViewTextBoxColumn.Name = "externalOffsetDataGridViewTextBoxColumn";
            // 
            // externalGainDataGridViewTextBoxColumn
            // 
            this.externalGainDataGridViewTextBoxColumn.DataPropertyName = "ExternalGain";
            this.externalGainDataGridViewTextBoxColumn.HeaderText = "ExternalGain";
            this.externalGainDataGridViewTextBoxColumn.Name = "externalGainDataGridViewTextBoxColumn";
            // 
            // rangeMaxDataGridViewTextBoxColumn
            // 
            this.rangeMaxDataGridViewTextBoxColumn.DataPropertyName = "RangeMax";
            this.rangeMaxDataGridViewTextBoxColumn.HeaderText = "RangeMax";
            this.rangeMaxDataGridViewTextBoxColumn.Name = "rangeMaxDataGridViewTextBoxColumn";
            // 
            // rangeMinDataGridViewTextBoxColumn
            // 
            this.rangeMinDataGridViewTextBoxColumn.DataPropertyName = "RangeMin";
            this.rangeMinDataGridViewTextBoxColumn.HeaderText = "RangeMin";
            this.rangeMinDataGridViewTextBoxColumn.Name = "rangeMinDataGridViewTextBoxColumn";
            // 
            // perChannelSampleRateDataGridViewTextBoxColumn
            // 
            this.perChannelSampleRateDataGridViewTextBoxColumn.DataPropertyName = "PerChannelSampleRate";
            this.perChannelSampleRateDataGridViewTextBoxColumn.HeaderText = "PerChannelSampleRate";
            this.perChannelSampleRateDataGridViewTextBoxColumn.Name = "perChannelSampleRateDataGridViewTextBoxColumn";
            // 
            // nameDataGridViewTextBoxColumn1
            // 
            this.nameDataGridViewTextBoxColumn1.DataPropertyName = "Name";
            this.nameDataGridViewTextBoxColumn1.HeaderText = "Internal Name";
            this.nameDataGridViewTextBoxColumn1.Name = "nameDataGridViewTextBoxColumn1";
            // 
            // UserAssignedName
            // 
            this.UserAssignedName.DataPropertyName = "UserAssignedName";
            this.UserAssignedName.HeaderText = "Name";
            this.UserAssignedName.Name = "UserAssignedName";
            // 
            // numChannelsDataGridViewTextBoxColumn
            // 
            this.numChannelsDataGridViewTextBoxColumn.DataPropertyName = "NumChannels";
            this.numChannelsDataGridViewTextBoxColumn.HeaderText = "Chans";
            this.numChannelsDataGridViewTextBoxColumn.Name = "numChannelsDataGridViewTextBoxColumn";
            this.numChannelsDataGridViewTextBoxColumn.ReadOnly = true;
            this.numChannelsDataGridViewTextBoxColumn.Width = 73;
            // 
            // SSName
            // 
            this.SSName.DataPropertyName = "SSName";
            this.SSName.HeaderText = "Subsystem";
            this.SSName.Name = "SSName";
            // 
            // Units
            // 
            this.Units.DataPropertyName = "Units";
            this.Units.HeaderText = "Units";
            this.Units.Name = "Units";
            // 
            // FilterForAll
            // 
            this.FilterForAll.DataPropertyName = "FilterForAllName";
            this.FilterForAll.HeaderText = "Filter?";
            this.FilterForAll.Name = "FilterForAll";
            this.FilterForAll.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.FilterForAll.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // descriptionDataGridViewTextBoxColumn
            // 
            this.descriptionDataGridViewTextBoxColumn.DataPropertyName = "Description";
            this.descriptionDataGridViewTextBoxColumn.HeaderText = "Description";
            this.descriptionDataGridViewTextBoxColumn.Name = "descriptionDataGridViewTextBoxColumn";
            this.descriptionDataGridViewTextBoxColumn.Width = 104;
            // 
            // plotAllDataGridViewCheckBoxColumn
            // 
            this.plotAllDataGridViewCheckBoxColumn.DataPropertyName = "PlotAll";
            this.plotAllDataGridViewCheckBoxColumn.HeaderText = "Plot";
            this.plotAllDataGridViewCheckBoxColumn.Name = "plotAllDataGridViewCheckBoxColumn";
            this.plotAllDataGridViewCheckBoxColumn.Width = 38;
            // 
            // ColorFamilyAsString
            // 
            this.ColorFamilyAsString.DataPropertyName = "ColorFamilyAsString";
            this.ColorFamilyAsString.HeaderText = "ColorFamilyAsString";
            this.ColorFamilyAsString.Name = "ColorFamilyAsString";
            this.ColorFamilyAsString.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ColorFamilyAsString.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // CalibrationStatusAsString
            // 
            this.CalibrationStatusAsString.DataPropertyName = "CalibrationStatusAsString";
            this.CalibrationStatusAsString.HeaderText = "Calibrated?";
            this.CalibrationStatusAsString.Name = "CalibrationStatusAsString";
            this.CalibrationStatusAsString.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.CalibrationStatusAsString.Width = 105;
            // 
            // dateTimeCalibratedDataGridViewTextBoxColumn
            // 
            this.dateTimeCalibratedDataGridViewTextBoxColumn.DataPropertyName = "DateTimeCalibrated";
            this.dateTimeCalibratedDataGridViewTextBoxColumn.HeaderText = "Date Calibrated";
            this.dateTimeCalibratedDataGridViewTextBoxColumn.Name = "dateTimeCalibratedDataGridViewTextBoxColumn";
            this.dateTimeCalibratedDataGridViewTextBoxColumn.ReadOnly = true;
            this.dateTimeCalibratedDataGridViewTextBoxColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dateTimeCalibratedDataGridViewTextBoxColumn.Width = 120;
            // 
            // SimpleConfigurationGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.Controls.Add(this.gridsPanel);
            this.Controls.Add(this.editingPanel);
            this.Name = "SimpleConfigurationGrid";
            this.Size = new System.Drawing.Size(1155, 632);
            this.addSensorGroupBox.ResumeLayout(false);
            this.addSensorGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sensorListBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.channelDataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.inputBlockChannelBindingSource)).EndInit();
            this.addRemoveChannelGroupBox.ResumeLayout(false);
            this.auxPanel.ResumeLayout(false);
            this.auxPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cDPDescriptionListBindingSource)).EndInit();
            this.editingPanel.ResumeLayout(false);
            this.gridsPanel.ResumeLayout(false);
            this.gridsPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        #endregion InitializeComponent()
        #endregion // Dispose(bool disposing)

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox addSensorGroupBox;
        private System.Windows.Forms.ComboBox sensorTypeComboBox;
        private System.Windows.Forms.TextBox channelCountTextBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button addSensorButton;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button removeSensorButton;
        private System.Windows.Forms.Label channelCountLabel;
        private System.Windows.Forms.Label channelsLabel;
        /// <summary>
        /// Bound to PCC.Sensors in LoadSensorGrid. The designer type only supplies the columns at
        /// design time.
        /// </summary>
        private System.Windows.Forms.BindingSource sensorListBindingSource;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox inputSubsystemComboBox;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.DataGridView channelDataGridView;
        private System.Windows.Forms.BindingSource cDPDescriptionListBindingSource;
        /// <summary>
        /// Filled item by item in LoadChannelGrid from the selected sensor's descriptions.
        /// </summary>
        private System.Windows.Forms.BindingSource inputBlockChannelBindingSource;
        private System.Windows.Forms.GroupBox addRemoveChannelGroupBox;
        private System.Windows.Forms.Button removeChannelButton;
        private System.Windows.Forms.Button addChannelButton;
        private System.Windows.Forms.Label sensorsLabel;
        /// <summary>
        /// Returned by both HostPanel and FilterPanel. LoadFilterPanel swaps its contents between
        /// the filter UI and the placeholder label.
        /// </summary>
        private System.Windows.Forms.Panel auxPanel;
        private System.Windows.Forms.DataGridViewTextBoxColumn sensorScaleDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn sensorOffsetDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataScaleDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataOffsetDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataTypeDataGridViewTextBoxColumn;
        private System.Windows.Forms.Label dummyFilterMessageLabel;
        private System.Windows.Forms.Label sensorCountLabel;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
        /// <summary>
        /// Added to and removed from Controls by DoLayout, depending on AllowConfigEditing.
        /// </summary>
        private System.Windows.Forms.Panel editingPanel;
        /// <summary>
        /// Moved and resized by DoLayout to fill the space the editing panel leaves.
        /// </summary>
        private System.Windows.Forms.Panel gridsPanel;
        /// <summary>
        /// Must remain first in dataGridView1.Columns for the rename check in
        /// sensorListBindingSource_CurrentItemChanged.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn UserAssignedName;
        private System.Windows.Forms.DataGridViewTextBoxColumn numChannelsDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn SSName;
        private System.Windows.Forms.DataGridViewTextBoxColumn Units;
        /// <summary>
        /// Bound to FilterForAllName. Its choices are set in LoadSensorGrid and narrowed for each
        /// edit in dataGridView1_EditingControlShowing.
        /// </summary>
        private System.Windows.Forms.DataGridViewComboBoxColumn FilterForAll;
        private System.Windows.Forms.DataGridViewTextBoxColumn descriptionDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn plotAllDataGridViewCheckBoxColumn;
        /// <summary>
        /// Its choices are the standard color list assigned in the constructor.
        /// </summary>
        private System.Windows.Forms.DataGridViewComboBoxColumn ColorFamilyAsString;
        private System.Windows.Forms.DataGridViewTextBoxColumn CalibrationStatusAsString;
        private System.Windows.Forms.DataGridViewTextBoxColumn dateTimeCalibratedDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn DisplayName;
        private System.Windows.Forms.DataGridViewTextBoxColumn hardwareChannelDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn descriptionDataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn internalOffsetDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn internalGainDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn externalOffsetDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn externalGainDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn rangeMaxDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn rangeMinDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn perChannelSampleRateDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn1;
    }
}
