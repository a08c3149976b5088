/*
 * Wraps a SQL Server Compact exception in a DBException that sorts its native error number into
 * one of four DBExceptionType categories and turns that category into a short message for the
 * user. Assigning SqlException runs the sorting, and Message then joins the category text with the
 * native number. The wrapping constructor sets SqlException before it reports Message through
 * Sysout, so the category is already chosen when the text is built. A code the switch does not
 * change keeps whatever category the instance already holds, which is DB_GENERAL_ERROR on a new
 * instance.
 */
using System;
using System.Data.SqlServerCe;
using Utilities;

namespace Base
{
    /// <summary>
    /// The base Exception is built with no message and no inner exception. The text comes only from
    /// the Message override, and the cause is kept only in SqlException.
    /// </summary>
    public class DBException : Exception
    {
        /// <summary>
        /// Starts as DB_GENERAL_ERROR and is changed only by the SqlException setter, so it stays
        /// general for the parameterless constructor and for any code the switch leaves alone.
        /// </summary>
        private DBExceptionType mExceptionType = DBExceptionType.DB_GENERAL_ERROR;
        private SqlCeException mSqlException;

        /// <summary>
        /// Leaves SqlException unset and the category at its default, and reports nothing to the
        /// user.
        /// </summary>
        public DBException()
        {
        }

        /// <summary>
        /// Constructing this exception has a side effect: the message is shown through Sysout at
        /// error severity at once, whether or not a caller later catches it. Each catch block that
        /// wraps a SqlCeException therefore produces one display. The setter must run first,
        /// because Message reads both the category and the native error.
        /// </summary>
        public DBException(SqlCeException inException)
        {
            SqlException = inException;
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eError, Message);
        }

