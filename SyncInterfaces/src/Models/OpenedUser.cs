/*
 * A user's first name, last name and email read from JSON, plus a signature string and a display
 * name built from them.
 */
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json.Serialization;
using SyncInterfaces.Interfaces;
using System;
using System.Runtime.Serialization;
namespace SyncInterfaces.Models
{
    [DataContract]
    public class OpenedUser: ISchemaSignature
    {
        [DataMember(Name ="first_name")]
        public string FirstName { get; set; }

        [DataMember(Name = "last_name")]
        public string LastName { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        /// <summary>
        /// Null parts become empty text. For example, first A, last B and email c give A_B_c, and a
        /// user with only email c gives __c.
        /// </summary>
        public string Signature => $"{FirstName}_{LastName}_{Email}";

        /// <summary>
        /// Falls back to Email only when both names are null or whitespace. With a single name set,
        /// Trim removes the spare space, so last name Lee alone gives Lee.
        /// </summary>
        public string DisplayName => !FirstName.IsNullOrWhiteSpace() || !LastName.IsNullOrWhiteSpace() ? $"{FirstName} {LastName}".Trim() : Email;
    }
}
