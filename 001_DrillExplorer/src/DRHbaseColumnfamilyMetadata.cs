/*
 * Holds the name and column metadata of one HBase column family. It flattens the columns into two
 * parallel ArrayLists, one of names and one of value widths, both in list order so that index i
 * refers to the same column in each.
 */
using System.Collections;
using System.Collections.Generic;

namespace DrillExplorer
{
    /// <summary>
    /// Data structure for storing metadata for a single HBase SQL column family
    /// </summary>
    public class DRHbaseColumnfamilyMetadata
    {
        public string Name { get; set; }
        public List<DRHbaseColumnMetadata> Columns { get; set; }

        public DRHbaseColumnfamilyMetadata()
        {
            // Starting with an empty list means both getters return empty ArrayLists, not an
            // error, when no column has been added.
            Columns = new List<DRHbaseColumnMetadata>();
        }

        public ArrayList GetColumnNames()
        {
            ArrayList columnNames = new ArrayList();
            foreach (DRHbaseColumnMetadata col in Columns)
            {
                columnNames.Add(col.Column_Name);
            }
            return columnNames;
        }
        public ArrayList GetValueWidths()
        {
            ArrayList valueWidths = new ArrayList();
            foreach (DRHbaseColumnMetadata col in Columns)
            {
                valueWidths.Add(col.Value_Width);
            }
            return valueWidths;
        }

    }
}
