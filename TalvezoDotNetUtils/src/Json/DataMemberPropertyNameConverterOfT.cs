using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Talvezo.DotNet.Utils.Json
{
    /// <summary>
    /// Reads an object member by member into a new T, matching each JSON name to a property by its
    /// DataMember name (exact case) or by property name ignoring case.
    /// </summary>
    public class DataMemberPropertyNameConverter<T> : JsonConverter<T> where T : new()
    {
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException("Expected StartObject token");
            }

            var obj             = new T();
            // Properties are taken from typeToConvert, not typeof(T), so a derived type passed in
            // is still searched by its own members.
            var properties      = typeToConvert.GetProperties();

            // Stops at the object's own EndObject; nested values are fully consumed by the
            // branches below, so a nested EndObject never reaches this check.
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName  = reader.GetString();
                    reader.Read();

                    // The first property that matches wins, so if one property's DataMember name
                    // equals another property's name, declaration order decides which gets the
                    // value.
                    var property = properties.FirstOrDefault(p =>
                        p.GetCustomAttributes(typeof(DataMemberAttribute), false)
                            .Cast<DataMemberAttribute>()
                            .FirstOrDefault()?.Name == propertyName || 
                        p.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));

                    if (property != null)
                    {
                        // The value must still be skipped so the reader lands on the next property
                        // name.
                        if (!property.CanWrite)
                        {
                            // Property has no setter - skip it
                            reader.Skip(); // Skip the current property value
                            continue;
                        }

                        object value;

                        // Handle object properties
                        if (property.PropertyType == typeof(object))
                        {
                            // Properties typed object get a bare primitive; a nested object or
                            // array is skipped and yields null here.
                            value = ConvertJsonTokenToPrimitive(ref reader);
                        }
                        // Explicitly handle List<string> to avoid JsonSerializer issues
                        else if (property.PropertyType == typeof(List<string>))
                        {
                            value = DeserializeStringList(ref reader);
                        }
                        // Lenient nullable long handling (numbers may arrive as floats, strings, or empty strings)
                        else if (property.PropertyType == typeof(long?) || property.PropertyType == typeof(long))
                        {
                            value = DeserializeNullableLong(ref reader, property.PropertyType == typeof(long));
                        }
                        else
                        {
                            // Passing the same options lets registered converters apply to nested
                            // types, including another instance of this one.
                            value = JsonSerializer.Deserialize(ref reader, property.PropertyType, options);
                        }

                        // A JSON null for a non-nullable value type fails inside SetValue rather
                        // than being defaulted.
                        property.SetValue(obj, value);
                    }
                    else
                    {
                        // Skip properties that are not found
                        reader.Skip();
                    }
                }
            }

            return obj;
        }

        // Dedicated deserializer that handles string lists, including nested arrays, nulls, and mixed tokens
        private static List<string> DeserializeStringList(ref Utf8JsonReader reader)
        {
            // If the property is null, return null
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            // Expect an array start
            if (reader.TokenType != JsonTokenType.StartArray)
            {
                throw new JsonException("Expected StartArray token for List<string> property");
            }

            var list      = new List<string>();
            // Starts at 1 for the outer array; nested containers are skipped whole below, so in
            // practice only the outer EndArray changes it.
            int depth     = 1; // track nested arrays/objects depth while inside this array

            while (true)
            {
                if (!reader.Read())
                {
                    throw new JsonException("Unexpected end of JSON while reading List<string> property; missing EndArray token.");
                }

                // End of the array when depth returns to zero
                if (reader.TokenType == JsonTokenType.EndArray)
                {
                    depth--;
                    if (depth == 0)
                    {
                        break;
                    }
                    // End of an inner array we skipped - ignore
                    continue;
                }

                // Convert the current token into its string representation
                string str;

                switch (reader.TokenType)
                {
                    case JsonTokenType.String:
                        str = reader.GetString();
                        break;

                    case JsonTokenType.Number:
                        // Try integer first, then double, otherwise fall back to raw JSON
                        if (reader.TryGetInt64(out long longVal))
                        {
                            str = longVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else if (reader.TryGetDouble(out double dbl))
                        {
                            // Numbers beyond the long range, such as 1e30, are stored in their
                            // invariant double text, not as written.
                            str = dbl.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // Reached only for numbers that fit neither long nor double; the raw
                            // UTF-8 token text is kept.
                            str = System.Text.Encoding.UTF8.GetString(reader.HasValueSequence ? reader.ValueSequence.ToArray() : reader.ValueSpan.ToArray());
                        }
                        break;

                    case JsonTokenType.True:
                        str = "true";
                        break;

                    case JsonTokenType.False:
                        str = "false";
                        break;

                    case JsonTokenType.StartObject:
                    case JsonTokenType.StartArray:
                        // Nested objects/arrays are not expected for a List<string>; skip them and record null
                        reader.Skip();
                        // A null entry keeps the list the same length as the JSON array, so
                        // element positions still line up.
                        str = null;
                        break;

                    default:
                        str = null; // covers JsonTokenType.Null and anything else
                        break;
                }

                list.Add(str);
            }

            return list;
        }

        /// <summary>
        /// Reads JSON number tokens and converts them into long, including when the numbers arrive quoted or as floats ("123", 123.0).
        /// </summary>
        /// <remarks>
        /// <para>
        /// When <paramref name="nonNullable"/> is <c>true</c>, returns <c>0</c> for empty strings (for
        /// <c>long</c> properties that have a default value of 0).
        /// </para>
        /// <para>
        /// When <paramref name="nonNullable"/> is <c>false</c>, returns <c>null</c> for empty strings (for
        /// <c>long?</c> properties where 0 would be semantically different from an absent value).
        /// </para>
        /// </remarks>
        private static object DeserializeNullableLong(ref Utf8JsonReader reader, bool nonNullable)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Null:
                    return nonNullable ? 0L : (long?)null;

                case JsonTokenType.Number:
                    if (reader.TryGetInt64(out long l))
                    {
                        return l;
                    }
                    // Tolerate float values like 1696063200.0
                    return (long)reader.GetDouble();

                case JsonTokenType.String:
                    string str = reader.GetString();
                    if (long.TryParse(str,
                            System.Globalization.NumberStyles.Integer,
                            System.Globalization.CultureInfo.InvariantCulture,
                            out long fromInt))
                    {
                        return fromInt;
                    }
                    // Accepts forms such as "1.5e3", which becomes 1500, that the integer parse
                    // rejects.
                    if (double.TryParse(str,
                            System.Globalization.NumberStyles.Float,
                            System.Globalization.CultureInfo.InvariantCulture,
                            out double fromDouble))
                    {
                        return (long)fromDouble;
                    }
                    // Empty string can legitimately be treated as 0 or null depending on the property being nullable.
                    return nonNullable ? 0L : (long?)null;

                default:
                    // Booleans, objects and arrays land here; a nested container is skipped whole.
                    reader.Skip();
                    return nonNullable ? 0L : (long?)null;
            }
        }

        private static object ConvertJsonTokenToPrimitive(ref Utf8JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.String:
                    return reader.GetString();
                case JsonTokenType.Number:
                    // Int32 is tried first, so small numbers come back boxed as int, not long.
                    // Callers must handle both types.
                    if (reader.TryGetInt32(out int i)) return i;
                    if (reader.TryGetInt64(out long l)) return l;
                    return reader.GetDouble();
                case JsonTokenType.True:
                    return true;
                case JsonTokenType.False:
                    return false;
                case JsonTokenType.Null:
                    return null;
                default:
                    reader.Skip();
                    return null;
            }
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            // Writes each readable property under its DataMember name, or its property name,
            // so this converter is not picked again for T itself.
            writer.WriteStartObject();
            foreach (var property in value.GetType().GetProperties())
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                var name = property.GetCustomAttributes(typeof(DataMemberAttribute), false)
                    .Cast<DataMemberAttribute>()
                    .FirstOrDefault()?.Name ?? property.Name;
                writer.WritePropertyName(name);
                JsonSerializer.Serialize(writer, property.GetValue(value), property.PropertyType, options);
            }
            writer.WriteEndObject();
        }
    }
}
