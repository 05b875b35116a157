namespace Talvezo.DotNet.Models
{
    /// <summary>
    /// Numeric values are fixed, so reordering changes stored data.
    /// </summary>
    public enum DataType : int
    {
        None = 0,
        Date = 1,
        Time = 2,
        Text = 3,
        Integer = 4,
        Float = 5,
        Bool = 6,
        Unspecified = 7,
        Number = 8,
        PERCENT = 9,
        CURRENCY = 10,

        // Names other model versions use for the same types.
        none = None,
        UNKNOWN = None,
        DATE = Date,
        TypeDate = Date,
        STRING = Text,
        String = Text,
        INT = Integer,
        TypeInt = Integer,
        FLOAT = Float,
        TypeFloat = Float,
        Decimal = Float,
        TypeDecimal = Float,
        NUMERIC = Number,
        Numeric = Number
    }
}
