/*
 * List of widget filters whose schema signature joins each filter's signature with "_", for
 * example "False_12a_False_13".
 */
using SyncInterfaces.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace AddinInterfaces.Models.Filters
{
    public class FilterList : List<Filter>, ISchemaSignature
    {
        public FilterList()
        {
        }

        public FilterList(IEnumerable<Filter> filters) : base(filters)
        {
        }
        public string Signature
        {
            get
            {
                // An empty list yields an empty string rather than a signature.
                return this.Count != 0 ? string.Join("_", this.Select(a => a.Signature)) : "";
            }
        }
    }
}
