/*
 * Holds a report library entry with an optional id.
 */
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models.ReportLibrary
{
    [DataContract]
    public class ReportLibraryModel
    {
        [DataMember(Name = "id")]
        public int? Id { get; set; }
    }
}
