using System.IO;
using Talvezo.DotNet.Utils.Logging;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Base.Tests
{
    internal static class TestLog
    {
        public static void Init() => LogHelper.InitLogger("Base.Tests", Path.GetTempPath());
    }
}
