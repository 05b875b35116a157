/*
 * Plain result holder with a success flag, error text, summary and untyped extra details.
 */
namespace AddinInterfaces.Models.Errors
{
    public class ErrorTestResult
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public string Summary { get; set; }
        public object CustomInfo { get; set; }
    }
}
