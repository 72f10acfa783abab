namespace DrillExplorer
{
    /// <summary>
    /// Data structure for storing metadata for a single SQL column
    /// </summary>
    public class DRColumnMetadata
    {
        public string Column_Name { get; set; }
    }
}
