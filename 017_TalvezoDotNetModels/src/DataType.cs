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
        Unspecified = 7
    }
}
