/*
 * Describes a function error: its full address, message and kind. SheetName and Address split
 * FullAddress around "]" and "!", and FunctionErrorDataList offers a first item that is never
 * null.
 */
using System.Linq;
using Talvezo.DotNet.Utils.Extensions;

namespace AddinInterfaces.Models.Widgets;

public class FunctionErrorData
{
    public string FullAddress { get; set; }
    public string Message { get; set; }

    public FunctionClientKeyErrorKind ErrorKind;

    /// <summary>
    /// Takes the text between the first "]" and the next "!" after it. For "[Book1]Sheet1!A1", "]"
    /// is at 6, "!" at 13, giving "Sheet1". If either mark is missing, the result is "".
    /// </summary>
    public string SheetName => !FullAddress.IsNullOrWhiteSpace() && FullAddress.IndexOf("]", System.StringComparison.InvariantCulture) is int startIndex && startIndex != -1 &&
                               FullAddress.IndexOf("!", startIndex + 1, System.StringComparison.InvariantCulture) is int endIndex && endIndex != -1
        ? FullAddress.Substring(startIndex + 1, endIndex - startIndex - 1)
        : "";

    /// <summary>
    /// Uses the last "!", so "[Book1]Sheet1!A1" yields "A1". With no "!", the result is "".
    /// </summary>
    public string Address => !FullAddress.IsNullOrWhiteSpace() && FullAddress.LastIndexOf("!", System.StringComparison.InvariantCulture) is int startIndex && startIndex != -1
        ? FullAddress.Substring(startIndex + 1)
        : "";
}

public class FunctionErrorDataList : System.Collections.Generic.List<FunctionErrorData>
{
    /// <summary>
    /// An empty list returns a fresh blank FunctionErrorData rather than null.
    /// </summary>
    public FunctionErrorData FirstOrEmpty() => Count == 0 ? new FunctionErrorData() : this.FirstOrDefault();
}
