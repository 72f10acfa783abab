/*
 * Runs DROdbcProvider and ODBCWrapper against a live ODBC database reached through Connection, so
 * every test needs that server and its callavia schema. Each test object sets the shared
 * provider's connection string in its constructor. Each test then builds its own tables with plain
 * Query calls and reads results through Rows, which fails the test unless the error code is OK.
 * The checks cover how binary and null cells are rendered, recovery after bad SQL and after
 * Disconnect, and schema listing for a table name with a quote. They also cover the driver list,
 * the connection dialog and reading a key from a DSN ini file.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using DrillExplorer;
using Xunit;

namespace DrillExplorer.Tests
{
    // The local MariaDB stands in for Drill; CALLAVIA_ODBC overrides the connection string.
    public class DROdbcProviderTests
    {
        public static readonly string Connection = Environment.GetEnvironmentVariable("CALLAVIA_ODBC")
            ?? "Driver={MariaDB Unicode};Server=localhost;Database=callavia;Uid=callavia;Pwd=callavia;";

        /// <summary>
        /// Instance is one shared object, so every test reconfigures the same provider. xUnit
        /// builds a new test object for each test, so the constructor's assignment runs before
        /// every test.
        /// </summary>
        private readonly DROdbcProvider provider = DROdbcProvider.Instance;

        public DROdbcProviderTests()
        {
            provider.ConnectionString = Connection;
        }

        /// <summary>
        /// The error code is checked first, so a failed query stops the test here. Only the first
        /// table of the DataSet is returned.
        /// </summary>
        private static DataRowCollection Rows(DROdbcResult result)
        {
            Assert.Equal(DROdbcErrorCode.OK, result.ErrorCode);
            return result.DataSet.Tables[0].Rows;
        }

        [Fact]
        public void Query_ShowsBinaryAsHexAndNullAsText_BesideAColumnNamedTmp()
        {
            // Dropping first lets the test start from a table left behind by an earlier run. The
            // results of these setup calls are not checked.
            provider.Query("DROP TABLE IF EXISTS bin_t");
            provider.Query("CREATE TABLE bin_t (id INT, tmp VARCHAR(10), data VARBINARY(10))");
            provider.Query("INSERT INTO bin_t VALUES (1, 'a', 0x1FA0), (2, 'b', NULL)");

            DataRowCollection rows = Rows(provider.Query("SELECT id, tmp, data FROM bin_t ORDER BY id"));

            // The column named tmp sits between id and data. The checks show the binary bytes 1F
            // A0 come out as the text 0x1FA0 and a null as the text Null, while tmp and the column
            // order stay unchanged.
            Assert.Equal("0x1FA0", rows[0]["data"]);
            Assert.Equal("Null", rows[1]["data"]);
            Assert.Equal("a", rows[0]["tmp"]);
            Assert.Equal(new[] { "id", "tmp", "data" }, rows[0].Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void Query_WrongSql_GivesOdbcException_AndTheProviderWorksAgain()
        {
            // SELEC is misspelled, so the server rejects the statement.
            DROdbcResult bad = provider.Query("SELEC nothing");
            Assert.Equal(DROdbcErrorCode.OdbcException, bad.ErrorCode);
            Assert.NotNull(bad.Error);

            Assert.Equal(1, Convert.ToInt32(Rows(provider.Query("SELECT 1 AS one"))[0]["one"]));
            // After Disconnect the next Query must still succeed, so the provider has to connect
            // again when asked.
            provider.Disconnect();
            Assert.Equal(1, Convert.ToInt32(Rows(provider.Query("SELECT 1 AS one"))[0]["one"]));
        }

        [Fact]
        public void GetTablesAndColumnFamilies_ListWhatTheSchemaHolds_EvenWithAQuoteInTheName()
        {
            // Backticks let the table name hold a single quote, which GetTables and
            // GetColumnFamilies must carry through intact.
            provider.Query("DROP TABLE IF EXISTS `it's`");
            provider.Query("CREATE TABLE `it's` (b INT, a VARCHAR(5))");

            DataRowCollection tables = Rows(provider.GetTables("callavia"));
            Assert.Contains(tables.Cast<DataRow>(), r => (string)r["TABLE_NAME"] == "it's");

            DataRowCollection columns = Rows(provider.GetColumnFamilies("callavia", "it's"));
            // Columns are expected in table order, b then a, not sorted by name.
            Assert.Equal(new[] { "b", "a" }, columns.Cast<DataRow>().Select(r => (string)r["COLUMN_NAME"]));
        }

        private int Sessions()
        {
            // Counts the server sessions of the callavia user, read from
            // information_schema.PROCESSLIST through the provider itself.
            return Convert.ToInt32(Rows(provider.Query("SELECT COUNT(*) AS n FROM information_schema.PROCESSLIST WHERE USER = 'callavia'"))[0]["n"]);
        }

        [Fact]
        public void OdbcSources_ListTheDriver_CompleteAConnection_AndReadAKeyOfADsn()
        {
            Assert.Contains("MariaDB Unicode", ODBCWrapper.GetODBCDrivers());

            // The completed connection string comes back, and the connection made for it is closed;
            // the server drops a closed session a moment after the client leaves.
            int sessions = Sessions();
            Assert.Contains("Database=callavia", ODBCWrapper.showDataSourceDialog(IntPtr.Zero, Connection), StringComparison.OrdinalIgnoreCase);
            // Polled for up to 5000 ms. A count at or below the earlier one shows the dialog's
            // connection did not stay open.
            Assert.True(SpinWait.SpinUntil(() => Sessions() <= sessions, 5000), "a session stays open");

            // A unique temporary ini file keeps repeated runs from sharing one DSN file.
            string ini = Path.Combine(Path.GetTempPath(), "callavia-odbc-" + Guid.NewGuid().ToString("N") + ".ini");
            File.WriteAllText(ini, "[CallaViaTest]\nDriver=MariaDB Unicode\nServer=dbhost\n");
            string userIni = Environment.GetEnvironmentVariable("ODBCINI");
            // ODBCINI points at the temporary file so getConnectionProperties reads the test DSN.
            // The user's own value is put back in finally, even when an assertion fails.
            Environment.SetEnvironmentVariable("ODBCINI", ini);
            try
            {
                Assert.Equal("dbhost", ODBCWrapper.getConnectionProperties("CallaViaTest", "Server"));
                // A key the DSN lacks comes back as an empty string.
                Assert.Equal("", ODBCWrapper.getConnectionProperties("CallaViaTest", "Port"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ODBCINI", userIni);
                File.Delete(ini);
            }
        }
    }
}
