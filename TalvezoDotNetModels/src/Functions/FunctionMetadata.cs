/*
 * Holds a function's id, its name and the names of the values it calculates.
 */
namespace Talvezo.DotNet.Models.Functions
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Talvezo.DotNet.Utils.Extensions;

    [DataContract]
    public class FunctionMetadata
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// A HashSet with the default string comparer, so a repeated name is stored once and names
        /// that differ only in case are kept apart.
        /// </summary>
        [DataMember(Name = "calculated_value_names")]
        public HashSet<string> CalculatedValuesNames { get; set; } = new HashSet<string>();
    }
}
