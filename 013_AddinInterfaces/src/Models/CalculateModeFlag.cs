namespace AddinInterfaces.Models
{
    /// <summary>
    /// Lowercase member names, like the sibling enums.
    /// </summary>
    public enum CalculateModeFlag
    {
        auto,
        // the name another version of the add-in uses for auto
        automatic = auto,
        autoNoDataTables,
        manual
    }
}
