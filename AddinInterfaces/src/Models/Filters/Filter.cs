/*
 * Widget-level filter model that ties a filter to a widget key and field id, and builds the Excel
 * named-range names used to find it in a workbook. It also reads a cell formula, picks which
 * add-in function the formula calls, and evaluates that call to get back the widget key and field
 * id. From those it returns a FilterBaseInfo. Most behaviour, such as display name, cache key and
 * signature, comes from FilterBase; this class supplies the widget-specific keys and range names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Utils.Extensions;
using ExcelExtensions;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace AddinInterfaces.Models.Filters
{
    [DataContract]
    public class Filter : FilterBase
    {
        /// <summary>
        /// Hook to invoke GetFilterBaseInfoFromFormula in unit test mode instead of calling AddinTasks
        /// because in tests AddinTasks returns Range as a struct so it can't be wrapped in a safe way
        /// and causes crash
        /// </summary>
        public delegate List<object> ArgsHook();

        public static string FILTER_ALL = "All";
        public Filter()
        {
        }

        /// <summary>
        /// Builds a filter from an axis, copying its id into __Field, so Id and the generated named
        /// ranges follow the axis id.
        /// </summary>
        public Filter(Axis a)
        {
            __Field = a.Id;
            Name = a.Name;
            Type = a.Type;
        }

        public static string FILTER_NAME_RANGE_TEMPLATE = "dr_filter_";
        public static string FILTER_NAME_NAME_RANGE_TEMPLATE = "dr_name_filter_";

        /// <summary>
        /// Both prefixes are checked because "dr_name_filter_" does not begin with "dr_filter_"; a
        /// name matching either one counts as a widget filter range.
        /// </summary>
        public static bool IsFilterNameRange(string name) => (name.StartsWith(FILTER_NAME_RANGE_TEMPLATE) || name.StartsWith(FILTER_NAME_NAME_RANGE_TEMPLATE) );

        public static string GenerateNameNamedRange(string widgetKey)
        {
            return FILTER_NAME_NAME_RANGE_TEMPLATE + widgetKey + "_";
        }

        public static string GenerateValueNamedRange(string widgetKey)
        {
            return FILTER_NAME_RANGE_TEMPLATE + widgetKey + "_";
        }
        /// <summary>
        /// Example: widget key "w1" and field 5 give "dr_name_filter_w1_5", a single underscore
        /// before the field id.
        /// </summary>
        public static string GenerateNameNamedRange(string widgetKey, int fieldId)
        {
            return string.Format("{0}{1}", (GenerateNameNamedRange(widgetKey)), fieldId);
        }

        /// <summary>
        /// Example: widget key "w1" and field 5 give "dr_filter_w1__5". The base name already ends
        /// in "_" and the interpolation adds another, so this differs in shape from the name-range
        /// form.
        /// </summary>
        public static string GenerateValueNamedRange(string widgetKey, int fieldId)
        {
            return $"{GenerateValueNamedRange(widgetKey)}_{fieldId}";
        }
        
        public override int Id => __Field;
        public override bool IsGlobal => false;
        public string WidgetKey { get; set; }
        public override string ValueNamedRange => GenerateValueNamedRange(WidgetKey, Id);
        public override string NameNamedRange => GenerateNameNamedRange(WidgetKey, Id);
        public override string KeyForFilterFunction => WidgetKey;
        /// <summary>
        /// Reads "Widget List" when IsNewListOnly is set, otherwise "Widget Filter".
        /// </summary>
        public override string TypeName => $"Widget {FilterOrList}";
        public override string ControlledNamedRange => null;
        /// <summary>
        /// Example: TableId 3 and field 7 give the ribbon key "3_7".
        /// </summary>
        public override string KeyForRibbon => $"{TableId}_{Id}";

        /// <summary>
        /// Returns null when the cell has no formula, when the formula contains none of the given
        /// function names followed by "(", or when evaluating the call yields no argument list. The
        /// names are tried in a fixed order and the first match wins, so a formula containing
        /// several of them is classified by the earliest in the chain.
        /// </summary>
        public static FilterBaseInfo GetFilterBaseInfoFromFormula(string file, Range cell, Application app, 
            string oldFormula, string oldFormulaGlobal, string oldFormulaGlobal2,
            string newFormula, string tableFormula, string tableListFormula, 
            string functionFormula, string functionListFormula, string tableListFormulaDate, string functionListFormulaDate, 
            IAddinTasks AddinTasks, ArgsHook hook = null)
        {
            var formula = cell.TryGetFormula();
            if (formula.IsNullOrWhiteSpace())
            {
                return null;
            }

            bool isGlobal = false,
                isTable = false,
                isFunction = false;

            string subformula = null;
            
            if (formula.IndexNoCase(oldFormula + "(") > -1)
            {
                subformula = oldFormula;
            }
            else if (formula.IndexNoCase(oldFormulaGlobal + "(") > -1)
            {
                subformula = oldFormulaGlobal;
                isGlobal = true;
            }
            else if (formula.IndexNoCase(oldFormulaGlobal2 + "(") > -1)
            {
                subformula = oldFormulaGlobal2;
                isGlobal = true;
            }
            else if (formula.IndexNoCase(tableFormula + "(") > -1)
            {
                subformula = tableFormula;
                isTable = true;
            }
            else if (formula.IndexNoCase(tableListFormula + "(") > -1)
            {
                subformula = tableListFormula;
                isTable = true;
            }
            else if (formula.IndexNoCase(tableListFormulaDate + "(") > -1)
            {
                subformula = tableListFormulaDate;
                isTable = true;
            }
            else if (formula.IndexNoCase(functionFormula + "(") > -1)
            {
                subformula = functionFormula;
                isFunction = true;
            }
            else if (formula.IndexNoCase(functionListFormula + "(") > -1)
            {
                subformula = functionListFormula;
                isFunction = true;
            }
            else if (formula.IndexNoCase(functionListFormulaDate + "(") > -1)
            {
                subformula = functionListFormulaDate;
                isFunction = true;
            } 
            
            if (subformula.IsNullOrWhiteSpace())
            {
                return null;
            }

            List<object> args;
            // A supplied hook replaces the AddinTasks call entirely, so in tests the argument list
            // comes only from the hook.
            if (hook != null)
            {
                args = hook.Invoke();
            }
            else
            {
                args = (AddinTasks.RunNewDrFunctionAsObjectList(cell, app, subformula, newFormula));
            }
            
            if (args == null)
            {
                return null;
            }

            // For table and function formulas, args[0] is the widget key and args[1] the field id,
            // converted with ToIntOrZero.
            if (isTable || isFunction)
            {
                return new FilterBaseInfo(new WidgetBaseInfo(file, (args[0].ToString()), isFunction, isTable), 
                    ((args[1].ToString()).ToIntOrZero())
                ) {IsTable = isTable, IsFunction = isFunction};
            }
            
            // The older non-global form takes the field id from args[2]. The global form has no
            // widget and takes its id from args[0].
            if (!isGlobal)
            {
                return new FilterBaseInfo(new WidgetBaseInfo(file, (args[0].ToString()), false, false), 
                    ((args[2].ToString()).ToIntOrZero()));
            }
            else
            {
                return new FilterBaseInfo(null, ((args[0].ToString()).ToIntOrZero()), true);
            }
        }
    }
}
