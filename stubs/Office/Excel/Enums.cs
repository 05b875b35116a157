// Stands in for the Office host (Excel interop enums): only the members the add-in library names, with Excel's values. Not a rebuild of Excel.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135, xlCalculationSemiautomatic = 2 }
    public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }
    public enum XlInsertFormatOrigin { xlFormatFromLeftOrAbove = 0, xlFormatFromRightOrBelow = 1 }
    public enum XlPasteType { xlPasteAll = -4104, xlPasteFormats = -4122, xlPasteFormulas = -4123, xlPasteValues = -4163 }
    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }
    public enum XlAutoFillType { xlFillDefault = 0, xlFillCopy = 1 }
    public enum XlCellType { xlCellTypeBlanks = 4, xlCellTypeConstants = 2, xlCellTypeFormulas = -4123, xlCellTypeVisible = 12 }
    public enum XlSpecialCellsValue { xlNumbers = 1, xlTextValues = 2, xlLogical = 4, xlErrors = 16 }
    public enum XlSortOn { xlSortOnValues = 0 }
    public enum XlSortOrder { xlAscending = 1, xlDescending = 2 }
    public enum XlSortDataOption { xlSortNormal = 0 }
    public enum XlSortMethod { xlPinYin = 1 }
    public enum XlSortOrientation { xlSortColumns = 1 }
    public enum XlYesNoGuess { xlGuess = 0, xlYes = 1, xlNo = 2 }
    public enum XlListObjectSourceType { xlSrcRange = 1 }
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    public enum XlPictureAppearance { xlScreen = 1, xlPrinter = 2 }
    public enum XlCopyPictureFormat { xlPicture = -4147 }
    public enum XlPivotFieldOrientation { xlHidden = 0, xlRowField = 1, xlColumnField = 2, xlPageField = 3, xlDataField = 4 }
    public enum XlPivotFieldDataType { xlNumber = -4145, xlText = -4158, xlDate = 2 }
    public enum XlPivotFieldCalculation { xlNoAdditionalCalculation = -4143 }
    public enum XlConsolidationFunction { xlAverage = -4106, xlCount = -4112, xlSum = -4157 }
    public enum XlAutoFilterOperator { xlAnd = 1, xlOr = 2, xlFilterValues = 7 }
    public enum XlXLMMacroType { xlFunction = 1, xlCommand = 2, xlNotXLM = 3 }
    public enum XlCreator { xlCreatorCode = 1480803660 }
    public enum XlMousePointer { xlDefault = -4143, xlWait = 2 }
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
}
