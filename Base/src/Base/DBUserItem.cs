/*
 * Represents a person as a row of the EWUser table in a SQL Server Compact database. The row holds
 * names, sex, date of birth, weight, height, an operator flag, two address lines and a picture.
 * The key constructor loads the row and its EWUserProp properties. CommitModificationsInternal
 * inserts or updates the row depending on whether the key exists, then reads back the timestamps
 * set by the database and commits the properties. The picture is stored as text, converted by
 * Utilities.MakeStringFromImage on save and MakeImageFromString on load; the collection class only
 * binds to the EWUser table.
 */
using System;
using System.Data.SqlServerCe;
using System.Drawing;
using System.ComponentModel;
using Utilities;

namespace Base
{
    public class DBUserItem : DBItemBase
    {
        // members
        private String mFirstName = "";
        private String mLastName = "";
        private Boolean mIsSexMale = true;
        /// <summary>
        /// Default derived from DateTime.MaxValue by subtracting 7950 years. It stays in place for
        /// users built by the name-only constructors until DateOfBirth is set.
        /// </summary>
        private DateTime mDateOfBirth = DateTime.MaxValue.AddYears(-7950);
        /// <summary>
        /// Weight and height start at 0 and are stored exactly as set, with no range check or
        /// conversion.
        /// </summary>
        private int mWeightLbs;
        private int mHeightInches;
        private Boolean mIsOperator = true;
        private String mAddressLine1 = "";
        private String mAddressLine2 = "";
        /// <summary>
        /// Every new instance starts with the users image from the project resources; a loaded row
        /// replaces it with the image decoded from its stored text.
        /// </summary>
        private Image mPicture = Properties.Resources.users;

        // interface
        public DBUserItem() : this("Default") {}

        /// <summary>
        /// Sets only Name, and every other field keeps its declared default. The key is left as the
        /// base class sets it, so a commit inserts a new row unless that key already exists.
        /// </summary>
        public DBUserItem(String inName)
        {
            this.Name = inName;
        }

        /// <summary>
        /// Assigns every stored column through its property. inPicture is the image that
        /// MakeStringFromImage converts to text on commit.
        /// </summary>
        public DBUserItem(String inName, String inFirst, String inLast, String inDescription,
            Boolean inIsSexMale, DateTime inDOB, int inWeightLbs, int inHeightInches,
            Boolean inIsOperator, String inAddressLine1, String inAddressLine2, Image inPicture)
        {
            this.Name = inName;
            this.FirstName = inFirst;
            this.LastName = inLast;
            this.Description = inDescription;
            this.IsSexMale = inIsSexMale;
            this.DateOfBirth = inDOB;
            this.WeightLbs = inWeightLbs;
            this.HeightInches = inHeightInches;
            this.IsOperator = inIsOperator;
            this.AddressLine1 = inAddressLine1;
            this.AddressLine2 = inAddressLine2;
            this.Picture = inPicture;
        }

        public DBUserItem(long key)
        {
            // The key is expected to name an existing row. The SELECT column order must match the
            // reader indexes used below.
            mKey = key;
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand(
                    @"SELECT 
                    Name, FirstName, LastName, Description,
                    IsSexMale, DateOfBirth, WeightLbs, HeightInches,
                    IsOperator, AddressLine1, AddressLine2, Picture,
                    DateCreated, DateModified FROM EWUser WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                this.Name = (String)reader[0];
                this.FirstName = (String)reader[1];
                this.LastName = (String)reader[2];
                this.Description = (String)reader[3];
                this.IsSexMale = (Boolean)reader[4];
                this.DateOfBirth = (DateTime)reader[5];
                // These are unboxed as int, so the columns must hold 32-bit integers; a boxed long
                // or short would throw InvalidCastException.
                this.WeightLbs = (int)reader[6];
                this.HeightInches = (int)reader[7];
                this.IsOperator = (Boolean)reader[8];
                this.AddressLine1 = (String)reader[9];
                this.AddressLine2 = (String)reader[10];
                // MakeImageFromString reverses the MakeStringFromImage call in
                // CommitModificationsInternal, so the two must stay compatible.
                this.Picture = Utilities.Utilities.MakeImageFromString((String)reader[11]);
                this.DateCreated = (DateTime)reader[12];
                this.DateModified = (DateTime)reader[13];
                // Uses the same property table and column names as CommitPropertyModifications at
                // the end of CommitModificationsInternal, so the two calls must change together.
                LoadProperties(conn, "EWUserProp", "EWUserID");
            }
            catch (SqlCeException ex)
            {
                // Only SqlCeException is wrapped in DBException; cast or image-conversion errors
                // propagate unchanged.
                throw new DBException(ex);
            }
        }

