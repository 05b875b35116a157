using AddinInterfaces.Models;

namespace AddinInterfaces.Models
{
    /// <summary>
    /// Value is nullable, so a picker can carry no date.
    /// </summary>
    public class DatePicker
    {
        public long? Value { get; set; }

        // Backend DR format, passed through; consumers map it to .NET syntax with
        // DateFormatTokens.ToDotNet and fall back to the default client date format
        // when it does not convert.
        public string Format { get; set; }
    }
}
