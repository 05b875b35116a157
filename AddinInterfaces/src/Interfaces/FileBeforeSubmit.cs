/*
 * Callback receiving call context, tag configurations, tag values and scenario cycle values.
 */
using SyncInterfaces.Models;

namespace AddinInterfaces.Interfaces
{
    public delegate void FileBeforeSubmit(ICallContext context, TagConfs tagConfs, TagsValues tagValues, CycleValues scenarioCycleValues);
}
