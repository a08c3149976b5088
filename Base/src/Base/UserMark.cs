/*
 * Maps rows of the EWUserMark table in a SQL Server CE database to user mark objects and back.
 * Each mark records a dataset link, sensor, sample number, movable flag and colour, and the colour
 * is stored as HTML colour text. The key constructor loads one row, and
 * CommitModificationsInternal either inserts or updates the row and then reads back the
 * database-assigned key and dates. DBUserMarkCollection answers per-dataset sample-range queries
 * and keeps the last result set. It filters that cached set in memory for any narrower range, and
 * Add keeps the cache current as new marks arrive.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Drawing;
using System.ComponentModel;

namespace Base
{
    public class DBUserMarkItem : DBItemBase
    {
        long mForDataset;
        string mSensor;
        long mSampleNumber;
        bool mMovable;
        Color mColor;

        /// <summary>
        /// Defaults are dataset 0, empty strings, sample 0, not movable and black.
        /// </summary>
        public DBUserMarkItem() : this(0, "", "", "", 0, false, Color.Black) { }
        public DBUserMarkItem(long inForDataset, string inName, string inDescription, string inSensor,
            long inSampleNumber, bool inMovable, Color inColor)
        {
            ForDataset = inForDataset;
            Name = inName;
            Description = inDescription;
            Sensor = inSensor;
            SampleNumber = inSampleNumber;
            Movable = inMovable;
            Color = inColor;
        }
        /// <summary>
        /// Loads the mark whose row ID equals key, and sets mKey first so Key is valid afterwards.
        /// </summary>
        public DBUserMarkItem(long key)
        {
            mKey = key;

            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand(@"SELECT 
                    EWDatasetID, Name, Description, Sensor, SampleNumber, Movable, ColorHexCode,
                    DateCreated, DateModified FROM EWUserMark WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", key);
                SqlCeDataReader rdr = cmd.ExecuteReader();
                // Columns are read by position, so the casts below must follow the SELECT column
                // order.
                rdr.Read();
                ForDataset = (long)rdr[0];
                Name = (string)rdr[1];
                Description = (string)rdr[2];
                Sensor = (string)rdr[3];
                SampleNumber = (long)rdr[4];
                Movable = (bool)rdr[5];
                // Parses the text written by ColorTranslator.ToHtml during commit, so a colour
                // survives a save and reload.
                Color = ColorTranslator.FromHtml((string)rdr[6]);
                DateCreated = (DateTime)rdr[7];
                DateModified = (DateTime)rdr[8];
            }
            catch (SqlCeException e)
            {
                // Wraps the SQL CE error so callers only need to handle DBException.
                throw new DBException(e);
            }
        }

        /// <summary>
        /// These attributes make a property grid show the mark fields in one category, in the order
        /// 101 to 105.
        /// </summary>
        [Category("User Mark Specific"), PropertyOrder(101), DisplayName("Dataset Link")]
        public long ForDataset
        {
            get { return mForDataset; }
            set { mForDataset = value; }
        }
        [Category("User Mark Specific"), PropertyOrder(102), DisplayName("Sensor")]
        public string Sensor
        {
            get { return mSensor; }
            set { mSensor = value; }
        }
        [Category("User Mark Specific"), PropertyOrder(103), DisplayName("Sample Number")]
        public long SampleNumber
        {
            get { return mSampleNumber; }
            set { mSampleNumber = value; }
        }
        [Category("User Mark Specific"), PropertyOrder(104), DisplayName("Movable")]
        public bool Movable
        {
            get { return mMovable; }
            set { mMovable = value; }
        }
        [Category("User Mark Specific"), PropertyOrder(105), DisplayName("Color")]
        public Color Color
        {
            get { return mColor; }
            set { mColor = value; }
        }


        /// <summary>
        /// Works as an upsert: it inserts when no row has this Key, otherwise it updates that row,
        /// and either way it refreshes the dates from the database.
        /// </summary>
        protected override void CommitModificationsInternal()
        {
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();

                SqlCeCommand cmd = new SqlCeCommand(@"SELECT COUNT(*) FROM EWUserMark
                    WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);

                // In SQL CE, COUNT(*) comes back as an int, so this cast matches the scalar type.
                int count = (int)cmd.ExecuteScalar();
                if (count == 0)
                {
                    // The dates come from GETDATE() on the database side, which is why they are
                    // read back at the end.
                    cmd = new SqlCeCommand(@"INSERT INTO EWUserMark
                        (EWDatasetID, Name, Description, Sensor,
                        SampleNumber, Movable, ColorHexCode,
                        DateCreated, DateModified)
                        VALUES
                        (@datasetid, @name, @desc, @chan,
                        @sample, @move, @color,
                        GETDATE(), GETDATE())", conn);
                }
                else
                {
                    cmd = new SqlCeCommand(@"UPDATE EWUserMark SET
                        EWDatasetID=@datasetid, Name=@name, Description=@desc, Sensor=@chan,
                        SampleNumber=@sample, Movable=@move, ColorHexCode=@color,
                        DateModified=GETDATE()
                        WHERE ID=@id", conn);
                    // Only the UPDATE needs @id, because the INSERT leaves the ID to the table's
                    // identity column.
                    cmd.Parameters.Add("@id", Key);
                }
                cmd.Parameters.Add("@datasetid", ForDataset);
                cmd.Parameters.Add("@name", Name);
                cmd.Parameters.Add("@desc", Description);
                cmd.Parameters.Add("@chan", Sensor);
                cmd.Parameters.Add("@sample", SampleNumber);
                cmd.Parameters.Add("@move", Movable);
                cmd.Parameters.Add("@color", ColorTranslator.ToHtml(Color));
                cmd.ExecuteNonQuery();

                if (count == 0)
                {
                    // @@IDENTITY gives the last identity value generated on this connection,
                    // returned as a decimal. It must run right after the insert and before the
                    // date read, because that read looks the row up by Key.
                    cmd = new SqlCeCommand("SELECT @@IDENTITY", conn);
                    mKey = Decimal.ToInt64((decimal)cmd.ExecuteScalar());
                }

                // Reloads both timestamps so the object holds the values the database actually
                // stored.
                cmd = new SqlCeCommand(@"SELECT DateCreated, DateModified FROM
                    EWUserMark WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                SqlCeDataReader rdr = cmd.ExecuteReader();
                rdr.Read();
                DateCreated = (DateTime)rdr[0];
                DateModified = (DateTime)rdr[1];
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }
        }
    }

    public class DBUserMarkCollection : DBCollectionBase<DBUserMarkItem>
    {
        /// <summary>
        /// At -1, these cache keys match no query for any dataset other than -1, so the first call
        /// reads from the database.
        /// </summary>
        long mCacheT1 = -1;
        long mCacheT2 = -1;
        long mCacheDataset = -1;
        List<DBUserMarkItem> mCacheResults = new List<DBUserMarkItem>();

        public DBUserMarkCollection()
            : base("EWUserMark")
        {
        }

        /// <summary>
        /// Returns marks of the dataset whose SampleNumber lies in the inclusive range t1..t2. It
        /// reuses the cached result for the same range, filters it for a narrower range, and
        /// queries the database otherwise.
        /// </summary>
        public List<DBUserMarkItem> FindMarksByTime(long dataset, long t1, long t2)
        {
            if (dataset == mCacheDataset && t1 == mCacheT1 && t2 == mCacheT2)
            {
                // Returns the cached list instance itself, not a copy.
                return mCacheResults;
            }
            // Example: with 100..500 cached, a call for 200..300 keeps only cached marks whose
            // samples are 200 to 300. The cache keys stay at 100..500 because this path returns
            // before they are set.
            if (dataset == mCacheDataset && t1 >= mCacheT1 && t2 <= mCacheT2)
            {
                List<DBUserMarkItem> inside = new List<DBUserMarkItem>();
                for (int i = 0; i < mCacheResults.Count; i++)
                {
                    if (mCacheResults[i].SampleNumber >= t1 && mCacheResults[i].SampleNumber <= t2)
                    {
                        inside.Add(mCacheResults[i]);
                    }
                }
                return inside;
            }
            else
            {
                lock (collectionSync)
                {
                    // Clears the cache before reloading, so a failed query leaves it empty instead
                    // of stale.
                    mCacheResults.Clear();
                    SqlCeConnection conn = null;
                    try
                    {
                        conn = DB.Get().GetConnection();
                        SqlCeCommand cmd = new SqlCeCommand(@"SELECT 
                    ID FROM EWUserMark WHERE EWDatasetID=@ds
                    AND SampleNumber>=@t1 AND SampleNumber<= @t2", conn);
                        cmd.Parameters.Add("@ds", dataset);
                        cmd.Parameters.Add("@t1", t1);
                        cmd.Parameters.Add("@t2", t2);
                        SqlCeDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            // Loads each mark through the key constructor, which runs one more
                            // query per ID.
                            mCacheResults.Add(new DBUserMarkItem((long)rdr[0]));
                        }
                    }
                    catch (SqlCeException e)
                    {
                        throw new DBException(e);
                    }
                }
            }
            // The cache keys are only reached after a database reload, and they record the range
            // that mCacheResults now covers.
            mCacheT1 = t1;
            mCacheT2 = t2;
            mCacheDataset = dataset;
            return mCacheResults; 
        }
        public override void Add(DBUserMarkItem inNewItem)
        {
            // After the base add, the item goes into the cache if it falls inside the cached
            // dataset and range. Later cached lookups then include it without a reload.
            base.Add(inNewItem);
            if (inNewItem.ForDataset == mCacheDataset && 
                inNewItem.SampleNumber >= mCacheT1 &&
                inNewItem.SampleNumber <= mCacheT2)
            {
                lock (collectionSync)
                {
                    mCacheResults.Add(inNewItem);
                }
            }
        }
    }
}
