/*
 * Defines three string constants that name the kinds of analytics provider, for matching a
 * provider identifier.
 */
namespace AddinInterfaces.Interfaces.Analytics
{
    public static class AnalyticsProviderKind
    {
        public const string Internal = "internal";
        public const string Heap = "heap";
        public const string Mixpanel = "mixpanel";
    }
}
