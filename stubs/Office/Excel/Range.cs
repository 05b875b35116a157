// Stands in for the Office host (Excel interop Range): the members the add-in library calls. Not a rebuild of Excel.
// Excel's named indexed properties (Offset[..], Resize[..], Range[..], Address[..], _Default[..]) are properties returning a small indexer.
using System.Collections;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    public interface Range : IEnumerable
    {
        Application Application { get; }
        dynamic Parent { get; }
        Worksheet Worksheet { get; }
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range EntireRow { get; }
        Range EntireColumn { get; }
        Areas Areas { get; }
        dynamic this[object RowIndex, object ColumnIndex = null] { get; }
        DefaultIndexer _Default { get; }
        RangeIndexer Range { get; }
        OffsetIndexer Offset { get; }
        ResizeIndexer Resize { get; }
        AddressIndexer Address { get; }
        string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null);
        Range get_Range(object Cell1, object Cell2 = null);
        Range get_Offset(object RowOffset = null, object ColumnOffset = null);
        Range get_Resize(object RowSize = null, object ColumnSize = null);
        dynamic get_Value(object RangeValueDataType = null);
        void set_Value(object RangeValueDataType, object value);
        dynamic Value { get; set; }
        dynamic Value2 { get; set; }
        dynamic Text { get; }
        dynamic Formula { get; set; }
        dynamic FormulaR1C1 { get; set; }
        dynamic FormulaArray { get; set; }
        dynamic HasFormula { get; }
        dynamic NumberFormat { get; set; }
        dynamic ColumnWidth { get; set; }
        dynamic RowHeight { get; set; }
        dynamic Hidden { get; set; }
        dynamic Locked { get; set; }
        dynamic MergeCells { get; set; }
        dynamic OutlineLevel { get; set; }
        dynamic Name { get; set; }
        int Row { get; }
        int Column { get; }
        int Count { get; }
        dynamic CountLarge { get; }
        Font Font { get; }
        Interior Interior { get; }
        Validation Validation { get; }
        Errors Errors { get; }
        ListObject ListObject { get; }
        dynamic Activate();
        dynamic Select();
        dynamic AutoFit();
        dynamic Clear();
        dynamic ClearContents();
        dynamic ClearFormats();
        dynamic Copy(object Destination = null);
        dynamic Cut(object Destination = null);
        dynamic CopyPicture(XlPictureAppearance Appearance = XlPictureAppearance.xlScreen, XlCopyPictureFormat Format = XlCopyPictureFormat.xlPicture);
        dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone, object SkipBlanks = null, object Transpose = null);
        dynamic Insert(object Shift = null, object CopyOrigin = null);
        dynamic Delete(object Shift = null);
        dynamic AutoFill(Range Destination, XlAutoFillType Type = XlAutoFillType.xlFillDefault);
        Range SpecialCells(XlCellType Type, object Value = null);
        dynamic AutoFilter(object Field = null, object Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd, object Criteria2 = null, object VisibleDropDown = null);
        dynamic Group(object Start = null, object End = null, object By = null, object Periods = null);
        dynamic Ungroup();
    }
}

namespace OfficeStandIn
{
    using Microsoft.Office.Interop.Excel;

    public sealed class DefaultIndexer
    {
        private readonly Range _r;
        internal DefaultIndexer(Range r) { _r = r; }
        public dynamic this[object RowIndex, object ColumnIndex = null] => _r[RowIndex, ColumnIndex];
    }

    public sealed class RangeIndexer
    {
        private readonly System.Func<object, object, Range> _get;
        internal RangeIndexer(System.Func<object, object, Range> get) { _get = get; }
        public Range this[object Cell1, object Cell2 = null] => _get(Cell1, Cell2);
    }

    public sealed class OffsetIndexer
    {
        private readonly Range _r;
        internal OffsetIndexer(Range r) { _r = r; }
        public Range this[object RowOffset = null, object ColumnOffset = null] => _r.get_Offset(RowOffset, ColumnOffset);
    }

    public sealed class ResizeIndexer
    {
        private readonly Range _r;
        internal ResizeIndexer(Range r) { _r = r; }
        public Range this[object RowSize = null, object ColumnSize = null] => _r.get_Resize(RowSize, ColumnSize);
    }

    public sealed class AddressIndexer
    {
        private readonly Range _r;
        internal AddressIndexer(Range r) { _r = r; }
        public string this[object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null]
            => _r.get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);
        public static implicit operator string(AddressIndexer a) => a._r.get_Address();
        public override string ToString() => _r.get_Address();
    }
}
