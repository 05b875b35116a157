/*
 * Typed list of global filters, adding only a parameterless constructor.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Filters
{
    [DataContract]
    public class GlobalFilterList : List<GlobalFilter>
    {
        public GlobalFilterList() : base()
        {

        }
    }
}
