using System;

namespace AddinInterfaces.Models
{
    public class WidgetRegistryGate
    {
        public Func<bool?> TargetedDelete { get; set; }

        /// <summary>
        /// Resolved on demand and never cached.
        /// </summary>
        public bool? IsTargetedDeleteEnabled => TargetedDelete?.Invoke();

        public const string TargetedDeleteFlag = "addin_tables__registry_targeted_delete";
    }
}
