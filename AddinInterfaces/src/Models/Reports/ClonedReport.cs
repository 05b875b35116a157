/*
 * Describes a cloned report as a detached object for repair: its name, id, worksheet and Excel
 * range, with the repair action fixed to Clone. Both Address and Select tolerate a missing range:
 * Address returns null and Select does nothing.
 */
using System;
using AddinInterfaces.Interfaces.Repair;
using ExcelExtensions;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Models.Reports
{
    public class ClonedReport : IDetachedObject
    {
        public virtual string ObjectType => "Report Builder";

        public string Name { get; set; }

        public int Id { get; set; }

        public string WorksheetName { get; set; }

        public Range Range { get; set; }

        public string Address => Range?.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);

        /// <summary>
        /// Example: Name "Sales", Id 7 and worksheet "Q1" give: Report Builder "Sales" id(7) in
        /// worksheet Q1.
        /// </summary>
        public virtual string Description => string.Format("{0} \"{1}\" id({2}) in worksheet {3}", ObjectType, Name, Id, WorksheetName);

        public virtual RepairAction Action => RepairAction.Clone;

        public void Select()
        {
            // Reads Range once, so the null check and the selection act on the same object.
            var range = Range;
            if (range == null)
            {
                return;
            }

            range.TrySelect();
        }
    }
}
