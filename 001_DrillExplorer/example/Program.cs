/*
 * Command-line sample that points the shared DROdbcProvider at a connection string, lists a
 * schema's tables, prints the columns of the first table and then up to ten of its rows. Each step
 * hands its DROdbcResult to Print, which reports the error code and returns null on failure, or
 * prints one named column (or whole rows joined by " | ") and returns the first table. Missing
 * arguments give exit code 2; a failed or empty table list, or failed rows, give 1; a failed
 * column list is only printed.
 */
using System;
using System.Data;
using DrillExplorer;

namespace DrillExplorerExample
{
    /// <summary>
    /// Lists the tables of a schema, the columns of the first one and its first rows.
    /// Usage: DrillExplorerExample.exe "connection string" schema
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: DrillExplorerExample.exe \"<ODBC connection string>\" <schema>");
                return 2;
            }

            DROdbcProvider provider = DROdbcProvider.Instance;
            provider.ConnectionString = args[0];
            string schema = args[1];

            DataTable tables = Print("Tables", provider.GetTables(schema), "TABLE_NAME");
            if (tables == null || tables.Rows.Count == 0) return 1;

            string table = (string)tables.Rows[0]["TABLE_NAME"];
            Print("Columns of " + table, provider.GetColumnFamilies(schema, table), "COLUMN_NAME");

            // The schema and table replace the $SCHEMA and $TABLE markers in DefaultSqlTabQuery,
            // and Limit, formatted with 10, is appended to cap the row count.
            string query = DRConstants.DefaultSqlTabQuery.Replace("$SCHEMA", schema).Replace("$TABLE", table) + String.Format(DRConstants.Limit, 10);
            DataTable rows = Print("First rows of " + table, provider.Query(query), null);
            provider.Disconnect();
            return rows == null ? 1 : 0;
        }

        private static DataTable Print(string title, DROdbcResult result, string column)
        {
            Console.WriteLine(title + ":");
            if (result.ErrorCode != DROdbcErrorCode.OK)
            {
                Console.WriteLine("  " + result.ErrorCode + " " + (result.Error != null ? result.Error.Message : ""));
                return null;
            }

            DataTable table = result.DataSet.Tables[0];
            foreach (DataRow row in table.Rows)
            {
                Console.WriteLine("  " + (column != null ? row[column] : String.Join(" | ", row.ItemArray)));
            }
            return table;
        }
    }
}
