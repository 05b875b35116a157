/*
 * Read-only view of a CultureInfo that exposes its names, identifiers, number and text info, and
 * date and time patterns as properties. Every getter reads the wrapped culture on each access, so
 * nothing is cached. An instance built with the parameterless constructor holds a null culture,
 * and any getter on it throws NullReferenceException.
 */
using System.Globalization;

namespace AddinInterfaces.Models
{
    public class CultureInfoParams
    {
        /// <summary>
        /// Assigned only by the constructor and never exposed for writing, so each instance keeps
        /// one culture.
        /// </summary>
        private CultureInfo _cultureInfo;
        public CultureInfoParams() { }

        public CultureInfoParams(CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
        }
        public string Name
        {
            get
            {
                return _cultureInfo.Name;
            }
        }

        public NumberFormatInfo NumberFormatInfo
        {
            get
            {
                return _cultureInfo.NumberFormat;
            }
        }

        public TextInfo TextInfo
        {
            get
            {
                return _cultureInfo.TextInfo;
            }
        }

        /// <summary>
        /// The four date and time patterns come from the culture's DateTimeFormat, so any pattern
        /// customised on that object shows through here.
        /// </summary>
        public string ShortDatePattern
        {
            get 
            {
                return _cultureInfo.DateTimeFormat.ShortDatePattern;
            }
        }

        public string ShortTimePattern
        {
            get
            {
                return _cultureInfo.DateTimeFormat.ShortTimePattern;
            }
        }

        public string LongDatePattern
        {
            get 
            {
                return _cultureInfo.DateTimeFormat.LongDatePattern;
            }
        }

        public string LongTimePattern
        {
            get
            {
                return _cultureInfo.DateTimeFormat.LongTimePattern;
            }
        }

        public string DisplayName
        {
            get
            {
                return _cultureInfo.DisplayName;
            }
        }

        public string NativeName
        {
            get
            {
                return _cultureInfo.NativeName;
            }
        }
        public string TwoLetterISOLanguageName
        {
            get
            {
                return _cultureInfo.TwoLetterISOLanguageName;
            }
        }
        public string ThreeLetterWindowsLanguageName
        {
            get
            {
                return _cultureInfo.ThreeLetterWindowsLanguageName;
            }
        }
        public bool IsNeutralCulture
        {
            get
            {
                return _cultureInfo.IsNeutralCulture;
            }
        }
        /// <summary>
        /// KeyboardLayoutId and LCID are numeric Windows identifiers returned unchanged from the
        /// culture.
        /// </summary>
        public int KeyboardLayoutId
        {
            get
            {
                return _cultureInfo.KeyboardLayoutId;
            }
        }
        public int LCID
        {
            get
            {
                return _cultureInfo.LCID;
            }
        }
    }
}
