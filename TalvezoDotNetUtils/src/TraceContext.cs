/*
 * Process-wide last-written trace id; volatile makes each thread read the newest value.
 */
namespace Talvezo.DotNet.Utils
{
    public static class TraceContext
    {
        private static volatile string _current;

        public static string Current
        {
            get => _current;
            set => _current = value;
        }
    }
}
