/*
 * Supplies System.Text.Json converters for types marked with DataContractAttribute: CanConvert
 * accepts only such types, and CreateConverter builds a DataMemberPropertyNameConverter closed
 * over the requested type.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Talvezo.DotNet.Utils.Json
{
    public class DataMemberPropertyNameConverter : JsonConverterFactory
    {
        /// <summary>
        /// The inherit flag is false, so an attribute found only on a base class does not make a
        /// derived type convertible.
        /// </summary>
        public override bool CanConvert(Type typeToConvert)
            => typeToConvert.GetCustomAttributes(typeof(DataContractAttribute), false).Length > 0;

        public override JsonConverter CreateConverter(
            Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
        {
            return (JsonConverter)Activator.CreateInstance(typeof(DataMemberPropertyNameConverter<>)
                .MakeGenericType(typeToConvert));
        }
    }
}
