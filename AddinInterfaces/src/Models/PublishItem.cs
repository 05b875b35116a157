using System.Collections.Generic;
using ExcelExtensions;

namespace AddinInterfaces.Models
{
    // Written from their callers (Draw/PublishObjectDraw, IPublishRangeManager, IDataStorage): only the members they use.

    /// <summary>
    /// A published range (a workbook name) or chart, found in the workbook by its publish prefix.
    /// </summary>
    public abstract class PublishItem
    {
        public string Name { get; set; }
        public object Object { get; set; }
        public PublishSelectorType Type { get; set; }
        public string Sheet { get; set; }
        public string Address { get; set; }

        /// <summary>
        /// Moves the item to the selected object: the object takes the item's name.
        /// </summary>
        public virtual void UpdateObject(ISelectedObject selectedObject)
        {
            selectedObject.Rename(Name);
            Address = selectedObject.Address;
        }
    }

    public class PublishRangeItem : PublishItem
    {
    }

    public class PublishChartItem : PublishItem
    {
    }

    public class PublishItems : List<PublishItem>
    {
    }

    /// <summary>
    /// The stored format snapshots of the published items (kept by IDataStorage).
    /// </summary>
    public class PublishItemFormatSnapshots
    {
    }
}
