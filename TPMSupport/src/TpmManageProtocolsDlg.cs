/*
 * Shows a dialog that lists the protocol and data files found on a connected TPM's mass storage
 * device, so the user can pick data files to download or delete a file. Loading runs on a worker
 * thread through PopulateTree, which posts each tree change back to the UI thread with Invoke.
 * Protocol files become root nodes, and each data file whose name parses is hung under the root
 * whose text equals its parsed protocol. The TPM property must be set before the dialog is shown,
 * and FilesToDownload is filled only when the download button is clicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using Base;
using System.Runtime.InteropServices;

namespace TPMSupport
{
    public class TpmManageProtocolsDlg : Form { 
        /// <summary>
        /// Win32 tree-view constants: TVM_SETITEM works out to 0x1100 + 63 = 0x113F, and
        /// TVIS_STATEIMAGEMASK selects bits 12–15 of the item state, where the state image index
        /// (the checkbox) is kept.
        /// </summary>
        public const int TVIF_STATE = 0x8;
        public const int TVIS_STATEIMAGEMASK = 0xF000;
        public const int TV_FIRST = 0x1100;
        public const int TVM_SETITEM = TV_FIRST + 63;

        /// <summary>
        /// Managed copy of the Win32 TVITEM layout; field order must match the native struct,
        /// because it is copied byte for byte with StructureToPtr.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct TVITEM 
        {
            public int mask;
            public IntPtr hItem;
            public int state;
            public int stateMask;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpszText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            public int cChildren;
            public IntPtr lParam;
        }

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        private TPM mTPM;
	    private List<FileInfo> mFilesToDownload;

        private IContainer components;
        private Button buttonCancel;
        private Button buttonDelete;
        private TreeView treeView1;
        private ImageList imageList1;
        private Label label1;
        private Button buttonCloseAndDownload;
        private PictureBox pictureBox1;
        private Label label2;
        private Panel panelLoading;
        private CheckBox cb_deleteAfterImport;

        public TpmManageProtocolsDlg()
        {
            this.InitializeComponent();

            // Owner-draw text mode makes DrawNode fire for each node as it is painted, which gives
            // a hook to strip checkboxes from protocol nodes.
            treeView1.DrawMode = TreeViewDrawMode.OwnerDrawText;
            treeView1.DrawNode += new DrawTreeNodeEventHandler(treeView1_DrawNode);
        }

        private void treeView1_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Level 0 nodes are the protocol roots that PopulateTree adds.
            if (e.Node.Level == 0)
            {
                //This node is a protocol, not a data collection, so we don't want checkboxes
                HideCheckBox(e.Node);
            }
            // The system still paints the node text; the handler only adjusts the item state.
            e.DrawDefault = true;
        }

        /// <summary>
        /// Clears a node's state image so no checkbox is drawn, by sending TVM_SETITEM with only
        /// TVIF_STATE in the mask and a state of 0 under the state-image mask.
        /// </summary>
        private void HideCheckBox(TreeNode node)
        {
            TVITEM tvi = new TVITEM();
            tvi.hItem = node.Handle;
            tvi.mask = TVIF_STATE;
            tvi.stateMask = TVIS_STATEIMAGEMASK;
            tvi.state = 0;
            // The struct is copied to unmanaged memory because the message takes a pointer.
            // SendMessage returns only after the control has handled it, so freeing the buffer
            // right afterwards is in order.
            IntPtr lptvi = Marshal.AllocHGlobal(Marshal.SizeOf(tvi));
            Marshal.StructureToPtr(tvi, lptvi, false);
            SendMessage(treeView1.Handle, TVM_SETITEM, IntPtr.Zero, lptvi);
            Marshal.FreeHGlobal(lptvi);
        }

        /// <summary>
        /// Reads and writes the application preference directly, with no local copy, so a change
        /// lasts even if the dialog is cancelled.
        /// </summary>
        public bool deleteFilesAfterImport
        {
            get
            {
                return AppPrefs.Get().Prefs.DeleteTpmFilesAfterImport;
            }
            set {
                AppPrefs.Get().Prefs.DeleteTpmFilesAfterImport = value;
            }
        }

        /// <summary>
        /// Each assignment subscribes to DeviceDisconnected on the new object, so that a disconnect
        /// closes the dialog.
        /// </summary>
        public TPM TPM
        {
            get { return mTPM; }
            set {
                mTPM = value;
                mTPM.DeviceDisconnected += new TPM.DisconnectedEventHandler(mTPM_DeviceDisconnected);
            }
        }

        private void mTPM_DeviceDisconnected(object sender, TPM.DisconnectedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Stays null until the download button is clicked, and is a new list each time it is
        /// clicked.
        /// </summary>
        public List<FileInfo> FilesToDownload
        {
	        get { return mFilesToDownload; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Setting Checked raises CheckedChanged, which writes the same value back to the
            // preference.
            this.cb_deleteAfterImport.Checked = this.deleteFilesAfterImport;

            //Start task to do work
            Thread uiThread = new Thread(
                () =>   {
                            this.PopulateTree();
                        } );

	        // Loading runs off the UI thread so the dialog stays responsive while the device is
	        // read.
	        uiThread.Start();
        }

        private void PopulateTree()
        {
            try
            {
                // The controls are disabled and the tree is emptied first, so no button acts on a
                // tree that is only half built.
                this.Invoke((MethodInvoker)delegate
                {
                    this.panelLoading.Visible = true;
                    this.buttonCloseAndDownload.Enabled = false;
                    this.buttonDelete.Enabled = false;
                    this.buttonCancel.Enabled = false;
                    this.treeView1.Nodes.Clear();
                });

                // Unlock is paired with the Lock call after both directories have been read.
                this.TPM.MassStorageDevice.Unlock();
                FileInfo[] protocolFiles = this.TPM.MassStorageDevice.ProtocolWirelessDirectory.GetFiles();
                foreach (FileInfo fi in protocolFiles)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        this.treeView1.Nodes.Add(Path.GetFileNameWithoutExtension(fi.FullName));
                        // Count - 1 addresses the node just added. Its Tag holds the FileInfo that
                        // delete and download use later.
                        this.treeView1.Nodes[this.treeView1.Nodes.Count - 1].Tag = fi;
                        this.treeView1.Nodes[this.treeView1.Nodes.Count - 1].ImageIndex = 0;
                        this.treeView1.Nodes[this.treeView1.Nodes.Count - 1].SelectedImageIndex = 0;
                    }); 
                }

                FileInfo[] dataFiles = this.TPM.MassStorageDevice.DataDirectory.GetFiles();
                foreach(FileInfo fi in dataFiles)
                {
                    int Set;
                    int Rep;
                    DateTime Date;
                    string Protocol;
		        
                    // A name that does not parse, or a parsed file whose first byte is not 0xFF,
                    // leads to a prompt to delete it. Such a file is never added to the tree.
                    if(!ProtocolFile.ParseDataloggerFilename(fi.Name, out Protocol, out Set, out Rep, out Date))
                    {
                        if(MessageBox.Show("The file " + fi.Name + " is not a valid datalogger file.  Remove this file from the device?", "Invalid File", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            File.Delete(fi.FullName);
                        }
                    }
                    else
                    {
                        FileStream fs = File.OpenRead(fi.FullName);
                
                        // Only the first byte is read; the stream is closed on each branch before
                        // any delete.
                        if(fs.ReadByte() != 0xFF) // The NI file format starts with FF
                        {
                            if(MessageBox.Show("The file " + fi.Name + " is not a valid datalogger file.  Remove this file from the device?", "Invalid File", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                fs.Close();
                                File.Delete(fi.FullName);
                            }
                            else
                            {
                                fs.Close();
                            }
                        }
                        else
                        {
                            fs.Close();
                            // A data file whose protocol matches no root node is not shown at all.
                            // A match yields a child node such as "Set 2, Rep 3 from" followed by
                            // a date and time in the current culture's short formats.
                            foreach(TreeNode node in this.treeView1.Nodes)
                            {
						        if(node.Text == Protocol)
						        {
							        this.Invoke((MethodInvoker)delegate
                                    {
                                        node.Nodes.Add("Set " + Set +", Rep " + Rep + " from " + Date.ToShortDateString() + " " +  Date.ToShortTimeString());
								        node.Nodes[node.Nodes.Count - 1].Tag = fi;
								        node.Nodes[node.Nodes.Count - 1].ImageIndex = 1;
								        node.Nodes[node.Nodes.Count - 1].SelectedImageIndex = 1;
								        node.Expand();
                                    });
						        }
                            }
                        }
                    }
                }
                this.TPM.MassStorageDevice.Lock();
                this.Invoke((MethodInvoker)delegate
                {
                    this.panelLoading.Visible = false;
                    this.buttonCloseAndDownload.Enabled = true;
                    this.buttonDelete.Enabled = true;
                    this.buttonCancel.Enabled = true;
                });
            }
            catch(Exception)
            {
                // Any failure while loading shows a message and then closes the dialog.
                MessageBox.Show("Unable to load data file information from the Trigno Personal Monitor.");
                try
                {
                    // BeginInvoke posts the close without blocking this worker thread. It throws
                    // InvalidOperationException when the window handle no longer exists.
                    this.BeginInvoke((MethodInvoker)delegate { this.Close(); });
                }
                catch(InvalidOperationException)
                {
                    // The form is already closed or its handle is gone.
                }
            }
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
	        if(this.treeView1.SelectedNode == null)
		        return;
        
	        // Only a protocol root that has data children is refused. A data node, or a protocol
	        // with no data, can be deleted.
	        if(this.treeView1.SelectedNode.Nodes.Count > 0 && this.treeView1.SelectedNode.Level == 0)
	        {
		        MessageBox.Show("The protocol you have selected cannot be deleted, because there is data associated with it.");
		        return;
	        }

            // The Tag is read before the tree is cleared, because clearing removes the selected
            // node.
            this.panelLoading.Visible = true;

            //File to delete
	        FileInfo fileToDelete = (FileInfo)this.treeView1.SelectedNode.Tag;

            //Clear the node list
	        this.treeView1.Nodes.Clear();

            Thread uiThread = new Thread(
                () =>   {
                            try
                            {
                                // Lock sits in a finally block, so it runs even when the delete
                                // throws.
                                TPM.MassStorageDevice.Unlock();
                                try
                                {
                                    File.Delete(fileToDelete.FullName);
                                }
                                finally
                                {
                                    TPM.MassStorageDevice.Lock();
                                }
                            }
                            catch(Exception)
                            {
                                MessageBox.Show("Unable to delete the selected file from the Trigno Personal Monitor.");
                            }
                            // The tree is reloaded whether or not the delete worked, which also
                            // brings back the controls that the load had disabled.
                            this.PopulateTree();
                        } );

	        uiThread.Start();
        }

        private void buttonCloseAndDownload_Click(object sender, EventArgs e)
        {
	        // The list is rebuilt from scratch; the button's DialogResult of OK then becomes the
	        // result of ShowDialog.
	        mFilesToDownload = new List<FileInfo>();

            GetCheckedNodes(treeView1.Nodes);
    
            //Close the form
            Close();
        }

        /// <summary>
        /// Walks the tree depth-first and adds the Tag of each checked node, at any level, in
        /// display order.
        /// </summary>
        private void GetCheckedNodes(TreeNodeCollection treeNodeCollection)
        {
            foreach(TreeNode Node in treeNodeCollection)
            {
                if(Node.Checked)
                    mFilesToDownload.Add((FileInfo)Node.Tag);
                GetCheckedNodes(Node.Nodes);
            }
        }

        /// <summary>
        /// FilesToDownload is left as it was, which is null unless the download button was clicked
        /// earlier.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
	        Close();
        }

        private void cb_deleteAfterImport_CheckedChanged(object sender, EventArgs e)
        {
            // Saves the choice to the preferences as soon as the box is toggled.
            this.deleteFilesAfterImport = this.cb_deleteAfterImport.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Image index 0 is the protocol icon and 1 the data icon, which matches
        /// the indexes set in PopulateTree. The loading panel starts hidden, and Escape triggers
        /// the Cancel button.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TpmManageProtocolsDlg));
            this.buttonCancel = new Button();
            this.treeView1 = new TreeView();
            this.imageList1 = new ImageList(this.components);
            this.label1 = new Label();
            this.buttonCloseAndDownload = new Button();
            this.buttonDelete = new Button();
            this.pictureBox1 = new PictureBox();
            this.label2 = new Label();
            this.panelLoading = new Panel();
            this.cb_deleteAfterImport = new CheckBox();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelLoading.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(439, 374);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 32);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // treeView1
            // 
            this.treeView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.treeView1.CheckBoxes = true;
            this.treeView1.HideSelection = false;
            this.treeView1.ImageIndex = 0;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Location = new Point(12, 44);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.Size = new Size(499, 321);
            this.treeView1.TabIndex = 4;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "protocol16.png");
            this.imageList1.Images.SetKeyName(1, "document.png");
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(381, 32);
            this.label1.TabIndex = 5;
            this.label1.Text = "Select data files to download.  Or, select a protocol to delete.";
            // 
            // buttonCloseAndDownload
            // 
            this.buttonCloseAndDownload.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCloseAndDownload.DialogResult = DialogResult.OK;
            this.buttonCloseAndDownload.Image = Properties.Resources.download_data;
            this.buttonCloseAndDownload.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonCloseAndDownload.Location = new Point(220, 374);
            this.buttonCloseAndDownload.Name = "buttonCloseAndDownload";
            this.buttonCloseAndDownload.Size = new Size(213, 32);
            this.buttonCloseAndDownload.TabIndex = 2;
            this.buttonCloseAndDownload.Text = "Close and Download Selected Data";
            this.buttonCloseAndDownload.TextAlign = ContentAlignment.MiddleRight;
            this.buttonCloseAndDownload.UseVisualStyleBackColor = true;
            this.buttonCloseAndDownload.Click += new EventHandler(this.buttonCloseAndDownload_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonDelete.Image = Properties.Resources.delete;
            this.buttonDelete.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonDelete.Location = new Point(15, 374);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new Size(66, 32);
            this.buttonDelete.TabIndex = 2;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.TextAlign = ContentAlignment.MiddleRight;
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Properties.Resources.throbber;
            this.pictureBox1.Location = new Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(34, 29);
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(40, 9);
            this.label2.Name = "label2";
            this.label2.Size = new Size(54, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Loading...";
            // 
            // panelLoading
            // 
            this.panelLoading.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.panelLoading.Controls.Add(this.label2);
            this.panelLoading.Controls.Add(this.pictureBox1);
            this.panelLoading.Location = new Point(399, 6);
            this.panelLoading.Name = "panelLoading";
            this.panelLoading.Size = new Size(112, 32);
            this.panelLoading.TabIndex = 9;
            this.panelLoading.Visible = false;
            // 
            // cb_deleteAfterImport
            // 
            this.cb_deleteAfterImport.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cb_deleteAfterImport.AutoSize = true;
            this.cb_deleteAfterImport.Location = new Point(260, 412);
            this.cb_deleteAfterImport.Name = "cb_deleteAfterImport";
            this.cb_deleteAfterImport.Size = new Size(133, 17);
            this.cb_deleteAfterImport.TabIndex = 10;
            this.cb_deleteAfterImport.Text = "Delete files after import";
            this.cb_deleteAfterImport.UseVisualStyleBackColor = true;
            this.cb_deleteAfterImport.CheckedChanged += new EventHandler(this.cb_deleteAfterImport_CheckedChanged);
            // 
            // TpmManageProtocolsDlg
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(523, 441);
            this.Controls.Add(this.cb_deleteAfterImport);
            this.Controls.Add(this.panelLoading);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.buttonCloseAndDownload);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.buttonCancel);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "TpmManageProtocolsDlg";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Manage TPM Protocols and Data";
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelLoading.ResumeLayout(false);
            this.panelLoading.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
