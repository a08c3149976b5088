/*
 * Stores a named configuration object for a test description and project in a SQL Server Compact
 * table, and reads it back. Building an instance from a key loads the row's plain columns. The
 * configuration blob is fetched and turned back into an object only when ConfigObject is first
 * read. A commit serializes the object to base64 text of gzipped BinaryFormatter output, then
 * inserts or updates the row. Reading the blob goes through Binder, which finds the named assembly
 * among those already loaded and refuses any type outside a fixed set. The collection class adds
 * the project id column, on construction, to tables that lack it.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.IO.Compression;

namespace Base
{
    /// <summary>
    /// One EWTestDescriptionConfig row. The configuration is held twice: as stored text in
    /// mConfigObject and as an object. A null text with a non-null object means the object must be
    /// serialized on commit. Both null means the blob has not been loaded yet.
    /// </summary>
    public class DBTestDescriptionConfig : DBItemBase
    {
        // members
        private string mConfigObject;
        /// <summary>
        /// Deserialized form of mConfigObject. Null also serves as the "not loaded" marker for the
        /// lazy getter.
        /// </summary>
        private object mConfigObjectDeserialized;
        private long mTestDescriptionLink;
        private long mProjectLink;

        // interface
        public DBTestDescriptionConfig()
            : this("Default", "", new object(), 0, 0) { }
        /// <summary>
        /// Assigning through the ConfigObject setter leaves the text null, so the first commit
        /// serializes inConfig.
        /// </summary>
        public DBTestDescriptionConfig(String inName, String inDescription, Object inConfig, 
            long inTestDescId, long inProjectId)
        {
            this.Name = inName;
            this.Description = inDescription;
            this.ConfigObject = inConfig;
            this.TestDescriptionLink = inTestDescId;
            this.ProjectLink = inProjectId;
        }

        /// <summary>
        /// This takes the key for the test description config row in the DB and fills in the class data members
        /// </summary>
        /// <param name="key"></param>

        public DBTestDescriptionConfig(long key)
        {
            // The ConfigObject column is deliberately not selected here. Both configuration fields
            // are set to null so that the getter or a commit fetches it later.
            mKey = key;
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand(
                    @"SELECT 
                    Name, Description, EWTestDescriptionID, EWProjectID,
                    DateCreated, DateModified FROM EWTestDescriptionConfig WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                this.Name = (String)reader[0];
                this.Description = (String)reader[1];
                mConfigObject = null;
                mConfigObjectDeserialized = null;
                this.TestDescriptionLink = (long)reader[2];
                this.ProjectLink = (long)reader[3];
                this.DateCreated = (DateTime)reader[4];
                this.DateModified = (DateTime)reader[5];
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }

        public String ConfigObjectRaw
        {
            get { return mConfigObject; }
            // The string is decoded at once: base64, then gunzip, then deserialize through Binder.
            // A malformed string or a refused type throws here. Because the text field is assigned
            // first, after such a throw it holds the new string while the object field keeps its
            // old value.
            set 
            { 
                mConfigObject = value;
                GZipStream strm = new GZipStream(new MemoryStream(Convert.FromBase64String(mConfigObject)),
                    CompressionMode.Decompress);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter format =
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                format.Binder = new Binder();
                mConfigObjectDeserialized = format.Deserialize(strm);
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public Object ConfigObject
        {
            get
            {
                // The stored blob is fetched by mKey, so the result reflects the saved row, not
                // unsaved edits. A configuration that deserializes to null is refetched on every
                // read.
                if (mConfigObjectDeserialized == null)
                {
                    SqlCeConnection conn = null;
                    try
                    {
                        conn = DB.Get().GetConnection();
                        SqlCeCommand cmd = new SqlCeCommand(
                            @"SELECT ConfigObject FROM EWTestDescriptionConfig WHERE ID=@id", conn);
                        cmd.Parameters.Add("@id", mKey);
                        SqlCeDataReader reader = cmd.ExecuteReader();
                        reader.Read();
                        mConfigObject = (String)reader[0];
                    }
                    catch (SqlCeException ex)
                    {
                        throw new DBException(ex);
                    }
                    // de-serialize										
                    GZipStream strm = new GZipStream(new MemoryStream(Convert.FromBase64String(mConfigObject)),
                        CompressionMode.Decompress);
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter format =
                        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    format.Binder = new Binder();
                    mConfigObjectDeserialized = format.Deserialize(strm);
                }
                return mConfigObjectDeserialized;
            }
            set
            {
                // Clearing the text forces the next commit to serialize this object instead of
                // writing the old text.
                mConfigObjectDeserialized = value;
                mConfigObject = null;
            }
        }

        public long TestDescriptionLink
        {
            get { return mTestDescriptionLink; }
            set { mTestDescriptionLink = value; }
        }

        public long ProjectLink
        {
            get { return mProjectLink; }
            set { mProjectLink = value; }
        }

        protected override void CommitModificationsInternal()
        {
            // Both fields are null only for an instance built from a key whose ConfigObject was
            // never read. Reading it loads the stored text and object, so the update writes back
            // the same configuration rather than a null one.
            if (mConfigObject == null && mConfigObjectDeserialized == null)
            {
                Object dum = this.ConfigObject;
            }
            // serialize
            if (mConfigObject == null)
            {
                MemoryStream mem = new MemoryStream();
                GZipStream strm = new GZipStream(mem, CompressionMode.Compress);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter format =
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // Writing needs no Binder; the type checks apply only when reading back.
                format.Serialize(strm, mConfigObjectDeserialized);
                strm.Flush();
                // Closing the gzip stream writes its final block into mem. MemoryStream.ToArray
                // still works after the stream is closed, so the full compressed bytes are
                // encoded.
                strm.Close();
                mConfigObject = Convert.ToBase64String(mem.ToArray());
            }

            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand(
                    @"SELECT COUNT(*) FROM EWTestDescriptionConfig
                    WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", this.Key);
                // No row with this key means an insert; otherwise the existing row is updated in
                // place.
                int count = (int)cmd.ExecuteScalar();
                if (count == 0)
                {
                    cmd = new SqlCeCommand(
                       @"INSERT INTO EWTestDescriptionConfig
                        (Name, Description, ConfigObject, EWTestDescriptionID, EWProjectID, DateCreated, DateModified)
                        VALUES
                        (@name, @description, @config, @testid, @proj, GETDATE(), GETDATE())", conn);
                }
                else
                {
                    cmd = new SqlCeCommand(
                        @"UPDATE EWTestDescriptionConfig SET 
                        Name=@name, Description=@description, 
                        ConfigObject=@config, EWTestDescriptionID=@testid, EWProjectID=@proj, DateModified=GETDATE()
                        WHERE ID=@id", conn);
                    // @id is added only here because the INSERT text has no @id placeholder; ID is
                    // left to the database.
                    cmd.Parameters.Add("@id", this.Key);
                }
                cmd.Parameters.Add("@name", this.Name);
                cmd.Parameters.Add("@description", this.Description);
                cmd.Parameters.Add("@config", this.mConfigObject);
                cmd.Parameters.Add("@testid", this.TestDescriptionLink);
                cmd.Parameters.Add("@proj", this.ProjectLink);
                cmd.ExecuteNonQuery();
                if (count == 0)
                {
                    // @@IDENTITY on the same connection gives the ID just generated. The double
                    // cast shows it arrives as a decimal.
                    cmd = new SqlCeCommand("SELECT @@IDENTITY", conn);
                    this.mKey = (long)((decimal)cmd.ExecuteScalar());
                }

                // Both dates were set by GETDATE() in the database, so they are read back to keep
                // the object in step with the row.
                cmd = new SqlCeCommand(
                    @"SELECT DateCreated, DateModified FROM
                    EWTestDescriptionConfig WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", this.Key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                this.DateCreated = (DateTime)reader[0];
                this.DateModified = (DateTime)reader[1];
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }
    }

    /// <summary>
    /// Resolves type names found in a serialized configuration. It looks for assemblies among those
    /// already loaded in the AppDomain and accepts only types that pass IsConfigurationType.
    /// </summary>
    public class Binder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type typeToDeserialize = null;
            // "Asm, Version=..., Culture=..." becomes "Asm". Matching is by simple name only, so
            // whichever loaded build of that assembly is found will be used.
            String sShortAssemblyName = assemblyName.Split(',')[0];
            System.Reflection.Assembly currentAssembly = null;

            if (!mTypeToAssemblyMapping.TryGetValue(sShortAssemblyName, out currentAssembly)) {
                System.Collections.Generic.List<System.Reflection.Assembly> assList =
                    new System.Collections.Generic.List<System.Reflection.Assembly>(
                    AppDomain.CurrentDomain.GetAssemblies());
                // The first loaded assembly with the same simple name is taken and cached. A name
                // with no match is not cached, so it is searched for again on every call.
                assList = assList.FindAll(delegate (System.Reflection.Assembly target) {
                    return (sShortAssemblyName == target.FullName.Split(',')[0]);
                });

                if (assList.Count > 0) {
                    currentAssembly = assList[0];
                    mTypeToAssemblyMapping.Add(sShortAssemblyName, currentAssembly);
                }
            }

            try {
                if (currentAssembly != null)
                    typeToDeserialize = currentAssembly.GetType(typeName);
            }
            catch (Exception) {
                // Generic type names carry the full names of their argument assemblies. Each
                // "Version=" segment, up to and including the next comma, is cut out, and the
                // lookup is retried.
                String sName = typeName;
                while (sName.IndexOf("Version=") != -1) {
                    int nIndexStart = sName.IndexOf("Version=");
                    int nIndexEnd = sName.IndexOf(",", nIndexStart);
                    sName = sName.Substring(0, nIndexStart) + sName.Substring(nIndexEnd + 1);
                }

                if (currentAssembly != null)
                    typeToDeserialize = currentAssembly.GetType(sName);
            }

            // Only the types that stored configurations are made of are read; any other is refused
            // rather than left to the formatter to load.
            if (typeToDeserialize == null || !IsConfigurationType(typeToDeserialize))
                throw new System.Runtime.Serialization.SerializationException("Type not allowed in a stored configuration: " + typeName);
            return typeToDeserialize;
        }

        /// <summary>
        /// The product's own types (Base's, and those of the assemblies built on Base: DF and the test
        /// definitions) but delegates, and the framework types they hold, with their elements.
        /// </summary>
        static bool IsConfigurationType(Type t)
        {
            // An array is accepted when its element type is, checked recursively, so int[][]
            // reduces to int.
            if (t.IsArray)
                return IsConfigurationType(t.GetElementType());
            if (t.IsGenericType)
            {
                foreach (Type arg in t.GetGenericArguments())
                    if (!IsConfigurationType(arg))
                        return false;
                // Every type argument must pass first; then the open definition is checked. For
                // example, Dictionary<string, List<int>> passes because string, int, List<> and
                // Dictionary<,> each pass.
                t = t.GetGenericTypeDefinition();
            }
            System.Reflection.AssemblyName own = typeof(Binder).Assembly.GetName();
            // "Own" means this assembly or any assembly that references it by simple name.
            if (t.Assembly == typeof(Binder).Assembly || Array.Exists(t.Assembly.GetReferencedAssemblies(), n => n.Name == own.Name))
                return !typeof(Delegate).IsAssignableFrom(t);
            // EqualityComparer types in System.Collections.Generic are let through because a
            // serialized Dictionary stores its comparer along with its entries.
            return t.IsPrimitive || Array.IndexOf(mFrameworkTypes, t) >= 0
                || (t.Namespace == "System.Collections.Generic" && t.Name.EndsWith("EqualityComparer`1"));
        }

        /// <summary>
        /// Open generic definitions are listed because IsConfigurationType compares generic types
        /// by their definitions. Nullable&lt;&gt; lets nullable value types pass when their
        /// argument does.
        /// </summary>
        static readonly Type[] mFrameworkTypes = {
            typeof(object), typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Guid), typeof(Nullable<>),
            typeof(System.Collections.Generic.List<>), typeof(System.Collections.Generic.Dictionary<,>),
            typeof(System.Collections.Generic.KeyValuePair<,>), typeof(System.Collections.Generic.Queue<>),
            typeof(System.Drawing.Color), typeof(System.Drawing.Bitmap), typeof(System.Drawing.Font),
            typeof(System.Drawing.FontStyle), typeof(System.Drawing.GraphicsUnit) };

        /// <summary>
        /// Static, so the cache of simple name to assembly is shared by every Binder instance and
        /// outlives each deserialization.
        /// </summary>
        static System.Collections.Generic.Dictionary<String, System.Reflection.Assembly> mTypeToAssemblyMapping =
            new System.Collections.Generic.Dictionary<string, System.Reflection.Assembly>();
    }

    public class DBTestDescriptionConfigCollection : DBCollectionBase<DBTestDescriptionConfig>
    {
        /// <summary>
        /// Runs on every construction, so the schema check is repeated each time a collection is
        /// created.
        /// </summary>
        public DBTestDescriptionConfigCollection()
            : base("EWTestDescriptionConfig")
        {
            // older databases may lack the project id column in this table,
            // so it is added here if missing
            String[] cols = DB.GetColumnsInTable(mTableName);
            Boolean found = false;
            foreach (String col in cols)
            {
                // The column name must match exactly, including case.
                if (col == "EWProjectID") { found = true; }
            }
            // there was no project id so we had to add some things to fix it.
            if (!found) 
            {
                SqlCeConnection conn = null;
                try
                {
                    // The shared connection is closed before the table change, and a fresh
                    // connection is then obtained to run it.
                    DB.Get().CloseConnection();
                    conn = DB.Get().GetConnection();
                    // first fix the column
                    SqlCeCommand cmd = new SqlCeCommand(
                        "ALTER TABLE " + mTableName + " ADD COLUMN EWProjectID BIGINT DEFAULT(0) NOT NULL REFERENCES EWProject(ID)",
                        conn);
                    cmd.ExecuteScalar();
                }
                catch (SqlCeException ex)
                {
                    throw new DBException(ex);
                }
            }
        }
    }
}
