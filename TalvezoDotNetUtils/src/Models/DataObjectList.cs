/*
 * A list of arbitrary values that compares by content: two lists are equal when they have the same
 * length and their items, turned into strings with null kept as null, match pairwise under
 * StringAsContentTypeComparer(4). ToString joins the items with commas, and the hash code is taken
 * from that text.
 */
using System.Collections.Generic;
using System.Linq;
using Talvezo.DotNet.Utils.Comparers;

namespace Talvezo.DotNet.Utils.Models
{
    public class DataObjectList : List<object>
    {
        public DataObjectList()
        {
        }

        public DataObjectList(IEnumerable<object> other) : base(other)
        {
        }

        public override string ToString()
        {
            return string.Join(",", this.ToArray());
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Only another DataObjectList can be equal; a plain List<object> holding the same
            // items is not.
            return obj is DataObjectList other && Equals(other);
        }
        
        public override int GetHashCode()
        {
            return ToString().GetHashCode();    
        }
        
        public bool Equals(DataObjectList other) {
            if (other is null)
            {
                return false;
            }
            
            if (other.Count == Count) 
            {
                // Both projections are lazy; SequenceEqual walks them in order and stops at the
                // first pair that differs.
                var a = this.Select(x => x?.ToString());
                var b = other.Select(x => x?.ToString());
                
                return a.SequenceEqual(b, new StringAsContentTypeComparer(4));
            }
            
            return false;
        }
    }
}
