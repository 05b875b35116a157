namespace AddinInterfaces.Draw;

public static class DynamicRangeNameAlignment
{
    /// <summary>
    /// Compares the first/last row of the list body with the rows the formula names refer to.
    /// Equal bounds are aligned; a different height suggests a data shift; the same height at
    /// other rows needs a realign.
    /// </summary>
    public static FormulaNameAlignment Evaluate(
        int listFirstRow,
        int listLastRow,
        int formulaFirstRow,
        int formulaLastRow)
    {
        if (listFirstRow == formulaFirstRow && listLastRow == formulaLastRow)
            return FormulaNameAlignment.Aligned;

        // Heights are inclusive row counts: rows 5..9 give 9 - 5 + 1 = 5.
        var listHeight = listLastRow - listFirstRow + 1;
        var formulaHeight = formulaLastRow - formulaFirstRow + 1;
        // Reached only when a bound differs, so equal heights mean the block moved without
        // resizing.
        if (listHeight != formulaHeight)
            return FormulaNameAlignment.DataShiftSuspected;

        return FormulaNameAlignment.NeedsRealign;
    }
}
