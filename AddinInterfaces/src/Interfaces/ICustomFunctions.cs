using System.Collections.Generic;
using AddinInterfaces.Models;

namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Names and tokens of the worksheet functions. Callers build and recognise formulas from these
    /// instead of literal names.
    /// </summary>
    public interface ICustomFunctions
    {
        /// <summary>
        /// Pairs with GetLastReturnValue. Clear it before a run so older values are not read back.
        /// </summary>
        void ClearLastReturnValue();
        List<object> GetLastReturnValue();

        /// <summary>
        /// Toggles extra logging on function calls.
        /// </summary>
        bool ExtendedLogs { get; set; }
        string FilterFunction { get; }
        string FilterFunctionGetParams { get; }
        string FilterNameFunction { get;}
        string RangeFunction { get; }
        string IncludeFunction { get; }
        string GlobalFilterFunction { get; }
        string GlobalFilterNameFunction { get; }
        /// <summary>
        /// The OLD names sit next to the current ones so formulas using either form can be found.
        /// </summary>
        string GlobalFilterFunctionOLD { get; }
        string GlobalFilterNameFunctionOLD { get; }
        string TableFilterFunction { get; }
        string TableFilterNameFunction { get; }
        string TableListFunction { get; }
        string TableListNameFunction { get; }
        string TableListDateFunction { get; }
        string FunctionFilterFunction { get; }
        string FunctionFilterNameFunction { get; }
        string FunctionListFunction { get; }
        string FunctionListNameFunction { get; }
        string FunctionListDateFunction { get; }
        string IsGraphicalHighlightFunction { get; }
        string DataFormulaNew { get; }
        string GetFormatFunction { get; }
        string DateConvertFunction { get; }
        string FnNameFunction { get; }
        /// <summary>
        /// The string arrays and the RegEx variants describe the same function sets and must stay
        /// in step.
        /// </summary>
        string[] DrNewDataFunctions { get; }
        string[] DrGetNewFunctionRecognizer { get; }
        string DrGetNewFunctionRecognizerRegEx { get; }
        string DrGetWithDrIncludeRecognizerRegEx { get; }
        string DrGetOldFunctionRecognizer { get; }
        string DrGetOldFunctionRecognizerRegEx { get; }
        string MTGFunction { get; }
        string MTDFunction { get; }
        string YTDFunction { get; }
        string QTDFunction { get; }
        string RollingMonthsFunction { get; }
        string CumulativeFunction { get; }
        string YTGFunction { get; }
        string QTGFunction { get; }

        /// <summary>
        /// The number of DR fucntions we run over when analyzing ClearConditionalFormatting is  very large (hundreds or more usually)
        /// I see they running sometimes over the same ones (not sure why). This flag adds logs on DR functions executed
        /// to better understand (and optimize afterwards this function)
        /// </summary>
        void EnableWidgetLogging(bool enable);
        /// <summary>
        /// Settable set of widget keys in use. EffectedWidgetCalls groups results by widget key.
        /// </summary>
        HashSet<string> ActiveWidgetKeys { get; set; }
        Dictionary<string, WidgetResultList> EffectedWidgetCalls { get; }

        /// <summary>
        /// Since the same DR functions can retrun different values per widget. 
        /// We mark the widgets to be able to get back the correct one
        /// </summary>
        void Clear();
        /// <summary>
        /// Evaluate mode and the drill-down target address are settable flags read by the
        /// functions.
        /// </summary>
        bool EvaluateMode { get; set; }
        string TargetDrillDownAddress { get; set; }

        List<string> AllFunctionNames { get; }

        /// <summary>
        /// Sets the zero-when-missing behaviour. Unlike the properties below, it has no getter.
        /// </summary>
        void ReturnZeroWhenMissingMode(bool mode);
        bool ReturnEmptyData { get; set; }
        bool ReportMissingBulkFunctions { get; set; }
        string LastFnName { get; }
        /// <summary>
        /// The separator and the open and close tokens are the pieces used to compose formula text.
        /// Change them together.
        /// </summary>
        string FunctionParamSeparator { get; }
        string FunctionOpen { get; }
        string FunctionClose { get; }

        /// <summary>
        /// OpenFunction and CloseFunction wrap a function name with the open and close tokens.
        /// </summary>
        string OpenFunction(string name);

        string CloseFunction(string name);
    }
}
