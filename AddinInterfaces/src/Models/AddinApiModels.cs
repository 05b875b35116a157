namespace AddinInterfaces.Models
{
    // Types the add-in's server and manager interfaces name in their signatures. Nothing in this
    // repo reads their members, so they are written from those signatures with only what the
    // callers use.

    public class LatestRelease
    {
    }

    public class TableTemplatesStatuses
    {
    }

    public class TableScanExecutionGraph
    {
    }

    public class PollingResponseAddin
    {
    }

    public class PrepareModel
    {
    }

    public class PrepareWidgetModel
    {
    }

    public class NamedRangeItem
    {
    }

    public class NameWithValue
    {
    }

    public class ImageAndInsightTextModel
    {
        public byte[] Image { get; set; }
    }
}
