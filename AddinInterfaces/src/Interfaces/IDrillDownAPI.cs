/*
 * Exposes four read-only string prefixes, for sheets, pivot sheets, tables and table templates.
 */
namespace AddinInterfaces.Interfaces
{
    public interface IDrillDownAPI
    {
        string SheetPrefix { get; }
        string PivotSheetPrefix { get; }
        string TablePrefix { get; }
        string TableTemplatePrefix { get; }
    }
}
