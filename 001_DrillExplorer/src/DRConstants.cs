namespace DrillExplorer
{
    /// <summary>
    /// Constants and format strings
    /// </summary>
    public class DRConstants
    {
        //CREATE VIEW
        public static readonly string CreateViewQuery               = "CREATE VIEW `{0}`.`{1}` AS {2}";
        /// <summary>
        /// Placeholders: {0} schema, {1} view name, {2} the SELECT body. Backticks quote the names
        /// but do not escape a backtick inside them.
        /// </summary>
        public static readonly string CreateOrReplaceViewQuery      = "CREATE OR REPLACE VIEW `{0}`.`{1}` AS {2}";

        /// <summary>
        /// Query to be used when a table is selected in the Tables Treeview
        /// </summary>
        public static readonly string DefaultSqlTabQuery = "SELECT * FROM `$SCHEMA`.`$TABLE`";

        /// <summary>
        /// Get the schemas
        /// </summary>
        public static readonly string GetSchemasQuery = "SELECT * FROM INFORMATION_SCHEMA.SCHEMATA";

        /// <summary>
        /// Get the tables for a given schema
        /// </summary>
        public static readonly string GetTablesQuery = "SELECT * FROM INFORMATION_SCHEMA.`TABLES` WHERE TABLE_SCHEMA='{0}' ORDER BY TABLE_TYPE, TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME";

        /// <summary>
        /// Get the column families for a given schema and table
        /// </summary>
        public static readonly string GetColumnFamiliesQuery = "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA='{0}' AND TABLE_NAME='{1}' AND ORDINAL_POSITION > 0 ORDER BY TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, ORDINAL_POSITION, COLUMN_NAME";

        /// <summary>
        /// Query template to selected all the columns from a given schema and table
        /// </summary>
        public static readonly string BrowseQuery = "SELECT * FROM {0}.{1}";

        /// <summary>
        /// Query template to select a limited number of rows from a given schema and table
        /// </summary>
        public static readonly string BrowseQueryWithLimit = "SELECT * FROM {0}.{1} LIMIT {2}";

        /// <summary>
        /// Query template to get the description for a given schema and table
        /// </summary>
        public static readonly string DescribeQuery = "DESCRIBE {0}.{1}";

        /// <summary>
        /// Query template to show the files in as schema and a specified path
        /// </summary>
        public static readonly string ShowFilesQuery = "SHOW FILES IN {0}.`{1}`";

        /// <summary>
        /// Schema and table go in unquoted, so the caller must pass names that are already valid or
        /// already quoted.
        /// </summary>
        public static readonly string From_SchemaDotTable = " FROM {0}.{1}";

        public static readonly string SelectRowKeyQuery = "SELECT CAST(row_key as VARCHAR(255)) Row_Key";

        /// <summary>
        /// {0} family, {1} column qualifier, {2} SQL type, {3} output alias; a quote in {1} or a
        /// backtick in {3} would end the literal or the identifier early.
        /// </summary>
        public static readonly string CastQuery_FamilyColumnTypeNewname = ", CAST({0}['{1}'] AS {2}) `{3}`";

        /// <summary>
        /// Trailing comma: the caller has to drop the last one before appending FROM.
        /// </summary>
        public static readonly string CSV_ColumnsIndexAsColumnNameQuery = " columns[{0}] as {1},";

        public static readonly string Limit = " LIMIT {0}";

        public static readonly string SelectFromSchemaTableQuery = "SELECT {0} FROM {1}.{2}";

        public static readonly string SelectColumnFromCVS = "SELECT columns[{0}] as column_{0} FROM {1}.{2}";

        public static readonly string BrowseHeaderFormat = "Metadata: {0}.{1}";

        /// <summary>
        /// A marker string used as the text of a placeholder child node; it has to stay unlike any
        /// real schema, table or file name.
        /// </summary>
        public static readonly string GhostNodeText = "70FAEB9A-235E-434A-902F-148E94EF58E6";

        /// <summary>
        /// 1 KB
        /// </summary>
        public static readonly int OneKiloBytes = 1024;

        /// <summary>
        /// 1 MB
        /// </summary>
        public static readonly int OneMegaBytes = OneKiloBytes * OneKiloBytes;

        /// <summary>
        /// Kept as a field so that callers can use a named constant for the value one.
        /// </summary>
        public static readonly int One = 1;

        public static readonly string TotalNumberOfRecordsLabel = "Total Number of Records: ";
    }
}
