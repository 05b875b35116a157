namespace Talvezo.DotNet.Models
{
    /// <summary>
    /// Numeric values are fixed, so reordering changes stored data.
    /// </summary>
    public enum DataType : int
    {
        // Declared in value order, each value's original name where Enum.ToString's binary search
        // lands and the other names for that value around it, so ToString and JSON keep the
        // original names. Adding a member moves where the search lands: check the names then.
        none = None,
        UNKNOWN = None,
        None = 0,
        DATE = Date,
        TypeDate = Date,
        Date = 1,
        Time = 2,
        STRING = Text,
        Text = 3,
        String = Text,
        INT = Integer,
        TypeInt = Integer,
        Integer = 4,
        FLOAT = Float,
        TypeFloat = Float,
        Float = 5,
        Decimal = Float,
        TypeDecimal = Float,
        Bool = 6,
        Unspecified = 7,
        NUMERIC = Number,
        Number = 8,
        Numeric = Number,
        PERCENT = 9,
        CURRENCY = 10
    }
}
