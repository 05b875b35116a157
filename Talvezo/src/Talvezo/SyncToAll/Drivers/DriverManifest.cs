/*
 * Turns a driver's manifest text into a DriverManifest and rejects anything malformed with
 * InvalidDataException. Parse reads the JSON object and fills each field through RequiredString,
 * RequiredInt and ReadIsolation, each of which throws on a missing or wrongly typed value. Last,
 * it checks that the assembly name is a bare .dll file name with no path parts.
 */
namespace Talvezo.SyncToAll.Drivers
{
    using System;
    using System.IO;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>driver.json sits next to each driver DLL and names its entry point.</summary>
    public sealed class DriverManifest
    {
        public const string FileName = "driver.json";

        public string Type;
        public string Assembly;
        public string Class;
        public int ContractMajor;
        public DriverIsolation Isolation;

        /// <exception cref="InvalidDataException">The document is malformed, or the assembly name is not a plain .dll.</exception>
        public static DriverManifest Parse(string json)
        {
            JObject root;
            try
            {
                // A null document becomes empty text, which fails to parse, so it surfaces as the
                // same InvalidDataException as any other malformed input.
                root = JObject.Parse(json ?? string.Empty);
            }
            catch (JsonException ex)
            {
                throw new InvalidDataException("driver.json is not a JSON object: " + ex.Message);
            }

            var manifest = new DriverManifest
            {
                Type = RequiredString(root, "type"),
                Assembly = RequiredString(root, "assembly"),
                Class = RequiredString(root, "class"),
                ContractMajor = RequiredInt(root, "contract_major"),
                Isolation = ReadIsolation(root)
            };

            // The check runs on the trimmed value, so " drv.DLL " passes as "drv.DLL" because the
            // extension test ignores case, while "sub/drv.dll" or "..\\drv.dll" are rejected.
            if (!IsPlainDllFileName(manifest.Assembly))
            {
                throw new InvalidDataException(
                    "driver.json \"assembly\" must be a .dll file name inside the driver folder, got '" + manifest.Assembly + "'");
            }

            return manifest;
        }

        private static DriverIsolation ReadIsolation(JObject root)
        {
            JToken token = root["isolation"];
            // An absent key and an explicit JSON null both mean no isolation.
            if (token == null || token.Type == JTokenType.Null)
            {
                return DriverIsolation.None;
            }

            // Non-string tokens such as 1 or true become null and reach the default branch;
            // matching is exact, so "AppDomain" with capitals is rejected.
            string value = token.Type == JTokenType.String ? ((string)token).Trim() : null;
            switch (value)
            {
                case "none":
                    return DriverIsolation.None;
                case "appdomain":
                    return DriverIsolation.AppDomain;
                default:
                    throw new InvalidDataException("driver.json \"isolation\" must be \"none\" or \"appdomain\"");
            }
        }

        private static string RequiredString(JObject root, string key)
        {
            JToken token = root[key];
            // Only JSON strings count, so a number such as 5 or a whitespace-only string fails
            // here; the returned value is trimmed.
            if (token == null || token.Type != JTokenType.String || string.IsNullOrWhiteSpace((string)token))
            {
                throw new InvalidDataException("driver.json \"" + key + "\" must be a non-empty string");
            }

            return ((string)token).Trim();
        }

        private static int RequiredInt(JObject root, string key)
        {
            JToken token = root[key];
            if (token == null || token.Type != JTokenType.Integer)
            {
                throw new InvalidDataException("driver.json \"" + key + "\" must be an integer");
            }

            try
            {
                // An integer token outside the Int32 range, such as 3000000000, makes the cast
                // throw OverflowException, reported below as out of range.
                return (int)token;
            }
            catch (OverflowException)
            {
                throw new InvalidDataException("driver.json \"" + key + "\" is out of range");
            }
        }

        private static bool IsPlainDllFileName(string name)
        {
            // The explicit separator list rejects slashes and drive colons even where the
            // platform's invalid-character set is narrower.
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name.IndexOfAny(new[] { '/', '\\', ':' }) < 0
                && name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase);
        }
    }
}
