/*
 * Describes a cloned Excel table as a detached object whose repair action is Clone. Its worksheet
 * name, address and selection all come from the cloned Range, so each of them yields null, or does
 * nothing, until Range is set.
 */
using System;
using AddinInterfaces.Interfaces.Repair;
using ExcelExtensions;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Models.Widgets
{
    public class ClonedWidget : IDetachedObject
    {
        public string ObjectType => "Excel Table";
        public string Name { get; set; }
        public int Id { get; set; }

        public string WorksheetName => this.Range?.TryGetParentSheetName();

        // The cloned range in the duplicate worksheet.
        public Range Range { get; set; }

        /// <summary>
        /// Relative A1 address with no dollar signs, e.g. "B2:D5".
        /// </summary>
        public string Address =>
            this.Range?.get_Address(false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);

        public string ListObjectName { get; set; }
        public string Description => $"{ObjectType} \"{Name}\" id({Id}) in worksheet {WorksheetName}";
        public RepairAction Action => RepairAction.Clone;
        
        public void Select()
        {
            this.Range?.TrySelect();
        }
    }
}
