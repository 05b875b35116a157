/*
 * Holds one row of values and compares rows by content: two rows are equal when they have the same
 * count and equal items in the same order, and an optional comparer can replace the items' own
 * Equals. The hash is taken from the comma-joined text.
 */
using System.Collections.Generic;
using System.Linq;

namespace AddinInterfaces.Models
{
    public class DataObjectList : List<object>
    {
        public override string ToString()
        {
            return string.Join(",", ToArray());
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj is DataObjectList other)
            {
                // Overload resolution picks Equals(DataObjectList) here, so the typed comparison
                // does the work instead of this method calling itself.
                return this.Equals(other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public bool Equals(DataObjectList other)
        {
            if (other == null)
            {
                return false;
            }

            return other.Count == Count && this.SequenceEqual(other);
        }

        public bool Equals(DataObjectList other, IEqualityComparer<object> comparable)
        {
            if (other == null)
            {
                return false;
            }

            return other.Count == Count && this.SequenceEqual(other, comparable);
        }
    }
}
