/*
 * Keeps one DBSystemItem and a set of WinForms fields in step in both directions. Assigning
 * SystemItem copies the item's values into the controls. Each user edit then sets DirtyFlag
 * through control_Changed. SetDataFromControls copies the control values back into the same item
 * and clears the flag, but stores nothing itself.
 */
using System;
using System.Windows.Forms;

using Base;

namespace UIHelpers
{
    /// <summary>
    /// Edits one DB system record: name, description, location, IP address and whether it can run
    /// a test. Setting SystemItem fills the controls; SetDataFromControls writes them back into the
    /// item (the caller stores it). DirtyFlag turns on when the user changes a field.
    /// </summary>
    public class EditOneSystemCtrl : UserControl
    {
        /// <summary>
        /// The item that was last assigned; SetDataFromControls writes into this same object.
        /// </summary>
        private DBSystemItem mSystemItem;
        private bool mDirtyFlag;
        private bool mReadOnly;
        /// <summary>
        /// True only while the SystemItem setter fills the controls, so that programmatic text
        /// changes do not count as user edits.
        /// </summary>
        private bool mLoading;

        public EditOneSystemCtrl()
        {
            InitializeComponent();
        }

        public bool DirtyFlag
        {
            get { return mDirtyFlag; }
            set { mDirtyFlag = value; }
        }

        /// <summary>
        /// A CheckBox has no ReadOnly property, so the check box is disabled instead.
        /// </summary>
        public bool ReadOnly
        {
            get { return mReadOnly; }
            set
            {
                mReadOnly = value;
                nameTextBox.ReadOnly = value;
                descriptionTextBox.ReadOnly = value;
                locationTextBox.ReadOnly = value;
                ipAddressTextBox.ReadOnly = value;
                canRunTestCheckBox.Enabled = !value;
            }
        }

        public DBSystemItem SystemItem
        {
            get { return mSystemItem; }
            // With a null value every text box is cleared and the check box is left unchecked, so
            // the control shows an empty record.
            set
            {
                mSystemItem = value;
                // Each assignment below raises TextChanged or CheckedChanged into control_Changed;
                // this guard keeps those events from setting DirtyFlag.
                mLoading = true;
                nameTextBox.Text = value == null ? "" : value.Name;
                descriptionTextBox.Text = value == null ? "" : value.Description;
                locationTextBox.Text = value == null ? "" : value.SystemLocation;
                ipAddressTextBox.Text = value == null ? "" : value.IPAddress;
                canRunTestCheckBox.Checked = value != null && value.CanRunTest;
                mLoading = false;
                // Cleared after loading, because the freshly shown values match the item.
                DirtyFlag = false;
            }
        }

        /// <summary>
        /// Does nothing when no item is set. Otherwise it overwrites all five fields, including
        /// unchanged ones, and marks the control clean.
        /// </summary>
        public void SetDataFromControls()
        {
            if (mSystemItem == null)
                return;
            mSystemItem.Name = nameTextBox.Text;
            mSystemItem.Description = descriptionTextBox.Text;
            mSystemItem.SystemLocation = locationTextBox.Text;
            mSystemItem.IPAddress = ipAddressTextBox.Text;
            mSystemItem.CanRunTest = canRunTestCheckBox.Checked;
            DirtyFlag = false;
        }

        /// <summary>
        /// Shared by every text box's TextChanged and by the check box's CheckedChanged.
        /// </summary>
        private void control_Changed(object sender, EventArgs e)
        {
            if (!mLoading)
                DirtyFlag = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.nameLabel = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.descriptionTextBox = new System.Windows.Forms.TextBox();
            this.locationLabel = new System.Windows.Forms.Label();
            this.locationTextBox = new System.Windows.Forms.TextBox();
            this.ipAddressLabel = new System.Windows.Forms.Label();
            this.ipAddressTextBox = new System.Windows.Forms.TextBox();
            this.canRunTestCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.Location = new System.Drawing.Point(3, 6);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(80, 20);
            this.nameLabel.Text = "Name";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(89, 3);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(220, 20);
            this.nameTextBox.TabIndex = 0;
            this.nameTextBox.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Location = new System.Drawing.Point(3, 32);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(80, 20);
            this.descriptionLabel.Text = "Description";
            // 
            // descriptionTextBox
            // 
            this.descriptionTextBox.Location = new System.Drawing.Point(89, 29);
            this.descriptionTextBox.Multiline = true;
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.descriptionTextBox.Size = new System.Drawing.Size(220, 72);
            this.descriptionTextBox.TabIndex = 1;
            this.descriptionTextBox.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // locationLabel
            // 
            this.locationLabel.Location = new System.Drawing.Point(3, 110);
            this.locationLabel.Name = "locationLabel";
            this.locationLabel.Size = new System.Drawing.Size(80, 20);
            this.locationLabel.Text = "Location";
            // 
            // locationTextBox
            // 
            this.locationTextBox.Location = new System.Drawing.Point(89, 107);
            this.locationTextBox.Name = "locationTextBox";
            this.locationTextBox.Size = new System.Drawing.Size(220, 20);
            this.locationTextBox.TabIndex = 2;
            this.locationTextBox.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // ipAddressLabel
            // 
            this.ipAddressLabel.Location = new System.Drawing.Point(3, 136);
            this.ipAddressLabel.Name = "ipAddressLabel";
            this.ipAddressLabel.Size = new System.Drawing.Size(80, 20);
            this.ipAddressLabel.Text = "IP address";
            // 
            // ipAddressTextBox
            // 
            this.ipAddressTextBox.Location = new System.Drawing.Point(89, 133);
            this.ipAddressTextBox.Name = "ipAddressTextBox";
            this.ipAddressTextBox.Size = new System.Drawing.Size(220, 20);
            this.ipAddressTextBox.TabIndex = 3;
            this.ipAddressTextBox.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // canRunTestCheckBox
            // 
            this.canRunTestCheckBox.Location = new System.Drawing.Point(89, 162);
            this.canRunTestCheckBox.Name = "canRunTestCheckBox";
            this.canRunTestCheckBox.Size = new System.Drawing.Size(220, 24);
            this.canRunTestCheckBox.TabIndex = 4;
            this.canRunTestCheckBox.Text = "Can the system run a test?";
            this.canRunTestCheckBox.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // EditOneSystemCtrl
            // 
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.descriptionTextBox);
            this.Controls.Add(this.locationLabel);
            this.Controls.Add(this.locationTextBox);
            this.Controls.Add(this.ipAddressLabel);
            this.Controls.Add(this.ipAddressTextBox);
            this.Controls.Add(this.canRunTestCheckBox);
            this.Name = "EditOneSystemCtrl";
            this.Size = new System.Drawing.Size(316, 205);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.TextBox descriptionTextBox;
        private System.Windows.Forms.Label locationLabel;
        private System.Windows.Forms.TextBox locationTextBox;
        private System.Windows.Forms.Label ipAddressLabel;
        private System.Windows.Forms.TextBox ipAddressTextBox;
        private System.Windows.Forms.CheckBox canRunTestCheckBox;
    }
}
