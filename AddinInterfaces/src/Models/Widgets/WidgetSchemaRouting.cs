/*
 * Maps a widget kind to the schema source of the same name. Widget, Function and Table each go to
 * their matching source, and any other kind gets SchemaSource.None.
 */
using Talvezo.DotNet.ServerModels;

namespace AddinInterfaces.Models.Widgets
{
    public static class WidgetSchemaRouting
    {
        public static SchemaSource SourceFor(WidgetKind kind)
        {
            switch (kind)
            {
                case WidgetKind.Widget:
                    return SchemaSource.Widget;
                case WidgetKind.Function:
                    return SchemaSource.Function;
                case WidgetKind.Table:
                    return SchemaSource.Table;
                // Any WidgetKind value without its own case falls here, so it gets no schema
                // source instead of an error.
                default:
                    return SchemaSource.None;
            }
        }
    }
}
