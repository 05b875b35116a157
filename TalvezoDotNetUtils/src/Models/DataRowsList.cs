/*
 * A table kept as rows of DataObjectList. The column methods edit every row in place at the same
 * position, so rows of equal length stay aligned. ToString wraps each row in parentheses and joins
 * rows with CRLF, e.g. rows 1,2 and 3,4 give "(1,2)\r\n(3,4)". Equality compares rows in order
 * through DataObjectList's content equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talvezo.DotNet.Utils.Models
{
    public class DataRowsList : List<DataObjectList>
    {
        public override string ToString()
        {
            var values = GetStringArray();
            var result = string.Join("\r\n", values);

            return result;
        }

        /// <summary>
        /// Insert throws when idx is beyond a row's Count, and rows handled before that row keep
        /// the inserted value.
        /// </summary>
        public void AddColumn(int idx, object value)
        {
            foreach (var row in this)
            {
                row.Insert(idx, value);
            }
        }

        /// <summary>
        /// The same value object is appended to every row, so a reference type is shared by all
        /// rows.
        /// </summary>
        public void AddColumn(object value)
        {
            foreach (var row in this)
            {
                row.Add(value);
            }
        }

        public void RemoveColumnAt(int idx)
        {
            foreach (var row in this)
            {
                row.RemoveAt(idx);
            }
        }
        

        private string[] GetStringArray()
        {
            var values = new string[Count];
            var counter = 0;
            
            // The counter fills values in list order, one entry per row.
            ForEach(dataObjectList =>
            {
                values[counter] = $"({dataObjectList})";
                counter++;
            });
            
            return values;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            return obj is DataRowsList other && Equals(other);
        }
        
        public bool Equals(DataRowsList other) {
            if (other is null)
            {
                return false;
            }
            
            // SequenceEqual uses default equality, which reaches DataObjectList's Equals override
            // for each pair of rows.
            return other.Count == Count && this.SequenceEqual(other);
        }
        
        /// <summary>
        /// Hashes the row count only, so equal tables always hash alike, while tables of the same
        /// size with different contents share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Count.GetHashCode();    
        }
    }
}
