using System.Data;
using System.Data.Odbc;

namespace DrillExplorer
{
    /// <summary>
    /// Status for the ODBC queries
    /// </summary>
    public enum DROdbcErrorCode
    {
        /// <summary>
        /// Query was successful
        /// </summary>
        OK,

        /// <summary>
        /// Query was sucessful, but there were no rows returned
        /// </summary>
        Empty,

        /// <summary>
        /// Query failed and there was an OdbcException 
        /// </summary>
        OdbcException
    }

    /// <summary>
    /// This class encapsulates a query result.
    /// </summary>
    public class DROdbcResult
    {
        /// <summary>
        /// The DataSet holds the resulting data and is empty, if there is an Error
        /// </summary>
        public DataSet DataSet
        {
            // Never null after construction: the constructor sets a fresh DataSet, so callers can
            // read Tables.Count without checking.
            get;
            set;
        }

        /// <summary>
        /// Error code resulting from a query
        /// </summary>
        public DROdbcErrorCode ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// OdbcException
        /// </summary>
        public OdbcException Error
        {
            // Set only when ErrorCode is OdbcException; otherwise it stays null.
            get;
            set;
        }

        /// <summary>
        /// DROdbcResult class constructor
        /// </summary>
        public DROdbcResult()
        {
            DataSet = new DataSet();
            // Starts as Empty, so a query that returns early, or fills no tables, reads as Empty
            // rather than OK.
            ErrorCode = DROdbcErrorCode.Empty;
        }
    }
}
