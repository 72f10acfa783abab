namespace DrillExplorer
{
    /// <summary>
    /// Data structure for storing metadata for a single Hbase SQL Column
    /// </summary>
    public class DRHbaseColumnMetadata : DRColumnMetadata
    {
        /// <summary>
        /// Per-column width stored next to the inherited column metadata;
        /// DRHbaseColumnfamilyMetadata.GetValueWidths reads it.
        /// </summary>
        public int Value_Width { get; set; }
    }
}
