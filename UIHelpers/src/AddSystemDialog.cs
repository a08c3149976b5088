/*
 * A dialog for creating a system item. The constructor gives the embedded editor a new
 * DBSystemItem named "Enter name here". OK copies the control values into that item, and Cancel
 * deletes it from the database's system collection.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using UIHelpers;

using Base;

namespace UIHelpers
{
    public partial class AddSystemDialog : Form
    {
        public AddSystemDialog()
        {
            InitializeComponent();
            DBSystemItem newDBSystem = new DBSystemItem("Enter name here");
            editOneSystemCtrl1.ReadOnly = false;
            editOneSystemCtrl1.SystemItem = newDBSystem;
        }

        public DBSystemItem SystemItem
        {
            get
            {
                return editOneSystemCtrl1.SystemItem;
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            editOneSystemCtrl1.SetDataFromControls();            
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DB.Get().SystemCollection.Delete(editOneSystemCtrl1.SystemItem);
        }
    }
}
