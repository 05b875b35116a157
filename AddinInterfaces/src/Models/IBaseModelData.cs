namespace AddinInterfaces.Models
{
    /// <summary>
    /// Marker for the data a widget or dynamic range holds (WidgetProcessedData, DynamicRangeData,
    /// DynamicRangeDataV2). Written from those classes; it has no members.
    /// </summary>
    public interface IBaseModelData
    {
    }
}
