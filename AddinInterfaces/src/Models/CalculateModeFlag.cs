namespace AddinInterfaces.Models
{
    /// <summary>
    /// Lowercase member names, like the sibling enums.
    /// </summary>
    public enum CalculateModeFlag
    {
        // automatic: the name another version of the add-in uses for auto. Declared where
        // Enum.ToString's binary search lands on auto, so ToString/JSON keep the original name.
        automatic = auto,
        auto = 0,
        autoNoDataTables,
        manual
    }
}
