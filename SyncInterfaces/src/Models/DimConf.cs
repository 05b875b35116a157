/*
 * A plain name and value pair filled by data-contract serialization, with no logic.
 */
using Talvezo.DotNet.Utils.Extensions;
using System.Runtime.Serialization;
using SyncInterfaces.Interfaces;
namespace SyncInterfaces.Models
{
    [DataContract]
    public class DimConf
    {
        [DataMember] public string name;
        [DataMember] public string value;
    }
}
