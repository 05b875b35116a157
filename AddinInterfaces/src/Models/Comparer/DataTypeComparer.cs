using System;
using System.Collections.Generic;
using System.Linq;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Models;

namespace AddinInterfaces.Models.Comparer
{
    /// <summary>
    /// Compares two data lists element by element with the rounding- and date-tolerant object
    /// comparer, so lists that differ only in formatting count as equal.
    /// </summary>
    public class DataObjectContentAsStringTypeComparer : IEqualityComparer<DataObjectList>
    {
        public bool Equals(DataObjectList one, DataObjectList two)
        {
            // Null and empty lists are treated as the same, so a missing list matches an empty
            // one.
            if (one.IsNullOrEmpty() && two.IsNullOrEmpty())
                return true;

            if (one is null || two is null)
                return false;

            return two.SequenceEqual(one, new ObjectContentAsStringTypeComparer());
        }

        /// <summary>
        /// Uses the list's own hash rather than one built from its content, so lists that compare
        /// equal here can still hash differently.
        /// </summary>
        public int GetHashCode(DataObjectList item)
        {
            return item.GetHashCode();
        }


    } 
    public class ObjectContentAsStringTypeComparer : IEqualityComparer<object>
    {
        // this really should be a method of Talvezo.DotNet.Util.Extensions. But, will live here for now
        // if you are going to modify this method, make sure you do understand how CreateWorkBookId() works first!
        // this method Is Used to verify a BUDGET structure matches it's definition. we don't test it in the tests project. remember this method is used for worksheets or ranges;
        // usually we compare Dynamic ranges or tables or lists/workbooks
        private int _maxPercision = 4; // meaning .0001 - this is to allow for JS precision issue which will cause 1.0/3 to become .3333333 vs .3333333333333333 - having .3333333333333 vs .3333333333334 passes as a valid reason to need a new schema despite having the same content
        /// <summary>
        /// Null, empty and whitespace values all count as equal; other values are normalized and
        /// then compared without regard to case.
        /// </summary>
        public bool Equals(object one, object two)
        {
            if (one is null && two is null)
                return true;

            var str1 = one?.ToString() ?? "";
            var str2 = two?.ToString() ?? "";

            if (str1.IsNullOrWhiteSpace() && str2.IsNullOrWhiteSpace())
                return true;

            one = Normalize(str1);
            two = Normalize(str2);

            if (one.ToString()!.CmpNoCase(two.ToString()))
                return true;

            // By this point both values are normalized strings, and this compares them by
            // reference.
            return two == one;
        }

        /// <summary>
        /// A number becomes fixed four-decimal text, for example "0.33333333" becomes "0.3333". A
        /// date becomes the default DateTime text. Anything else is HTML-decoded and lowercased.
        /// </summary>
        protected string Normalize(string? s)
        {
            var d = s.ToDecimal();
            if (d != null)
                return decimal.Round(d!.Value, _maxPercision, MidpointRounding.AwayFromZero)
                             .ToString("F" + _maxPercision);
            DateTime? dt = s?.ToDate();// mainly we expect fileboxes with iso dates - like 2020-04-30T09:19:06.001 to match regular dates like 4/30/2020
            if (dt != null)
                return dt.ToString(); // here the same formatting that is used by the DR server

            return s?.HtmlDecode().ToLower() ?? string.Empty;
        }

        /// <summary>
        /// Hashes the normalized text so that values equal under Equals tend to fall in the same
        /// bucket. A null item throws here.
        /// </summary>
        public int GetHashCode(object item)
        {
            return Normalize(item.ToString()).GetHashCode();
        }

    }

}
