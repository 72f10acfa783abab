namespace DrillExplorer
{
    /// <summary>
    /// Enumeration type for the tree view icons
    /// </summary>
    public enum DRIconType
    {
        /// <summary>
        /// Values are indices into the tree view ImageList; 5 is not used.
        /// </summary>
        DATABASE = 0,
        DIRECTORY = 1,
        FILE = 2,
        TABLE = 3,
        COLUMNFAMILY = 4,
        VIEW = 6,
        TSV = 7,
        CSV = 8,
        PARQUET = 9,
        JSON = 10
    }
}
