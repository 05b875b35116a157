/*
 * Reads a CSV source into a DataRowsList made of rows of field strings, with optional rounding of
 * numeric fields. CsvTypeConverter works on each field as it is read: numeric text is rounded to a
 * fixed number of decimal places, and other text is returned unchanged. CsvUtils opens a file or a
 * stream, and one private routine walks the records in order with CsvHelper under the invariant
 * culture.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Models;
using System;
using System.Globalization;
using System.IO;

namespace Talvezo.DotNet.Utils
{

    public class CsvTypeConverter : ITypeConverter
    {
        /// <summary>
        /// Number of decimal places kept; decimal.Round accepts 0 to 28 and throws
        /// ArgumentOutOfRangeException for any other value when a field is converted.
        /// </summary>
        private readonly int _maxPrecision;

        public CsvTypeConverter(int maxPrecision)
        {
            _maxPrecision = maxPrecision;
        }

        public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            if (!string.IsNullOrEmpty(text))
            {
                decimal? number = text.ToDecimal();
                if (!number.HasValue)
                {
                    return text;
                }
                else
                {
                    // Midpoints round away from zero, so a parsed 2.345 with 2 places becomes 2.35
                    // and -2.345 becomes -2.35; the result is formatted by decimal.ToString using
                    // the current culture.
                    return decimal.Round(number.Value, _maxPrecision, MidpointRounding.AwayFromZero).ToString();
                }
            }
            return text;
        }

        public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            return value.ToStringOrEmpty();
        }
    }
    public static class CsvUtils
    {
        public static DataRowsList CsvToRowsList(string fileName, CsvTypeConverter typeConverter)
        {
            using (var reader = new StreamReader(fileName))
            {
                return CsvToRowsList(reader, typeConverter);
            }
        }

        /// <summary>
        /// Disposing the StreamReader also closes the caller's stream.
        /// </summary>
        public static DataRowsList CsvToRowsList(Stream stream, CsvTypeConverter typeConverter)
        {
            using (var reader = new StreamReader(stream))
            {
                return CsvToRowsList(reader, typeConverter);
            }
        }
        private static DataRowsList CsvToRowsList(StreamReader reader, CsvTypeConverter typeConverter)
        {

            var r = new DataRowsList();

            using (CsvReader csv = new CsvReader(reader, CultureInfo.InvariantCulture, false))
            {
                while (csv.Read())
                {
                    var l = new DataObjectList();
                    // Parser.Count is the field count of the current record, so rows can differ in
                    // length.
                    for (int i = 0; i < csv.Parser.Count; i++)
                    {
                        if (typeConverter != null)
                        {

                            // The converter's result, either the original text or the rounded
                            // number string, becomes the field value.
                            var field = csv.GetField<string>(i, typeConverter);
                            // A null field is left out, which moves the later fields of that row
                            // one place left.
                            if (field != null)
                            {
                                l.Add(field);
                            }
                        }
                        else
                        {
                            var field = csv.GetField(i);
                            if (field != null)
                            {
                                l.Add(field);
                            }
                        }

                    }
                    r.Add(l);
                }
            }
            return r;
        }
    }
}
