/*
 * Describes named inputs, keeping only Type and Name for data-contract serialization while the
 * live object stays in memory. InputObjects is a list that looks entries up by Name and keeps at
 * most one entry per name through AddOrUpdate.
 */
using Talvezo.DotNet.Utils.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models
{
    [DataContract]
    public class InputObject
    {
        [DataMember]
        public InputObjectType Type { get; set; }
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// Left out of serialization, so after a round trip this is null and DisplayName returns an
        /// empty string.
        /// </summary>
        [IgnoreDataMember]
        public object Object { get; set; }
        [IgnoreDataMember]
        public string DisplayName
        {
            get
            {
                // Reads the object as an Excel Name and shows it as "Name (RefersTo)"; with no
                // object the result is an empty string.
                if (Object != null)
                {
                    return $"{(Object as Microsoft.Office.Interop.Excel.Name).Name} ({(Object as Microsoft.Office.Interop.Excel.Name).RefersTo})";
                }
                return "";
            }
        }
    }

    public class InputObjects : List<InputObject>
    {
        public InputObject GetByName(string name)
        {
            // Returns the first entry whose Name matches through CmpNoCase, or null.
            return this.FirstOrDefault(a=>a.Name.CmpNoCase(name));
        }
        /// <summary>
        /// Replacement is remove-then-append, so an updated entry moves to the end of the list.
        /// </summary>
        public void AddOrUpdate(InputObject o)
        {
            var k = GetByName(o.Name);
            if (k != null)
            {
                Remove(k);
            }
            Add(o);
        }
    }
}
