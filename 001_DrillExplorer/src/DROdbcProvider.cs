using System;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace DrillExplorer
{
    /// <summary>
    /// Singleton class to send queries over a single  OdbcConnection (mutes safe), and receive results.
    /// The provide also has wrapper for some common queries to look up schemas, tables, columnfamilies/
    /// columns, and to show files in a directory
    /// </summary>
    public class DROdbcProvider
    {
        /// <summary>
        /// Lazy and unsynchronised: if two threads read Instance before it is set, each can build
        /// its own instance.
        /// </summary>
        private static DROdbcProvider instance = null;

        // This class uses mutex to acquire/force threads to wait for their
        // turn before executing a query
        static Mutex mutex = new Mutex();

        //If query is cancelled, we dont't try to update the UI thread with exception messages
        //from the attempts to call methods on OdbcDataAdapter and OdbcDataAdapter.
        public bool queryCancelled = false;

        //Odbc connection
        private OdbcConnection connection;

        //Keeps track whether the mutex was acquired before calling ReleaseMutex
        private bool ownMutex = false;

        //Get the DROdbcProvider instance
        public static DROdbcProvider Instance
        {
            // Intended to be created once; the getter is not locked, so first use should happen on
            // a single thread.
            get
            {
                //The instance is created on first use.
                if (instance == null)
                {
                    instance = new DROdbcProvider();
                }

                return instance;
            }
        }

        /// <summary>
        /// ODBC connection string
        /// </summary>
        public string ConnectionString
        {
            get; set;
        }

        /// <summary>
        ///  Send the query to Drill
        /// </summary>
        /// <param name="query_str">Query to run </param>
        /// <returns>Result that contains a dataset and error messages</returns>
        public DROdbcResult Query(string query_str)
        {
            // Get a new DROdbcResult and return it so that,
            // UI code path knows what happened even if, for
            // whatever the reason,  the query's execution is
            // is terminated early
            DROdbcResult result = new DROdbcResult();

            // Query and GetSchemas share the connect and mutex logic; keep the two in step when
            // editing either.
            try
            {
                // This method may be executed on a non-ui thread,
                // so we use a mutex to avoid concurrent access
                // to our connection (singleton) object.  We wait indefinitely.
                ownMutex = mutex.WaitOne();

                // WaitOne without a timeout returns true or throws AbandonedMutexException, which
                // the general catch below handles.
                if (ownMutex)
                {
                    // The connection might need to be instantiated
                    if (this.connection == null || !this.connection.State.ToString().Equals("Open"))
                    {
                        // A closed connection is replaced with a new OdbcConnection rather than
                        // reopened.
                        if (this.ConnectionString != null)
                        {
                            this.connection = new OdbcConnection(this.ConnectionString);
                            this.connection.Open();
                        }
                    }

                    // The ODBC connection string might not be set yet; this is a normal path
                    // before the user specifies the connection.
                    if (this.ConnectionString == null) return result;

                    // query_str is run as given; callers must escape any names they format into
                    // it.
                    OdbcDataAdapter adapter = new OdbcDataAdapter( query_str, this.connection);
                    adapter.Fill(result.DataSet);

                    // When Fill adds no table, ErrorCode stays Empty.
                    if (result.DataSet.Tables.Count > 0)
                    {
                        // Only the first table is converted; the result is expected to hold a
                        // single table.
                        SetVarbinaryColumnsToString(result.DataSet.Tables[0]);
                        result.ErrorCode = DROdbcErrorCode.OK;
                    }
                }
            }
            catch (OdbcException odbcEx)
            {
                // After a cancel the error is dropped and the result stays Empty, so the UI shows
                // no message for a cancelled query.
                if (!queryCancelled)
                {
                    result.Error = odbcEx;
                    result.ErrorCode = DROdbcErrorCode.OdbcException;
                }

                // The cancel flag is cleared so the next query reports errors normally.
                queryCancelled = false;
                // On any failure the connection is closed, so the next call opens a new one.
                Disconnect();
            }
            catch (Exception e)
            {
                if (!queryCancelled)
                {
                    DRErrorDialog dialog = new DRErrorDialog(e.Message + Environment.NewLine + e.StackTrace);
                    dialog.ShowDialog();
                }

                queryCancelled = false;
                Disconnect();
            }
            finally
            {
                // The ownMutex check avoids ReleaseMutex throwing when WaitOne never succeeded.
                if (mutex != null && ownMutex)
                {
                    mutex.ReleaseMutex();
                }
            }

            // Returns the result, which contains a single DataTable
            return result;
        }

        /// <summary>
        /// Wrapper for GetSchemas ODBC query
        /// </summary>
        /// <returns>DataSet with schema data</returns>
        public DROdbcResult GetSchemas()
        {
            // Get a new DROdbcResult and return it so that,
            // UI code path knows what happened even if, for
            // whatever the reason,  the query's execution is
            // is terminated early
            DROdbcResult result = new DROdbcResult();

            try
            {
                // This method may be executed on a non-ui thread,
                // so we use a mutex to avoid concurrent access
                // to our connection (singleton) object.  We wait indefinitely.
                ownMutex = mutex.WaitOne();

                if (ownMutex)
                {
                    // The connection might need to be instantiated
                    if (this.connection == null || !this.connection.State.ToString().Equals("Open"))
                    {
                        if (this.ConnectionString != null)
                        {
                            this.connection = new OdbcConnection(this.ConnectionString);
                            this.connection.Open();
                        }
                    }

                    // The ODBC connection string might not be set yet; this is a normal path
                    // before the user specifies the connection.
                    if (this.ConnectionString == null) return result;

                    // An empty string and "%" in the restrictions array act as catalog, schema
                    // pattern and table restrictions for the ODBC "Tables" collection.
                    DataTable table = connection.GetSchema("Tables", new string[] { "", "%", "" });                   
                    result.DataSet.Tables.Add(table);

                    // The table is added before the null check, so a null table would already have
                    // thrown inside Tables.Add.
                    if (table != null)
                    {
                        SetVarbinaryColumnsToString(table);
                        result.ErrorCode = DROdbcErrorCode.OK;
                    }
                }
            }
            catch (OdbcException odbcEx)
            {
                if (!queryCancelled)
                {
                    result.Error = odbcEx;
                    result.ErrorCode = DROdbcErrorCode.OdbcException;
                }

                queryCancelled = false;
                Disconnect();
            }
            catch (Exception e)
            {
                if (!queryCancelled)
                {
                    DRErrorDialog dialog = new DRErrorDialog(e.Message + Environment.NewLine + e.StackTrace);
                    dialog.StartPosition = FormStartPosition.CenterParent;
                    dialog.ShowDialog();
                }

                queryCancelled = false;
                Disconnect();
            }
            finally
            {
                if (mutex != null && ownMutex)
                {
                    mutex.ReleaseMutex();
                }
            }

            // Returns the result, which contains a single DataTable
            return result;
        }

        /// <summary>
        ///  Disconnect from Drill
        /// </summary>
        public void Disconnect()
        {
            // We may call this method from many places (for
            // example, after an exception).  The connection
            // might not be already closes.
            if (this.connection != null && this.connection.State.ToString().Equals("Open"))
            {
                // The closed object is kept, so Query sees a non-Open state and makes a new
                // connection.
                this.connection.Close();
            }
        }

        /// <summary>
        /// Get a query's tables and column families in one dataset
        /// </summary>
        /// <returns>DataSet</returns>
        public DROdbcResult GetTables(string schema)
        {
            // The schema sits inside single quotes in the query, so quotes in it are doubled.
            string query_str = String.Format(DRConstants.GetTablesQuery, EscapeLiteral(schema));
            return this.Query(query_str);
        }

        /// <summary>
        /// Get a query's tables and column families in one dataset
        /// </summary>
        /// <returns>DataSet</returns>
        public DROdbcResult GetColumnFamilies(string schema, string table)
        {
            string query_str = String.Format(DRConstants.GetColumnFamiliesQuery, EscapeLiteral(schema), EscapeLiteral(table));
            return this.Query(query_str);
        }

        /// <summary>
        /// Escapes a value placed inside a single-quoted SQL string literal
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            // Doubles single quotes, so O'Brien becomes O''Brien. A null value stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Execute a SHOW FILES command
        /// </summary>
        /// <param name="schema">schema</param>
        /// <param name="path">path</param>
        /// <returns></returns>
        public DROdbcResult ShowFiles(string schema, string path)
        {
            // Each dotted part of the schema goes inside its own backticks, as Drill reads dfs.tmp
            // as `dfs`.`tmp`; the path is prefixed with "./" and placed inside backticks. Backticks
            // in either are doubled, so neither can end its name early.
            string quotedSchema = "`" + String.Join("`.`", schema.Split('.').Select(EscapeIdentifier)) + "`";
            string query_str = String.Format(DRConstants.ShowFilesQuery, quotedSchema, "./" + EscapeIdentifier(path));
            return this.Query(query_str);
        }

        /// <summary>
        /// Escapes a name placed inside backticks
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return value.Replace("`", "``");
        }

        /// <summary>
        /// In Hbase, Drill returns binary Hex Strings.  In a Text Control, it look like Null.  We parse the
        /// string and set the value to Hex String
        /// </summary>
        private void SetVarbinaryColumnsToString(DataTable table)
        {
            for (int i = 0; i < table.Columns.Count; ++i)
            {
                DataColumn column = table.Columns[i];

                // The loop index is not adjusted, but the new column sits at this same ordinal
                // after the swap, so i still points at a string column.
                if (column.DataType.Equals(typeof(Byte[])))
                {
                    // We need to preserver the names so that, when we remove the column
                    // and rename it to the orignal column name, we still
                    string columnName = column.ColumnName;
                    // A unique temporary name, so it cannot clash with a column of the result.
                    string tempColumnName = Guid.NewGuid().ToString("N");

                    // We will mirror the column's ordinal, insert the new
                    // column and remove the old one.
                    table.Columns.Add(new DataColumn(tempColumnName, typeof(string)));

                    // The string column is moved to the old ordinal, which pushes the byte[]
                    // column one place right until it is removed.
                    table.Columns[tempColumnName].SetOrdinal(column.Ordinal);

                    foreach (DataRow row in table.Rows)
                    {
                        if (!row.IsNull(columnName))
                        {
                            const string chars = "0123456789ABCDEF";
                            byte[] bytes = (Byte[])row[columnName];

                            int byteIndex = 0;
                            int charIndex = 2;
                            int numBytes = bytes.Length;
                            // Two hex digits per byte plus the "0x" prefix. For bytes {0x1F, 0xA0}
                            // the text is "0x1FA0", six characters.
                            char[] stringChars = new char[numBytes * 2 + 2];

                            stringChars[0] = '0';
                            stringChars[1] = 'x';

                            while(byteIndex < numBytes)
                            {
                                int b = bytes[byteIndex++];
                                // b is 0 to 255, so b / 16 and b % 16 each index 0 to 15 in chars.
                                stringChars[charIndex++] = chars[b / 16];
                                stringChars[charIndex++] = chars[b % 16];
                            }

                            row[tempColumnName] = new string(stringChars);
                        }
                        else
                        {
                            // DB nulls become the literal text "Null", so they cannot be told
                            // apart from a stored string "Null".
                            row[tempColumnName] = "Null";
                        }
                    }

                    // The original name is reused, so callers can keep looking up the column by
                    // its name.
                    table.Columns.Remove(columnName);
                    table.Columns[tempColumnName].ColumnName = columnName;
                }
            }
        }
    }
}
