/*
 * Maps type names such as "Date" or "Float" to a DataType, and maps type names to CLR types for
 * storage. Each Is check compares its input against one named constant through CmpNoCase. The
 * constants are static fields, not const, so each check reads their current value.
 */
using Talvezo.DotNet.Utils.Extensions;
using System;
using Talvezo.DotNet.Utils.Interface;

namespace Talvezo.DotNet.Models
{
    public static class Types
    {
        public static string DATE_TYPE = "Date";
        public static string TIME_TYPE = "Time";
        public static string TEXT_TYPE = "Text";
        public static string NUMBER_TYPE = "Number";
        public static string INTEGER_TYPE = "Integer";
        public static string FLOAT_TYPE = "Float";
        public static string BOOL_TYPE = "Boolean";
        public static string UNSPECIFIED_TYPE = "UNSPECIFIED";

		/// <summary>
		/// The first matching check wins, in the order date, bool, text, float, integer, time,
		/// unspecified: "Float" gives DataType.Float. No check uses NUMBER_TYPE, so FromString has
		/// no branch for "Number"; any input that no check matches stays DataType.None.
		/// </summary>
		public static DataType FromString(string type)
		{
            var dataType = DataType.None;
            if (IsDate(type))
            {
                dataType = DataType.Date;
            }
            else if (IsBoolean(type))
            {
                dataType = DataType.Bool;
            }
            else if (IsText(type))
            {
                dataType = DataType.Text;
            }
            else if (IsFloat(type))
            {
                dataType = DataType.Float;
            }
            else if (IsInteger(type))
            {
                dataType = DataType.Integer;
            }
            else if (IsTime(type))
            {
                dataType = DataType.Time;
            }
            else if (IsUnspecified(type))
            {
                dataType = DataType.Unspecified;
            }
    
            return dataType;
		}

		public static bool IsUnspecified(string type)
		{
            return type.CmpNoCase(UNSPECIFIED_TYPE);
		}

		public static bool IsDate(string type)
        {
            return type.CmpNoCase(DATE_TYPE);
        }
         public static bool IsTime(string type)
        {
            return type.CmpNoCase(TIME_TYPE);
        }

        public static bool IsText(string type)
        {
            return type.CmpNoCase(TEXT_TYPE);
        }

        public static bool IsInteger(string type)
        {
            return type.CmpNoCase(INTEGER_TYPE);
        }

        public static bool IsFloat(string type)
        {
            return type.CmpNoCase(FLOAT_TYPE);
        }

        public static bool IsBoolean(string type)
        {
            return type.CmpNoCase(BOOL_TYPE);
        }

        /// <summary>
        /// An extension on string: "Date", "Time" and "Integer" all map to long, "Float" to double
        /// and "Boolean" to bool. Any other input, including "Text" and "Unspecified", falls
        /// through to string.
        /// </summary>
        public static Type ToType(this string type)
        {
            if (IsDate(type) || IsTime(type) || IsInteger(type))
            {
                return typeof(long);
            }
            else if (IsFloat(type))
            {
                return typeof(double);
            }
            else if (IsBoolean(type))
            {
                return typeof(bool);
            }
            else
            {
                return typeof(string);
            }
        }
    }
}
