/*
 * String-keyed object dictionary whose keys are compared case-insensitively under the invariant
 * culture; the second constructor copies an existing dictionary using that comparer.
 */
using System;
using System.Collections.Generic;

namespace AddinInterfaces.Models.Widgets
{
    public class FlatDataCaseSensitive : Dictionary<string,object>
    {
        public FlatDataCaseSensitive(): base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        public FlatDataCaseSensitive(Dictionary<string, object> dictionary): base(dictionary, StringComparer.InvariantCultureIgnoreCase)
        {
        }
    }

}
