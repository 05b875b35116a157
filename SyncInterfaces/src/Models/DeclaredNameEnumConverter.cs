using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SyncInterfaces.Models
{
    /// <summary>
    /// Writes an enum value under the first member declared for it (its EnumMember text when it has
    /// one), so alias members that share a value never change the name on the wire. Where no
    /// StringEnumConverter is in use the value is written as a number, as before. Reads as
    /// StringEnumConverter does, so every member name is understood.
    /// </summary>
    public class DeclaredNameEnumConverter : StringEnumConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null || !serializer.Converters.Any(c => c is StringEnumConverter))
            {
                writer.WriteValue(value == null ? null : (object)Convert.ToInt64(value));
                return;
            }

            var field = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.GetValue(null).Equals(value));
            if (field == null)
            {
                base.WriteJson(writer, value, serializer);
                return;
            }

            writer.WriteValue(field.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? field.Name);
        }
    }
}
