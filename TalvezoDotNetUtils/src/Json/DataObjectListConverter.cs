/*
 * Newtonsoft converter that loads the whole JSON token, then returns null for JSON null, builds a
 * list from an array's elements, wraps an object as one string element, and throws on any other
 * token. Writing passes the value to the serializer.
 */
using Talvezo.DotNet.Utils.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talvezo.DotNet.Utils.Json
{
    public class DataObjectListConverter : JsonConverter<DataObjectList>
    {
        public override DataObjectList ReadJson(JsonReader reader, System.Type objectType, DataObjectList existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);

            // null JSON → null
            if (token.Type == JTokenType.Null)
                return null;

            // JSON array → directly populate
            if (token.Type == JTokenType.Array)
            {
                // Elements convert with the caller's serializer settings, and a null result
                // becomes an empty list.
                var list = token.ToObject<System.Collections.Generic.List<object>>(serializer) ?? new System.Collections.Generic.List<object>();
                return new DataObjectList(list);
            }

            // JSON object → wrap the serialized representation as a single element
            if (token.Type == JTokenType.Object)
            {
                // The object is kept as compact JSON text, so {"a": 1} becomes the single string
                // {"a":1}.
                return new DataObjectList { token.ToString(Formatting.None) };
            }

            // Strings, numbers and booleans land here.
            throw new JsonSerializationException($"Unexpected token type '{token.Type}' for DataObjectList; expected Array or Object.");
        }

        public override void WriteJson(JsonWriter writer, DataObjectList value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