        public SqlCeException SqlException
        {
            get { return mSqlException; }
            // Storing the exception also reclassifies it by NativeError. The category is not reset
            // first, so on a second assignment an unlisted code keeps the category from the
            // earlier one instead of returning to DB_GENERAL_ERROR.
            set
            {
                mSqlException = value;

                // The listed codes lie between 25001 and 25210, with gaps. A number that is not
                // listed, such as 25006, matches no case and leaves the category unchanged.
                switch (value.NativeError)
                {
                    case 25001:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25002:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    // Example: NativeError 25003 selects DB_BAD_DATA, and Message then returns
                    // "The data entered is not valid. (25003)".
                    case 25003:
                        mExceptionType = DBExceptionType.DB_BAD_DATA;
                        break;
                    case 25004:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25005:
                        mExceptionType = DBExceptionType.DB_BAD_DATA;
                        break;
                    case 25008:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    // 25009, 25010 and 25011 form the first DB_NOT_ACCESSIBLE run; that category
                    // yields the message about the database being missing or corrupt.
                    case 25009:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25010:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25011:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25012:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25014:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25016:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25017:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    // From 25018 to 25033, 25028 is the only code mapped to DB_NOT_ACCESSIBLE; the
                    // other listed codes in that span give DB_CANNOT_PERFORM.
                    case 25018:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25020:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25022:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25025:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25026:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25027:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25028:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25030:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25033:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    // From 25034 to 25053, every listed code maps to DB_NOT_ACCESSIBLE.
                    case 25034:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25035:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25037:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25038:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25039:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25044:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25046:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25047:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25048:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25049:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25050:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25051:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25053:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    // From 25054 to 25073, every listed code maps to DB_CANNOT_PERFORM.
                    case 25054:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25056:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25058:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25059:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25060:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25064:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25065:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25066:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25067:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25070:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25072:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25073:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    // DB_BAD_DATA is reached by only seven codes: 25003, 25005, 25074, 25084,
                    // 25086, 25129 and 25201. Every other listed code maps to one of the other
                    // three categories or is left unchanged.
                    case 25074:
                        mExceptionType = DBExceptionType.DB_BAD_DATA;
                        break;
                    case 25075:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25077:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25078:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    // 25079 and 25080 are the only DB_NOT_ACCESSIBLE codes between 25054 and
                    // 25099.
                    case 25079:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25080:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25081:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25083:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25084:
                        mExceptionType = DBExceptionType.DB_BAD_DATA;
                        break;
                    case 25085:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25086:
                        mExceptionType = DBExceptionType.DB_BAD_DATA;
                        break;
                    case 25087:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    // 25089 to 25092 set DB_GENERAL_ERROR explicitly, as do 25105, 25109, 25122,
                    // 25125, 25127 and 25133 further down. On a new instance this equals the
                    // initial value, but on a reused instance it overwrites a category left by an
                    // earlier assignment.
                    case 25089:
                        mExceptionType = DBExceptionType.DB_GENERAL_ERROR;
                        break;
                    case 25090:
                        mExceptionType = DBExceptionType.DB_GENERAL_ERROR;
                        break;
                    case 25091:
                        mExceptionType = DBExceptionType.DB_GENERAL_ERROR;
                        break;
                    case 25092:
                        mExceptionType = DBExceptionType.DB_GENERAL_ERROR;
                        break;
                    // The span from 25100 to 25133 mixes all four categories, so the category of a
                    // code there cannot be inferred from its neighbours.
                    case 25100:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25101:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25102:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25103:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25104:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25105:
                        mExceptionType = DBExceptionType.DB_GENERAL_ERROR;
                        break;
                    case 25106:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25107:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25108:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25109:
                        mExceptionType = DBExceptionType.DB_GENERAL_ERROR;
                        break;
                    case 25110:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25111:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25112:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25113:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    // 25114 to 25118 form one unbroken DB_NOT_ACCESSIBLE run.
                    case 25114:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25115:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25116:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25117:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25118:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25119:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25120:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25122:
                        mExceptionType = DBExceptionType.DB_GENERAL_ERROR;
                        break;
                    case 25123:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25124:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25125:
                        mExceptionType = DBExceptionType.DB_GENERAL_ERROR;
                        break;
                    case 25126:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25127:
                        mExceptionType = DBExceptionType.DB_GENERAL_ERROR;
                        break;
                    case 25128:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25129:
                        mExceptionType = DBExceptionType.DB_BAD_DATA;
                        break;
                    case 25130:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25131:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25132:
                        mExceptionType = DBExceptionType.DB_NOT_ACCESSIBLE;
                        break;
                    case 25133:
                        mExceptionType = DBExceptionType.DB_GENERAL_ERROR;
                        break;
                    // The codes above 25133 form a separate group: 25200, 25201 and 25206 to
                    // 25210. They map to DB_CANNOT_PERFORM, except 25201, which gives DB_BAD_DATA,
                    // and the two cases that assign nothing.
                    case 25200:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25201:
                        mExceptionType = DBExceptionType.DB_BAD_DATA;
                        break;
                    case 25206:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25207:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    case 25210:
                        mExceptionType = DBExceptionType.DB_CANNOT_PERFORM;
                        break;
                    // 25208 and 25209 are matched but assign nothing, so they act like unlisted
                    // codes and keep the current category. Their position after 25210 has no
                    // effect on which branch runs.
                    case 25208:
                    case 25209:
                        break;
                }
            }
        }

        /// <summary>
        /// Read-only; it changes only through the SqlException setter.
        /// </summary>
        public DBExceptionType ExceptionType
        {
            get { return mExceptionType; }
        }

        /// <summary>
        /// Builds the text from the category and appends the native error in parentheses. For 25009
        /// the result is "The database cannot be accessed.  It may be missing or corrupt. (25009)".
        /// The switch has no default, so a category outside these four cases would leave only the
        /// number in parentheses.
        /// </summary>
        public override string Message
        {
            get
            {
                string message = "";
                switch (ExceptionType)
                {
                    case DBExceptionType.DB_BAD_DATA:
                        message = "The data entered is not valid.";
                        break;
                    case DBExceptionType.DB_CANNOT_PERFORM:
                        message = "The database cannot perform that operation.";
                        break;
                    case DBExceptionType.DB_GENERAL_ERROR:
                        message = "A database error occurred.";
                        break;
                    case DBExceptionType.DB_NOT_ACCESSIBLE:
                        message = "The database cannot be accessed.  It may be missing or corrupt.";
                        break;
                }

                // The number is appended for every category, so two codes in the same category can
                // still be told apart in the displayed text.
                return message + " (" + SqlException.NativeError + ")";
            }
        }
    }
}
