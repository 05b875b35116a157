/*
 * Holds the named-range prefixes for published items, their start and end cells and their
 * highlight. It also holds the two feature-flag keys for connected published items and for their
 * new design.
 */
namespace Talvezo.DotNet.Infra.Constants
{
    public class PublishItemsConstant
    {
        public static readonly string PUBLISH_HIGHLIGHT_PREFIX = "DR_HIGHLIGHT_PUB";
        public static readonly string PUBLISH_PREFIX = "DR_PUBv2_";
        public static readonly string PUBLISH_START_CELL_PREFIX = "DR_START_PUBv2_";
        public static readonly string PUBLISH_END_CELL_PREFIX = "DR_END_PUBv2_";
        public const string PublishItemsConnectFF = "enable_connect_published_items";
        public const string PublishItemsNewDesignFF = "enable_published_item_new_design";
    }
}
