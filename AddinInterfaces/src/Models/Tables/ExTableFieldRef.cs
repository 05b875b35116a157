/*
 * References one field by id in an external table create request.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Tables
{
    [DataContract]
    public class ExTableFieldRef
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }
    }
}
