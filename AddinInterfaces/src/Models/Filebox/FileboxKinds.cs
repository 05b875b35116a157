using System.Collections.Generic;

namespace AddinInterfaces.Models.Filebox
{
    public static class FileboxKinds
    {
        public const string FieldName = "kinds";

        public const string ManualInput = "manual_input";
        public const string Report = "report";

        public static IReadOnlyList<string> Only(string kind)
        {
            return new[] { kind };
        }

        public static string ToFormValue(IReadOnlyList<string> kinds)
        {
            return kinds is { Count: > 0 }
                ? Newtonsoft.Json.JsonConvert.SerializeObject(kinds, Newtonsoft.Json.Formatting.None)
                : null;
        }
    }
}
