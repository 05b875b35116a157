/*
 * Adapts an Excel Range to ISelectedObject by handing name, address, rename and select to range
 * helpers. TableDataRange reuses all of that and only changes the reported type, by overriding the
 * virtual Type and hiding the static TypeName.
 */
using System;
using Talvezo.DotNet.Utils.Extensions;
using Microsoft.Office.Interop.Excel;
using static Talvezo.DotNet.Utils.ExceptionUtils;

namespace ExcelExtensions
{
    public class SelectedRange : ISelectedObject
    {
        private static readonly string _type = "range";
        public SelectedRange(Range range)
        {
            Range = range;
        }

        public Range Range { get; }
        public string Name => Range.TryGetName();

        /// <summary>
        /// Virtual so that TableDataRange reports "table_data" through ISelectedObject while
        /// keeping every other member.
        /// </summary>
        public virtual string Type => _type;	
        public static string TypeName => _type.ProperCase();

        public bool Rename(string newName)
        {
            bool renamed = false;
            try
            {
                // Only Rename checks for a null Range; the other members pass Range straight to
                // the helpers.
                if (Range != null)
                {
                    renamed = Range.TrySetName(newName);
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(Rename));
            }
            return renamed;
        }

        public string Address => Range.TryGetAddress();

        public void Select()
        {
            Range.TrySelect();
        }
    }

    public class TableDataRange : SelectedRange
    {
        private static readonly string _tableType = "table_data";

        public TableDataRange(Range range) : base(range)
        {
        }

        /// <summary>
        /// new hides the base static member, so the type named at the call decides which TypeName
        /// is used. This one returns the raw string, not a proper-cased form.
        /// </summary>
        public new static string TypeName => _tableType;
        public override string Type => _tableType;
    }

}
