/*
 * Prints rows of values as text: each row's comma-joined items go in parentheses, and rows are
 * separated by a comma and a space, so rows [1,2] and [3] give "(1,2), (3)".
 */
using System.Collections.Generic;

namespace AddinInterfaces.Models
{
    public class DataRowsList : List<DataObjectList>
    {
        public override string ToString()
        {
            return string.Join(", ", GetStringArray());
        }

        private string[] GetStringArray()
        {
            var array = new string[Count];
            int counter = 0;
            ForEach(dataObjectList =>
            {
                array[counter] = string.Format("({0})", dataObjectList);
                counter++;
            });

            return array;
        }
    }
}