        /// <summary>
        /// Category groups the user fields, and PropertyOrder numbers them 101 to 109 in
        /// declaration order.
        /// </summary>
        [Category("User Specific")]
        [PropertyOrder(101)]
        [DisplayName("First name")]
        public String FirstName
        {
            get { return mFirstName; }
            set { mFirstName = value; }
        }
        [Category("User Specific")]
        [PropertyOrder(102)]
        [DisplayName("Last name")]
        public String LastName
        {
            get { return mLastName; }
            set { mLastName = value; }
        }
        [Category("User Specific")]
        [PropertyOrder(103)]
        [DisplayName("Is this user male?")]
        [TypeConverter(typeof(BooleanYesNoConverter))]
        public Boolean IsSexMale
        {
            get { return mIsSexMale; }
            set { mIsSexMale = value; }
        }
        [Category("User Specific")]
        [PropertyOrder(104)]
        [DisplayName("User date of birth")]
        public DateTime DateOfBirth
        {
            get { return mDateOfBirth; }
            set { mDateOfBirth = value; }
        }
        [Category("User Specific")]
        [PropertyOrder(105)]
        [DisplayName("User weight in lbs")]
        public int WeightLbs
        {
            get { return mWeightLbs; }
            set { mWeightLbs = value; }
        }
        [Category("User Specific")]
        [PropertyOrder(106)]
        [DisplayName("User height in inches")]
        public int HeightInches
        {
            get { return mHeightInches; }
            set { mHeightInches = value; }
        }
        [Category("User Specific")]
        [PropertyOrder(107)]
        [DisplayName("Is this user an operator?")]
        [TypeConverter(typeof(BooleanYesNoConverter))]
        public Boolean IsOperator
        {
            get { return mIsOperator; }
            set { mIsOperator = value; }
        }
        [Category("User Specific")]
        [PropertyOrder(108)]
        [DisplayName("Address line 1")]
        public String AddressLine1
        {
            get { return mAddressLine1; }
            set { mAddressLine1 = value; }
        }
        [Category("User Specific")]
        [PropertyOrder(109)]
        [DisplayName("Address line 2")]
        public String AddressLine2
        {
            get { return mAddressLine2; }
            set { mAddressLine2 = value; }
        }
        /// <summary>
        /// Kept out of XML serialization; in the database the image is held as text produced by the
        /// Utilities conversion.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Image Picture
        {
            get { return mPicture; }
            set { mPicture = value; }
        }

        protected override void CommitModificationsInternal()
        {
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand(
                    @"SELECT COUNT(*) FROM EWUser
                    WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", this.Key);
                // A count of 0 selects the INSERT; otherwise the existing row is updated in place,
                // and only the UPDATE adds @id.
                int count = (int)cmd.ExecuteScalar();
                if (count == 0)
                {
                    cmd = new SqlCeCommand(
                       @"INSERT INTO EWUser
                        (Name, FirstName, LastName, Description,
                        IsSexMale, DateOfBirth, WeightLbs, HeightInches,
                        IsOperator, AddressLine1, AddressLine2, Picture,
                        DateCreated, DateModified)
                        VALUES
                        (@name, @first, @last, @desc, 
                        @ismale, @dob, @weight, @height,
                        @isoperator, @addr1, @addr2, @pic,
                        GETDATE(), GETDATE())", conn);
                }
                else
                {
                    cmd = new SqlCeCommand(
                        @"UPDATE EWUser SET
                        Name=@name, FirstName=@first, LastName=@last, Description=@desc,
                        IsSexMale=@ismale, DateOfBirth=@dob, WeightLbs=@weight, HeightInches=@height,
                        IsOperator=@isoperator, AddressLine1=@addr1, AddressLine2=@addr2, Picture=@pic,
                        DateModified=GETDATE()
                        WHERE ID=@id", conn);
                    cmd.Parameters.Add("@id", this.Key);
                }
                cmd.Parameters.Add("@name", this.Name);
                cmd.Parameters.Add("@first", this.FirstName);
                cmd.Parameters.Add("@last", this.LastName);
                cmd.Parameters.Add("@desc", this.Description);
                cmd.Parameters.Add("@ismale", this.IsSexMale);
                // Stored as given, including the field-initializer default when the date was never
                // set.
                cmd.Parameters.Add("@dob", this.DateOfBirth);
                cmd.Parameters.Add("@weight", this.WeightLbs);
                cmd.Parameters.Add("@height", this.HeightInches);
                cmd.Parameters.Add("@isoperator", this.IsOperator);
                cmd.Parameters.Add("@addr1", this.AddressLine1);
                cmd.Parameters.Add("@addr2", this.AddressLine2);
                // The image becomes text here, and the key constructor turns it back into an
                // image.
                cmd.Parameters.Add("@pic", Utilities.Utilities.MakeStringFromImage(this.Picture));
                cmd.ExecuteNonQuery();
                if (count == 0)
                {
                    cmd = new SqlCeCommand("SELECT @@IDENTITY", conn);
                    // Read directly after the INSERT on the same connection; the decimal identity
                    // is converted to long and becomes the key.
                    this.mKey = (long)((decimal)cmd.ExecuteScalar());
                }

                // Reading the dates back gives the object the GETDATE() timestamps just written
                // for both insert and update.
                cmd = new SqlCeCommand(
                    @"SELECT DateCreated, DateModified FROM
                    EWUser WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", this.Key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                this.DateCreated = (DateTime)reader[0];
                this.DateModified = (DateTime)reader[1];
                // Properties are committed last, once mKey already holds a new row's identity.
                CommitPropertyModifications(conn, "EWUserProp", "EWUserID");
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }
    }

    /// <summary>
    /// Only fixes the table name EWUser for DBCollectionBase and adds no members of its own.
    /// </summary>
    public class DBUserCollection : DBCollectionBase<DBUserItem>
    {
        public DBUserCollection() : base("EWUser") { }
    }
}
