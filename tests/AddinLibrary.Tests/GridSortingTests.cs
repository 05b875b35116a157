using System.Collections.Generic;
using System.Linq;
using AddinInterfaces.Models;
using Talvezo.DotNet.Models;
using Xunit;

namespace AddinLibrary.Tests
{
    /// <summary>AddinInterfaces grid sorting of a text field (natural order by default) and the calculate-mode names.</summary>
    public class GridSortingTests
    {
        private static readonly List<string> Values = new List<string> { "Item 10", "item 2", "Item 1", "Beta" };

        [Fact]
        public void TextValuesSortNaturallyReversedOrInCustomOrder()
        {
            Assert.Equal(new[] { "Beta", "Item 1", "item 2", "Item 10" }, Values.OrderBy(v => v, new StringValueSort(null, DataType.STRING, Values)));
            Assert.Equal(new[] { "Item 10", "item 2", "Item 1", "Beta" },
                Values.OrderBy(v => v, new StringValueSort(new Sorting { Type = "largestToSmallest" }, DataType.STRING, Values)));

            var custom = new Sorting { Type = "CustomOrder", Values = new List<string> { "item 2", "Beta" } };
            Assert.Equal(new[] { "item 2", "Beta", "Item 10", "Item 1" }, Values.OrderBy(v => v, new StringValueSort(custom, DataType.STRING, Values)));
        }

        [Fact]
        public void OtherVersionsNamesKeepTheOriginalNames()
        {
            Assert.Equal("auto", CalculateModeFlag.automatic.ToString());
            Assert.Equal("smallestToLargest", Sorting.SortingType.alphabetical.ToString());
            Assert.Equal(CalculateModeFlag.manual, new SettingsModel { CalculateOnRefresh = true }.CalculateModeOnRefresh.CalculateModeFlag);
            Assert.Equal("auto", new SettingsModel { CalculateOnRefresh = false }.CalculateModeOnRefresh.CalculateModeFlag.ToString());
        }
    }
}
