/*
 * Supplies the state every stored item shares: a key, name, description, creation and modification
 * dates, and a set of named string properties. It also holds the plumbing that derived types use
 * to save that state. Saving always enters through CommitModifications, which holds a per-item
 * lock while calling the override that runs the actual SQL. LoadProperties and
 * CommitPropertyModifications keep Props in step with a per-type property table whose name and key
 * column the derived class passes in. DBItemFactory builds any item type from a key by reflection,
 * relying on that type's constructor that takes a single long.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace Base
{
    [TypeConverter(typeof(PropertySorter))]
    [DefaultProperty("Key")]
    public abstract class DBItemBase
    {
        #region Base Functionality

        protected DBItemBase()
        {
            // -1 marks an item that has no row yet. Derived commit methods find no row for it,
            // insert one, and then replace the key with the generated ID.
            mKey = -1;
        }

        private string mName;
        [Category("Common"), PropertyOrder(2)]
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// ToString returns this value. Example: an empty Name with Key 42 gives "Key: 42", while a
        /// Name of "Run A" gives "Run A".
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public virtual string DisplayName
        {
            get
            {
                if (String.IsNullOrEmpty(Name))
                    return "Key: " + Key.ToString(CultureInfo.CurrentCulture.NumberFormat);
                else
                    return Name;
            }
        }

        private string mDescription = "";
        [Category("Common"), PropertyOrder(3)]
        public string Description
        {
            get { return mDescription; }
            set { mDescription = value; }
        }

        protected long mKey = -1;
        [Category("Common"), PropertyOrder(1), ReadOnly(true)]
        public long Key
        {
            get { return mKey; }
            set { mKey = value; }
        }

        private DateTime mDateCreated;
        [Category("Common"), PropertyOrder(4), ReadOnly(true),
            DisplayName("Date created")]
        public DateTime DateCreated
        {
            get { return mDateCreated; }
            set { mDateCreated = value; }
        }

        private DateTime mDateModified;
        [Category("Common"), PropertyOrder(5), ReadOnly(true),
            DisplayName("Last modified")]
        public DateTime DateModified
        {
            get { return mDateModified; }
            set { mDateModified = value; }
        }

        /// <summary>
        /// The getter and setter lock only the read or swap of the reference; changes made through
        /// the returned set are not covered by itemSync.
        /// </summary>
        private PersistentPropertySet mProps = new PersistentPropertySet();
        [Category("Common"), PropertyOrder(6), DisplayName("Properties")]
        public PersistentPropertySet Props
        {
            get
            {
                lock (itemSync)
                    return mProps;
            }
            set
            {
                lock (itemSync)
                    mProps = value;
            }
        }

        /// <summary>
        /// Shared by CommitModifications and the Props accessors. Calls to Props made inside a
        /// commit already hold this lock, which works because a thread can re-enter a Monitor lock
        /// it already owns.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        private Object itemSync = new Object();

        public override string ToString()
        {
            return DisplayName;
        }

        #endregion

        /// <summary>
        /// Serialises commits of the same item across threads; two different items can still commit
        /// at the same time.
        /// </summary>
        public void CommitModifications()
        {
            lock (itemSync)
            {
                CommitModificationsInternal();
            }
        }

        /// <summary>
        /// A type that does not override this cannot be saved; the call throws
        /// NotSupportedException.
        /// </summary>
        protected virtual void CommitModificationsInternal()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Replaces Props with the rows of the given property table whose key column equals Key.
        /// The table and column names are concatenated into the SQL because parameters can only
        /// carry values, so callers pass fixed literals. If a name appears twice, the later row
        /// overwrites the earlier one.
        /// </summary>
        protected void LoadProperties(SqlCeConnection inConn, String inPropTableName,
            String inPropColumnName)
        {
            Props.Clear();
            SqlCeCommand comm = new SqlCeCommand("SELECT Name, Data FROM " + inPropTableName +
                " WHERE " + inPropColumnName + "=@id", inConn);
            comm.Parameters.Add("@id", Key);
            SqlCeDataReader reader = comm.ExecuteReader();
            while (reader.Read())
            {
                Props[(String)reader[0]] = (String)reader[1];
            }
        }

        /// <summary>
        /// Brings the property table in line with Props in three passes: read what is stored,
        /// delete names that are no longer in Props, then update names already stored and insert
        /// the rest. Example: stored {a:1, b:2} and Props {b:3, c:4} delete a, update b to 3 and
        /// insert c. This must run after Key is final, so for a new item it comes after the
        /// identity is read.
        /// </summary>
        protected void CommitPropertyModifications(SqlCeConnection inConn, String inPropTableName,
            String inPropColumnName)
        {
            // first get a list of all the keys and values in the database
            Dictionary<String, String> dbItems = new Dictionary<string, string>();
            SqlCeCommand comm = new SqlCeCommand("SELECT Name, Data FROM " + inPropTableName +
                " WHERE " + inPropColumnName + "=@id", inConn);
            comm.Parameters.Add("@id", Key);
            SqlCeDataReader reader = comm.ExecuteReader();
            while (reader.Read())
            {
                dbItems[(String)reader[0]] = (String)reader[1];
            }
            // now delete items if they are not there in our Props property.
            foreach (KeyValuePair<String, String> pair in dbItems)
            {
                // dbItems is filled completely before this loop, so deleting rows here does not
                // disturb what was read.
                if (!Props.ContainsKey(pair.Key))
                {
                    comm = new SqlCeCommand("DELETE FROM " + inPropTableName + " WHERE "
                        + inPropColumnName + "=@id AND Name=@name", inConn);
                    comm.Parameters.Add("@id", Key);
                    comm.Parameters.Add("@name", pair.Key);
                    comm.ExecuteNonQuery();
                }
            }
            // now iterate our dictionary and update or insert using the String Data in
            // the dictionary (avoids all those conversions. less flexible, though).
            foreach (KeyValuePair<String, String> pair in Props)
            {
                if (dbItems.ContainsKey(pair.Key))
                {
                    comm = new SqlCeCommand("UPDATE " + inPropTableName +
                        " SET Data=@data WHERE " + inPropColumnName + "=@id" +
                        " AND Name=@name", inConn);
                    comm.Parameters.Add("@id", Key);
                    comm.Parameters.Add("@name", pair.Key);
                    comm.Parameters.Add("@data", pair.Value);
                    comm.ExecuteNonQuery();
                }
                else
                {
                    comm = new SqlCeCommand("INSERT INTO " + inPropTableName +
                        " (" + inPropColumnName + ", Name, Data) VALUES (@id, @name, @data)", inConn);
                    comm.Parameters.Add("@id", Key);
                    comm.Parameters.Add("@name", pair.Key);
                    comm.Parameters.Add("@data", pair.Value);
                    comm.ExecuteNonQuery();
                }
            }
        }
    }

    /// <summary>
    /// CreateItemFromKey passes a single long to Activator.CreateInstance, which picks T's
    /// constructor taking one long; for the item types here, that is the load-by-key constructor. A
    /// type without such a constructor makes the call throw MissingMethodException.
    /// </summary>
    public class DBItemFactory<T> where T : DBItemBase
    {
        public static T CreateItemFromKey(long i)
        {
            return (T)Activator.CreateInstance
                (typeof(T), new object[] { i });
        }
    }
}
