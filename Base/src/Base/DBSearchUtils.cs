/*
 * Builds a single-condition ID search for a search UI. DBSearchTable lists the tables that have a
 * display name. DBSearchColumn looks up a column's .NET type through DB.GetColumnType and turns it
 * into a matching input control and the comparators that fit it. DBSearchOperation combines a
 * column, a comparator and that filled-in control into a parameterised SELECT that returns
 * matching IDs. The column, comparator and control must all come from the same column type,
 * because PerformSearch reads the value by control kind and comparator type. Errors from SQL
 * Server Compact are rethrown as DBException.
 */
using System;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Base
{
    /// <summary>
    /// One search condition. It holds the live control rather than a copied value, so the control's
    /// contents are read only when PerformSearch runs.
    /// </summary>
    public class DBSearchOperation
    {
        private DBSearchColumn mCol;
        private DBSearchComparator mComp;
        private Control mVal;

        public DBSearchOperation(DBSearchColumn inCol, DBSearchComparator inComp, Control inVal)
        {
            mCol = inCol;
            mComp = inComp;
            mVal = inVal;
        }

        /// <summary>
        /// Returns one DBSearchResult per matching row, each tagged with the column's table, or an
        /// empty list when nothing matches. Only SqlCeException is wrapped in DBException; other
        /// exceptions pass through unchanged.
        /// </summary>
        public List<DBSearchResult> PerformSearch()
        {
            SqlCeConnection conn = null;
            List<DBSearchResult> results = new List<DBSearchResult>();

            try
            {
                conn = DB.Get().GetConnection();
                // Only the compared value is a parameter; table and column names come straight
                // from mCol. With GetOperator's spacing, a SimilarTo search on EWUser.Name gives
                // "SELECT ID FROM EWUser WHERE Name LIKE @compare", and LessThan on RepNumber
                // gives "SELECT ID FROM EWSetRun WHERE RepNumber<@compare".
                SqlCeCommand cmd = new SqlCeCommand("SELECT ID FROM " + mCol.TableName + " WHERE " + mCol.ColumnName + mComp.GetOperator() + "@compare", conn);
                // LIKE needs wildcards around the text to match anywhere in the column; the other
                // operators compare against the raw value.
                if (mComp.ComparatorType == DBComparatorType.SimilarTo)
                {
                    cmd.Parameters.Add("@compare", "%" + mVal.Text + "%");
                }
                else if (mVal is DateTimePicker)
                {
                    // A date picker passes its DateTime value, so the comparison is between dates
                    // rather than between formatted text.
                    cmd.Parameters.Add("@compare", ((DateTimePicker) mVal).Value);
                }
                else
                {
                    // Other values are read as the control's Text, even for NumericUpDown,
                    // so the database has to convert that text to the column type.
                    cmd.Parameters.Add("@compare", mVal.Text);
                }
                SqlCeDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // The ID is cast straight to long, so every searchable table needs an Int64 ID
                    // column.
                    results.Add(new DBSearchResult((long) reader[0], mCol.TableName));
                }
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }

            return results;
        }
    }

    /// <summary>
    /// Pairs a comparison kind with the wording shown to the user and the SQL operator it maps to.
    /// Several kinds share one operator but keep separate wording, so each column type gets its own
    /// phrasing.
    /// </summary>
    public class DBSearchComparator
    {
        private DBComparatorType mComparatorType;
        private string mComparatorString;

        /// <summary>
        /// A type with no matching case leaves mComparatorString null, and ToString then returns
        /// null.
        /// </summary>
        public DBSearchComparator(DBComparatorType inType)
        {
            mComparatorType = inType;
            switch (mComparatorType)
            {
                case DBComparatorType.LessThan:
                    mComparatorString = "less than";
                    break;
                case DBComparatorType.EqualTo:
                    mComparatorString = "equal to";
                    break;
                case DBComparatorType.GreaterThan:
                    mComparatorString = "greater than";
                    break;
                case DBComparatorType.Exactly:
                    mComparatorString = "exactly";
                    break;
                case DBComparatorType.SimilarTo:
                    mComparatorString = "similar to";
                    break;
                case DBComparatorType.Before:
                    mComparatorString = "before";
                    break;
                case DBComparatorType.After:
                    mComparatorString = "after";
                    break;
                default:
                    break;
            }
        }

        public override string ToString()
        {
            return mComparatorString;
        }

        /// <summary>
        /// Returns the operator placed between the column name and the parameter. EqualTo and
        /// Exactly both give "=", and Before and After reuse "&lt;" and "&gt;". LIKE carries its
        /// own spaces because nothing else separates it from the surrounding names. An unknown type
        /// falls back to "=".
        /// </summary>
        public string GetOperator()
        {
            switch (mComparatorType)
            {
                case DBComparatorType.LessThan:
                    return "<";
                case DBComparatorType.EqualTo:
                    return "=";
                case DBComparatorType.GreaterThan:
                    return ">";
                case DBComparatorType.Exactly:
                    return "=";
                case DBComparatorType.SimilarTo:
                    return " LIKE ";
                case DBComparatorType.Before:
                    return "<";
                case DBComparatorType.After:
                    return ">";
                default:
                    return "=";
            }
        }

        public DBComparatorType ComparatorType
        {
            get { return mComparatorType; }
        }
    }

    /// <summary>
    /// Wraps a table name. VisibleTableNames decides both which tables GetAll offers and the text
    /// ToString shows.
    /// </summary>
    public class DBSearchTable
    {
        /// <summary>
        /// Each row maps a database table name to its display text; a table absent here is never
        /// offered for search.
        /// </summary>
        private static String[,] VisibleTableNames = new String[,]{
            {"EWDataset", "data set"},
            {"EWDomain", "domain"},
            {"EWFileMapping", "file mapping"},
            {"EWProject", "project"},
            {"EWRepRun", "repetition"},
            {"EWSetRun", "set"},
            {"EWSystem", "system"},
            {"EWTestDescription", "test description"},
            {"EWTestRun", "test run"},
            {"EWUser", "user"}
        };

        private string mTableName;

        public DBSearchTable(string inTableName)
        {
            mTableName = inTableName;
        }

        public override String ToString()
        {
            return GetFriendlyName(mTableName);
        }

        /// <summary>
        /// Makes one DBSearchColumn for each column that DB.GetColumnsInTable reports, including
        /// columns without a display name, whose ToString then returns null.
        /// </summary>
        public DBSearchColumn[] GetColumns()
        {
            List<DBSearchColumn> cols = new List<DBSearchColumn>();
            foreach (string col in DB.GetColumnsInTable(mTableName))
            {
                cols.Add(new DBSearchColumn(mTableName, col));
            }
            return cols.ToArray();
        }

        /// <summary>
        /// Keeps only tables that GetFriendlyName knows, in the order DB.GetTableNames returns
        /// them. For example, a table named EWSystemProp is left out because it has no row in
        /// VisibleTableNames.
        /// </summary>
        public static DBSearchTable[] GetAll()
        {
            List<DBSearchTable> tables = new List<DBSearchTable>();
            foreach (string table in DB.GetTableNames())
            {
                if (GetFriendlyName(table) != null)
                {
                    tables.Add(new DBSearchTable(table));
                }
            }
            return tables.ToArray();
        }

        private static String GetFriendlyName(String inTableName)
        {
            // Linear, case-sensitive scan of the first column; the first matching row wins, and
            // null means the table is not visible.
            for (int i = 0; i <= VisibleTableNames.GetUpperBound(0); i++)
            {
                if (VisibleTableNames[i, 0] == inTableName)
                {
                    return VisibleTableNames[i, 1];
                }
            }
            return null;
        }
    };

    public class DBSearchColumn
    {
        /// <summary>
        /// Display text is keyed by column name alone and shared across all tables, so a name such
        /// as Description gets the same text in every table.
        /// </summary>
        private static String[,] VisibleColumnNames = new String[,]{
            {"ID", "unique ID"},
            {"Name", "name"},
            {"Description", "description"},
            {"EWRepRunID", "repetiton ID"},
            {"BasePath", "base path"},
            {"DateCreated", "date created"},
            {"DateModified", "date modified"},
            {"EWDatasetID", "data set ID"},
            {"Data", "data"},
            {"PhysicalLocation", "physical location"},
            {"EWDomainID", "domain ID"},
            {"FileOK", "file OK flag"},
            {"FilePath", "file path"},
            {"OwnerUser", "owner"},
            {"EWProjectID", "project ID"},
            {"EWSetRunID", "set run ID"},
            {"RepNumber", "repetition number"},
            {"FinalStatus", "final status flag"},
            {"EWTestRunID", "test run ID"},
            {"TestOperator", "test operator"},
            {"SetNumber", "set number"},
            {"CanRunTest", "can run test flag"},
            {"SystemLocation", "system location"},
            {"LastTestRun", "last test run"},
            {"IPAddress", "IP address"},
            {"EWSystemID", "system ID"},
            {"EWProjectID", "project ID"},
            {"EWTestDescriptionID", "test description ID"},
            {"TestSubject", "test subject"},
            {"FirstName", "first name"},
            {"LastName", "last name"},
            {"CanEditTest", "can edit test flag"},
            {"CanTakeTest", "can take test flag"},
            {"OfficePhone", "office phone number"},
            {"CellPhone", "cell phone number"},
            {"HomePhone", "home phone number"},
            {"OfficeLocation", "office location"},
            {"EWUserID", "user ID"},
        };

        private string mTableName;
        private string mColName;

        public DBSearchColumn(String inTableName, String inColName)
        {
            mTableName = inTableName;
            mColName = inColName;
        }

        public override String ToString()
        {
            return GetFriendlyName(mColName);
        }

        /// <summary>
        /// Chooses the input control from the column's .NET type. The three types handled here are
        /// the same three that GetComparators serves, so every real input control has comparators
        /// to go with it. Any other type yields an empty Panel with nothing to type into.
        /// </summary>
        public Control GetValueControl()
        {
            Type cType = DB.GetColumnType(mTableName, mColName);
            // check if string
            if (cType.Equals(typeof(String)))
            {
                return new TextBox() { Width = 250 };
            }
            else if (cType.Equals(typeof(Int64)))
            {
                // NumericUpDown's default range is 0 to 100, so it is widened to the full Int64
                // range to accept any stored value.
                return new NumericUpDown() { Minimum = Int64.MinValue, Maximum = Int64.MaxValue };
            }
            else if (cType.Equals(typeof(DateTime)))
            {
                return new DateTimePicker();
            }
            return new Panel();
        }

        /// <summary>
        /// Returns the comparators valid for the column type, in display order. An unsupported type
        /// gets an empty array, so no search can be built for that column.
        /// </summary>
        public DBSearchComparator[] GetComparators()
        {
            Type cType = DB.GetColumnType(mTableName, mColName);
            // check if string
            if (cType.Equals(typeof(String)))
            {
                DBSearchComparator exactly       = new DBSearchComparator(DBComparatorType.Exactly);
                DBSearchComparator similar       = new DBSearchComparator(DBComparatorType.SimilarTo);
                return new DBSearchComparator[] { exactly, similar };
            }
            else if (cType.Equals(typeof(Int64)))
            {
                DBSearchComparator lessThan    = new DBSearchComparator(DBComparatorType.LessThan);
                DBSearchComparator equalTo     = new DBSearchComparator(DBComparatorType.EqualTo);
                DBSearchComparator greaterThan = new DBSearchComparator(DBComparatorType.GreaterThan);
                return new DBSearchComparator[] { lessThan, equalTo, greaterThan };
            }
            else if (cType.Equals(typeof(DateTime)))
            {
                DBSearchComparator before = new DBSearchComparator(DBComparatorType.Before);
                DBSearchComparator after  = new DBSearchComparator(DBComparatorType.After);
                return new DBSearchComparator[] { before, after };
            }
            return new DBSearchComparator[0];
        }

        private static string GetFriendlyName(String inColName)
        {
            // Same first-match scan as the table lookup; returns null for a column name that has
            // no row in VisibleColumnNames.
            for (int i = 0; i <= VisibleColumnNames.GetUpperBound(0); i++)
            {
                if (VisibleColumnNames[i, 0] == inColName)
                {
                    return VisibleColumnNames[i, 1];
                }
            }
            return null;
        }

        public string TableName
        {
            get { return mTableName; }
        }

        public string ColumnName
        {
            get { return mColName; }
        }
    };
}
