/*
 * Declares a callback that takes a TagsValues and returns a TagsValues result.
 */
namespace SyncInterfaces.Models
{
    public delegate TagsValues TagValuesResolver(TagsValues tagValues);
}
