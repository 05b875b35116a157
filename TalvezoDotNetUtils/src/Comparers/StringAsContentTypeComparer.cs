using System;
using System.Collections.Generic;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;

namespace Talvezo.DotNet.Utils.Comparers
{
    /// <summary>
    /// Compares cell texts by content: numbers rounded to the given number of decimals, dates by
    /// their parsed value, anything else HTML-decoded and without regard to case.
    /// </summary>
    public class StringAsContentTypeComparer : IEqualityComparer<string>
    {
        private readonly int _maxPrecision;

        public StringAsContentTypeComparer(int maxPrecision)
        {
            _maxPrecision = maxPrecision;
        }

        public bool Equals(string one, string two)
        {
            if (one.IsNullOrWhiteSpace() && two.IsNullOrWhiteSpace())
                return true;

            return Normalize(one).CmpNoCase(Normalize(two));
        }

        public int GetHashCode(string item)
        {
            return Normalize(item).GetHashCode();
        }

        private string Normalize(string s)
        {
            var d = s.ToDecimal();
            if (d != null)
                return decimal.Round(d.Value, _maxPrecision, MidpointRounding.AwayFromZero).ToString("F" + _maxPrecision);
            var dt = s?.ToDate();
            if (dt != null)
                return dt.ToString();

            return s?.HtmlDecode().ToLower() ?? string.Empty;
        }
    }
}
