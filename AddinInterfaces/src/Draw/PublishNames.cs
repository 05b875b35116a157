/*
 * Exposes three publish-related name prefixes as static fields, each copied from the shared
 * constants when the class is first used.
 */
using Talvezo.DotNet.Infra.Constants;

namespace AddinInterfaces.Draw;

public static class PublishNames
{
    public static string PublishPrefix = PublishItemsConstant.PUBLISH_PREFIX;
    public static string PublishStartCellPrefix = PublishItemsConstant.PUBLISH_START_CELL_PREFIX;
    public static string PublishEndCellPrefix = PublishItemsConstant.PUBLISH_END_CELL_PREFIX;
}
