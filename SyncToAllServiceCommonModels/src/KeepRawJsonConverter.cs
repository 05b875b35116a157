/*
 * Reads a JSON value into T while saving the object's compact text in RawJson; writing is left to
 * the default serializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace SyncToAllServiceCommon.Models
{
    public sealed class KeepRawJsonConverter<T> : JsonConverter
        where T : class, IKeepsRawJson, new()
    {
        /// <summary>
        /// False makes Json.NET serialize T normally, so WriteJson is not reached through the
        /// serializer.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) =>
            objectType == typeof(T);

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);

            if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                return null;
            }

            // A non-object token, such as a string, converts directly and RawJson stays unset.
            if (!(token is JObject obj))
            {
                return token.ToObject<T>(serializer);
            }

            var result = new T();

            using (var objReader = obj.CreateReader())
            {
                serializer.Populate(objReader, result);
            }

            // Formatting.None drops whitespace, so an indented {"url": "a"} is stored as
            // {"url":"a"}; key order still affects string equality.
            result.RawJson = obj.ToString(Formatting.None);
            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            throw new NotSupportedException();
    }

}
