/*
 * Reads a string property that may arrive as a string, an array or another token: null stays null,
 * an array yields its first element as a string (null when empty), and anything else gives its
 * JSON text. Writing emits the plain string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Talvezo.DotNet.Utils.Json;

public class StringOrFirstArrayElementConverter : JsonConverter<string>
{
    public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue,
        JsonSerializer serializer)
    {
        var token = JToken.Load(reader);
        if (token.Type == JTokenType.Null)
            return null;
        if (token.Type == JTokenType.String)
            return token.Value<string>();
        if (token.Type == JTokenType.Array)
        {
            var first = token.First;
            return first?.Value<string>();
        }

        return token.ToString();
    }

    public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
    {
        writer.WriteValue(value);
    }
}
