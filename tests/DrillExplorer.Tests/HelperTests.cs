/*
 * Checks two small helpers. DRUtils.GetExtension is expected to return everything after the file
 * name's first dot, drop a trailing backtick, and give an empty string when there is no dot.
 * DRHbaseColumnfamilyMetadata must list column names and widths in the order columns were added.
 */
using System.Collections;
using DrillExplorer;
using Xunit;

namespace DrillExplorer.Tests
{
    public class HelperTests
    {
        [Fact]
        public void GetExtension_KnowsViewsBackticksAndNamesWithoutADot()
        {
            Assert.Equal("view.drill", DRUtils.GetExtension("a/b.view.drill"));
            Assert.Equal("drill", DRUtils.GetExtension("a/b.drill"));
            Assert.Equal("json", DRUtils.GetExtension("a/b.json`"));
            Assert.Equal("", DRUtils.GetExtension("a/readme"));
        }

        [Fact]
        public void HbaseColumnFamily_ListsNamesAndWidthsInColumnOrder()
        {
            DRHbaseColumnfamilyMetadata family = new DRHbaseColumnfamilyMetadata { Name = "f" };
            family.Columns.Add(new DRHbaseColumnMetadata { Column_Name = "z", Value_Width = 8 });
            family.Columns.Add(new DRHbaseColumnMetadata { Column_Name = "a", Value_Width = 4 });

            // Insertion order z then a is kept rather than sorted.
            Assert.Equal(new ArrayList { "z", "a" }, family.GetColumnNames());
            Assert.Equal(new ArrayList { 8, 4 }, family.GetValueWidths());
        }
    }
}
