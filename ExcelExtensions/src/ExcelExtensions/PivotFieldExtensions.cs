/*
 * Wraps single reads and writes of Excel PivotField properties in try/catch blocks that discard
 * any exception, so one inaccessible property does not abort the caller. Setters report success as
 * a bool. Getters return the value, or a fallback when the property throws: null for most of them
 * and xlHidden for orientation.
 */
using System;
using Microsoft.Office.Interop.Excel;
using Microsoft.CSharp.RuntimeBinder;
using DateTime = System.DateTime;

namespace ExcelExtensions
{
    public static class PivotFieldExtensions
    {
        public static bool TrySetValue(this PivotField field, string value)
        {
            // Returns true only if the assignment did not throw, and the exception itself is
            // dropped.
            try { field.Value = value; return true; } catch { }
            return false;
        }

        public static bool TrySetOrientation(this PivotField field, XlPivotFieldOrientation orientation)
        {
            try { field.Orientation = orientation; return true; } catch { }
            return false;
        }

        public static bool TryEnableMultiplePageItems(this PivotField field, bool enable)
        {
            try { field.EnableMultiplePageItems = enable; return true; } catch { }
            return false;
        }

        public static bool TryEnableItemSelection(this PivotField field, bool enable)
        {
            try { field.EnableItemSelection = enable; return true; } catch { }
            return false;
        }

        /// <summary>
        /// A null position returns false without touching the field, which is the same result as a
        /// failed assignment.
        /// </summary>
        public static bool TrySetPosition(this PivotField field, int? position)
        {
            try
            {
                if (position != null)
                {
                    field.Position = position;
                    return true;
                } 
            }
            catch { }
            return false;
        }

        public static bool TrySetNumberFormat(this PivotField field, string format)
        {
            try
            {
                field.NumberFormat = format;
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns null when the read throws, and the two string getters below behave the same way.
        /// </summary>
        public static string TryNumberFormat(this PivotField field)
        {
            try { return field.NumberFormat; } catch { }
            return null;
        }

        public static string TrySubtotalName(this PivotField field)
        {
            try { return field.SubtotalName; } catch { }
            return null;
        }

        public static string TryAutoSortField(this PivotField field)
        {
            try { return field.AutoSortField; } catch { }
            return null;
        }

        public static int? TrySortOrder(this PivotField field)
        {
            try { return field.AutoSortOrder; } catch { }
            return null;
        }

        public static int? TryPosition(this PivotField field)
        {
            // Position comes back untyped, so if it does not hold an int the cast throws and null
            // is returned.
            try { return (int)field.Position; } catch { }
            return null;
        }

        /// <summary>
        /// Enum properties are returned as their underlying int values, and as null when the read
        /// throws.
        /// </summary>
        public static int? TryXlPivotFieldDataType(this PivotField field)
        {
            try { return (int)field.DataType; } catch { }
            return null;
        }

        public static int? TryXlPivotFieldCalculation(this PivotField field)
        {
            try { return (int)field.Calculation; } catch { }
            return null;
        }

        public static int? TryXlConsolidationFunction(this PivotField field)
        {
            try { return (int)field.Function; } catch { }
            return null;
        }


        /// <summary>
        /// Unlike the other getters this one never returns null: a failed read is reported as
        /// xlHidden, so an unreadable field looks like a hidden one.
        /// </summary>
        public static int TryXlPivotFieldOrientation(this PivotField field)
        {
            try { return (int)field.Orientation; } catch { }
            return (int)XlPivotFieldOrientation.xlHidden;
        }
    }
}
