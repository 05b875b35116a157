using System.IO;
using Microsoft.Office.Interop.Excel;
using Talvezo.DotNet.Utils.Logging;

// Mono 6.8 crashes natively now and then when test classes start side by side.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AddinLibrary.Tests
{
    /// <summary>The ExcelExtensions tests' host: a logger (the add-in host starts one) and a new stand-in workbook.</summary>
    internal static class ExcelStandIn
    {
        static ExcelStandIn() => LogHelper.InitLogger("AddinLibrary.Tests", Path.GetTempPath());

        public static void Init() { }

        public static Worksheet NewSheet() => (Worksheet)new Application().Workbooks.Add().Worksheets[1];
    }
}
