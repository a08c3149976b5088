using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Base;
using Utilities;

namespace DF
{
    /// <summary>
    /// Finished output data shared on this object, including user articulated
    /// markers, etc.
    /// </summary>
    public class DFFeedback
    {
        /// <summary>
        /// Init fresh object.
        /// </summary>
        public DFFeedback()
        {
        }

        /// <summary>
        /// Present a modal dialog which allows the post-user to process the 
        /// marker.
        /// </summary>
        public void PromptEditUserMarker(DBUserMarkItem inEdit, List<string> inSensors, string formattedTimeStr)
        {
            AddUserMarkerDialog dlg = new AddUserMarkerDialog(inEdit, inSensors, formattedTimeStr);
            // Edit mode lets the dialog return No, which this method treats as a delete request.
            dlg.ConvertToEditMode();
            DialogResult dr = dlg.ShowDialog(Sysout.MF);
            if (dr == DialogResult.OK)
            {
                // Commit to DB
                dlg.UserMark.CommitModifications();
                // The changed marker is committed and then broadcast. A cancelled dialog leaves
                // the database untouched and raises no event.
                RaiseUserMarkerChanged(dlg.UserMark, UserMarkerEventType.eChanged);
            }
            else if( dr == DialogResult.No)
            {
                // delete it
                Base.DB.Get().UserMarkCollection.Delete(dlg.UserMark);
                // Deletion is broadcast with a null item, so listeners must handle a null mItem
                // for eDeleted.
                RaiseUserMarkerChanged(null, UserMarkerEventType.eDeleted);
            }
        }

        /// <summary>
        /// Put a prototype in a dialog, and edit in place.
        /// </summary>
        public void PromptAddUserMarker(DBUserMarkItem inProto, List<string> inSensors, string formattedTimeStr)
        {
            AddUserMarkerDialog dlg = new AddUserMarkerDialog(inProto, inSensors, formattedTimeStr);
            if (dlg.ShowDialog(Sysout.MF) == DialogResult.OK)
            {
                // Commit to DB
                dlg.UserMark.CommitModifications();
                Base.DB.Get().UserMarkCollection.Add(dlg.UserMark);
                RaiseUserMarkerChanged(dlg.UserMark, UserMarkerEventType.eAdded);
            }
        }

        /// <summary>
        /// Get a list of marks that are in range inclusively. 
        /// </summary>
        public List<DBUserMarkItem> GetUserMarksInRange(SampleTime t1, SampleTime t2)
        {
            // With no current dataset there is nothing to query, and an empty list is returned
            // rather than null.
            if (DFController.Get().DFStorageManagerBlock.CurrentDataset == null)
                return new List<DBUserMarkItem>();

            // Sample times are cast to long for the database query, and the range includes both
            // ends.
            return Base.DB.Get().UserMarkCollection.FindMarksByTime((long)DFController.Get().DFStorageManagerBlock.CurrentDataset.Key, 
                (long)t1, (long)t2);
        }

        /// <summary>
        /// Interface used by experiment control code, etc.
        /// </summary>
        public void AddUserMarker(DBUserMarkItem item)
        {
            // This adds directly with no dialog and no CommitModifications, so the caller must
            // pass a finished item.
            Base.DB.Get().UserMarkCollection.Add(item);
            RaiseUserMarkerChanged(item, UserMarkerEventType.eAdded);
        }

        /// <summary>
        /// Broadcast delegate
        /// </summary>
        private void RaiseUserMarkerChanged(DBUserMarkItem item, UserMarkerEventType type)
        {
            // Listeners run on the calling thread. For the dialog paths that is the UI thread.
            if (this.UserMarkerChanged != null)
                this.UserMarkerChanged(this, new UserMarkerEventArgs(item, type));
        }

        #region UserMarker changed event
        /// <summary>
        /// Delegate definitions -- only one listener at present is
        /// expected because this sits on the 'output gate' of the
        /// dataflow system.
        /// </summary>
        public delegate void UserMarkerEvent(object sender, UserMarkerEventArgs e);

        /// <summary>
        /// Change notification event for user marks. This is not optimal as involves
        /// notifying EVERY listener when marks are added, modified or delete.
        /// </summary>
        public event UserMarkerEvent UserMarkerChanged;

        /// <summary>
        /// Event args for user mark changed
        /// </summary>
        public class UserMarkerEventArgs : EventArgs
        {
            public DBUserMarkItem mItem;
            public UserMarkerEventType mType;

            public UserMarkerEventArgs(DBUserMarkItem inItem, UserMarkerEventType inType)
            {
                mItem = inItem;
                mType = inType;
            }
        }

        /// <summary>
        /// Defines message type
        /// </summary>
        public enum UserMarkerEventType
        {
            eAdded,
            eDeleted,
            eChanged
        }

        #endregion
    }
}
