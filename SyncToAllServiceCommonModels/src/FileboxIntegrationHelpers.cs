namespace SyncToAllServiceCommon.Models
{
    /// <summary>
    /// Change detection between an old and a new integration.
    /// </summary>
    public static class FileboxIntegrationHelpers
    {
        /// <summary>
        /// True when interval, query text, query config, connection type or connection config
        /// differ. Name, offset and version are ignored. Throws if either DataQuery or its content
        /// is null.
        /// </summary>
        public static bool IsChanged(this FileboxIntegration o1, FileboxIntegration o2)
        {
            if (o1.DataQuery.SyncInterval != o2.DataQuery.SyncInterval)
            {
                return true;
            }
            if (o1.DataQuery.DataQueryContent.Query != o2.DataQuery.DataQueryContent.Query)
            {
                return true;
            }
            // The whole query config JSON, so a change in any of its fields, such as the URL, counts.
            if (o1.DataQuery.DataQueryContent.RawJson != o2.DataQuery.DataQueryContent.RawJson)
            {
                return true;
            }
            // A connection present on only one side is not counted as a change.
            if (o1.DataQuery.Connection != null && o2.DataQuery.Connection != null)
            {
                if (o1.DataQuery.Connection.ConnectionParams != null && o2.DataQuery.Connection.ConnectionParams != null)
                {
                    if (o1.DataQuery.Connection.ConnectionParams.ConnectionString != o2.DataQuery.Connection.ConnectionParams.ConnectionString)
                    {
                        return true;
                    }
                }
            }
            if (o1.DataQuery.Connection != null && o2.DataQuery.Connection != null)
            {
                if (o1.DataQuery.Connection.Type != o2.DataQuery.Connection.Type)
                {
                    return true;
                }
                // Compares the whole config JSON, so any setting change counts, not only the URL;
                // a null config on one side only counts as a change.
                if (o1.DataQuery.Connection.ConnectionParams?.RawJson != o2.DataQuery.Connection.ConnectionParams?.RawJson)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
