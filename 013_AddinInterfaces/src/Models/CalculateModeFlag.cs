namespace AddinInterfaces.Models
{
    /// <summary>
    /// Lowercase member names, like the sibling enums.
    /// </summary>
    public enum CalculateModeFlag
    {
        auto,
        autoNoDataTables,
        manual
    }
}
