/*
 * Newtonsoft.Json helpers for comparing, reading and writing JSON. Normalize rebuilds a token with
 * object properties and array elements in a fixed order, and DeepCompareTo uses it to compare two
 * tokens regardless of that order. The Serialize overloads build a JsonSerializer from settings
 * and write through a StringWriter; the memory, conversion and temp-file helpers build on them or
 * on JsonConvert. Some readers return default(T) on null or bad input, while others let exceptions
 * through.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Talvezo.DotNet.Utils.Json
{
    public static class JsonUtils
    {
        /// <summary>
        /// Used by CanBeJson and CanBeTruncatedJson, which test only the first and last character.
        /// </summary>
        private const string CurlyBracketStart = "{";
        private const string CurlyBracketEnd = "}";

        /// <summary>
        /// Object properties are sorted by name and their values normalized recursively; arrays are
        /// normalized element by element and then sorted by each element's text with ordinal
        /// comparison, so element order stops mattering. For example, [{"b":1,"a":2},3] becomes
        /// [3,{"a":2,"b":1}] because '3' sorts before '{'. Scalars and empty objects or arrays come
        /// back as the same instance.
        /// </summary>
        public static JToken Normalize(this JToken token)
        {
            if (token == null)
                return null;

            JToken result = token;

            switch (token.Type)
            {
                case JTokenType.Object:
                    JObject obj = (JObject)token;
                    if (obj.HasValues)
                    {
                        var sorted = new JObject();
                        // OrderBy with no comparer uses the culture-sensitive default string
                        // comparer, unlike the ordinal sort used for array elements.
                        foreach (var prop in obj.Properties().OrderBy(x => x.Name).ToList())
                        {
                            JToken value = prop.Value;
                            value = Normalize(value);
                            sorted.Add(prop.Name, value);
                        }
                        return sorted;
                    }
                    break;

                case JTokenType.Array:
                    var array = (JArray)token;
                    if (array.Count > 0)
                    {
                        result = new JArray(array
                            .Select(Normalize)
                            .OrderBy(x => x?.ToString(), StringComparer.Ordinal));
                    }
                    break;
            }

            return result;
        }

        public static bool DeepCompareTo(this JToken token, JToken other)
        {
            // Returns false when either side is null, even when both are. Otherwise {"a":[1,2]}
            // and {"a":[2,1]} compare equal because both sides are normalized first.
            if (token == null || other == null)
                return false;

            return JToken.DeepEquals(Normalize(token), Normalize(other));
        }

        public static string GetAsStringNoNewLines(this JObject obj)
        {
            if (obj == null)
                return "";

            return obj.ToString(Formatting.None);
        }

        public static JObject LoadFromFile(string filePath)
        {
            return JObject.Parse(File.ReadAllText(filePath));
        }

        public static T DeserializeFromFile<T>(string fileName, JsonSerializerSettings settings = null) where T : new()
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName), settings);
        }

        public static T Deserialize<T>(this string json) where T : new()
        {
            if (json == null)
                return default(T);

            // StringEnumConverter lets enum names in the text be read back, matching what
            // Serialize<T> writes.
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new StringEnumConverter());

            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public static T DeserializeFromStream<T>(Stream stream)
        {
            if (stream == null)
                return default(T);

            try
            {
                // Disposing the StreamReader also closes the caller's stream. Any failure,
                // including malformed JSON, returns default(T) without logging, so bad input looks
                // the same as an empty document.
                using (var streamReader = new StreamReader(stream))
                using (var reader = new JsonTextReader(streamReader))
                {
                    var serializer = new JsonSerializer();
                    return serializer.Deserialize<T>(reader);
                }
            }
            catch
            {
                return default(T);
            }
        }

        public static T Deserialize<T>(JObject obj) where T : new()
        {
            if (obj == null)
                return default(T);

            // Uses a plain serializer, so unlike Deserialize(string) no StringEnumConverter is
            // registered.
            var serializer = new JsonSerializer();
            return serializer.Deserialize<T>(new JTokenReader(obj));
        }

        public static MemoryStream SerializeToMemory<T>(T obj, bool ignoreNullValues = true, bool debugIndentFormatting = true) where T : new()
        {
            var joinString = Serialize(obj, ignoreNullValues, debugIndentFormatting);
            // Encoding.UTF8.GetBytes writes no byte order mark. The stream starts at position 0,
            // and indentation is on by default here.
            return new MemoryStream(Encoding.UTF8.GetBytes(joinString));
        }

        public static T ConvertTo<T>(object obj, bool ignoreNullValues = true, bool debugIndentFormatting = false) where T : new()
        {
            // The round trip through JSON text converts between types whose property names match.
            // With ignoreNullValues true, null source members are left out, so the target keeps
            // the values its constructor sets.
            var serString = Serialize(obj, ignoreNullValues, debugIndentFormatting);
            return Deserialize<T>(serString);
        }

        public static string Serialize<T>(this T obj, bool ignoreNullValues = true, bool identFormatting = false, bool isCamelCase = false) where T : new()
        {
            // Enums are written as names and null members are left out by default; isCamelCase
            // changes only property names, so FirstName becomes firstName.
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new StringEnumConverter());
            settings.NullValueHandling = ignoreNullValues ? NullValueHandling.Ignore : NullValueHandling.Include;

            if (identFormatting)
            {
                settings.Formatting = Formatting.Indented;
            }

            if (isCamelCase)
            {
                settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            }

            var serializer = JsonSerializer.Create(settings);

            var sb = new StringBuilder();
            using (var sw = new StringWriter(sb))
            {
                serializer.Serialize(sw, obj);
            }

            return sb.ToString();
        }

        public static string Serialize<T>(T obj, JsonSerializerSettings settings)
        {
            var serializer = JsonSerializer.Create(settings);

            var sb = new StringBuilder();
            using (var sw = new StringWriter(sb))
            {
                serializer.Serialize(sw, obj);
            }

            return sb.ToString();
        }
         
         
        public static string SerializeJsonOrToString<T>(T obj, JsonSerializerSettings settings)
        {
            // If serialization throws, the result is obj.ToString(), and a null obj then gives
            // null.
            try
            {
                var serializer = JsonSerializer.Create(settings);
                var sb = new StringBuilder();
                using (var sw = new StringWriter(sb))
                {
                    serializer.Serialize(sw, obj);
                }
                return sb.ToString();
            }
            catch
            {
                // fallback: simple ToString
                return obj?.ToString();
            }
        }

        public static T TryDeserialize<T>(string json, JsonSerializerSettings settings)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch
            {
                // Any failure, including a null json string, returns default(T).
                return default(T);
            }
        }


        public static string SerializeWithDelimiter<T>(IEnumerable<T> list, string delimiter) where T : new()
        {
            var stringBuilder = new StringBuilder();
            // Each item is written as compact JSON with the delimiter only between items: two rows
            // with "\n" give "{...}\n{...}" with no trailing delimiter.
            bool bFirst = true;
            using (var stringWriter = new StringWriter(stringBuilder))
            {
                foreach (var rowsData in list)
                {
                    if (!bFirst)
                    {
                        stringWriter.Write(delimiter);
                    }
                    bFirst = false;

                    // CloseOutput false keeps the shared StringWriter open when each per-item
                    // JsonTextWriter is disposed. CreateDefault applies only the global default
                    // settings, so none of the enum or null options of Serialize<T> are used.
                    using (var jsonTextWriter = new JsonTextWriter(stringWriter)
                    {
                        QuoteName = true,
                        Formatting = Formatting.None,
                        CloseOutput = false
                    })
                    {
                        JsonSerializer serializer = JsonSerializer.CreateDefault();
                        serializer.Serialize(jsonTextWriter, rowsData);
                    }
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reads a string containing JSON objects separated by new lines
        /// and returns an enumerable of JSON strings.
        /// </summary>
        /// <param name="jsonWithDelimiter">String with JSON objects separated by \n</param>
        /// <returns>Enumerable of JSON strings</returns>
        public static IEnumerable<string> GetJsonsSeparatedByNewLine(string jsonWithDelimiter)
        {
            // Lazy: the reader is created when enumeration starts and disposed when it ends.
            // ReadLine splits on \n, \r\n or \r, and empty lines come out as empty strings. With
            // "\n" as the delimiter this reads back SerializeWithDelimiter output, since compact
            // JSON keeps newlines inside strings escaped.
            using (var reader = new StringReader(jsonWithDelimiter))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    yield return line;
                }
            }
        }

        /// <summary>
        /// Checks if a string can be considered a JSON object (preferably truncated) 
        /// based on whether it starts with "{" and ends with "}"
        /// </summary>
        /// <param name="input">The input string to check</param>
        /// <returns>True if the string can be considered a JSON object, false otherwise</returns>
        public static bool CanBeJson(this string input)
        {
            if (input == null)
                return false;

            // No parsing is done: "{}" and "{not json}" both give true, and leading whitespace
            // gives false.
            return input.StartsWith(CurlyBracketStart) && input.EndsWith(CurlyBracketEnd);
        }

        /// <summary>
        /// Checks if a string can be considered a truncated JSON object
        /// </summary>
        /// <param name="input">The input string to check</param>
        /// <returns>True if the string can be considered a truncated JSON object, false otherwise</returns>
        public static bool CanBeTruncatedJson(string input)
        {
            return input.StartsWith(CurlyBracketStart) && !input.EndsWith(CurlyBracketEnd);
        }
        public static async Task<string> SerializeToFile(string filePath, object obj)
        {
            // FileMode.Create overwrites an existing file. The object is serialized to one
            // indented string with JsonConvert defaults before writing, not with the enum and null
            // settings of Serialize<T>.
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            using (var sw = new StreamWriter(fs, new UTF8Encoding(false))) // UTF8 without BOM
            {
                var jsonText = JsonConvert.SerializeObject(obj, Formatting.Indented);
                await sw.WriteAsync(jsonText);
            }
            return filePath;
        }

        public static async Task<string> SerializeToTempFile(object obj, string prefix = null)
        {
            // NextAvailableFileInTemp gives a fresh name in the temp folder, numbered only if
            // already taken; with the default null prefix the name starts with "_".
            return await SerializeToFile(Talvezo.DotNet.Utils.IO.DirectoryUtils.NextAvailableFileInTemp(prefix, ".json"), obj);
        }

        public static async Task<bool> SerializeToStream(object obj, Stream stream, bool flushWriter = true)
        {
            try
            {
                // Disposing the StreamWriter closes the caller's stream, so it cannot be used
                // afterwards. The writers flush on disposal, so the text is still written when
                // flushWriter is false; errors are logged and reported as false.
                using (var sw = new StreamWriter(stream))
                using (var jsonWriter = new JsonTextWriter(sw))
                {
                    jsonWriter.Formatting = Formatting.Indented;

                    var serializer = new JsonSerializer();
                    serializer.Serialize(jsonWriter, obj);
                    if (flushWriter)
                    {
                        await jsonWriter.FlushAsync();
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "SerializeToStream - Failed!");
                return false;
            }
            return true;
        }
    }
}
