/*
 * Holds a function's id and name as the shared base for function data.
 */
using System.Runtime.Serialization;

namespace Talvezo.DotNet.ServerModels
{
    [DataContract]
    public class FunctionDataBase
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
