/*
 * Event arguments for dynamic range events: a cancel flag, and a schema update's old name.
 */
using System;

namespace AddinInterfaces.Interfaces.Data
{
    public class DynamicRangeArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class DynamicRangeSchemaUpdatedArgs : EventArgs
    {
        public string? OldName { get; set; }
    }
}
