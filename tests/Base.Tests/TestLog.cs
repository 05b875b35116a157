using System.IO;
using Talvezo.DotNet.Utils.Logging;

// Mono 6.8 crashes natively now and then when test classes start side by side.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Base.Tests
{
    internal static class TestLog
    {
        public static void Init() => LogHelper.InitLogger("Base.Tests", Path.GetTempPath());
    }
}
