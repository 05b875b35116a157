namespace AddinInterfaces.Models
{
    /// <summary>
    /// Helpers for the parameters of the DR functions. Written from its callers (FunctionCallParams,
    /// Axis, FunctionParamRules, MetricCallRequest, FunctionDataFields, FunctionDataQueries) with
    /// only the members they use.
    /// </summary>
    public static class NewFunctionHelpers
    {
        /// <summary>
        /// Joins the two ends of a range value ("from:to"); FunctionParamRules splits on it.
        /// </summary>
        public const string RangeSeparator = ":";

        /// <summary>
        /// The parameter name and value that stand for "all values" when a call has no parameters.
        /// </summary>
        public static string AllValues => DataProcessingExtensions.DrAllValues;

        /// <summary>
        /// True when the parameter value is a total marker.
        /// </summary>
        public static bool IsAnyTotalParam(string name, object value)
        {
            return value != null && value.ToString().IsDrTotalValue();
        }

        /// <summary>
        /// Normalizes each parameter value by the schema field of the same name (Axis.NormalizeValue):
        /// text and ranges lowered and trimmed, numbers in their plain form.
        /// </summary>
        public static void NormalizeParams(FunctionCallParams callParams, WidgetSchema schema)
        {
            for (int i = 0; i < callParams.ParamNames.Length; i++)
            {
                var axis = schema.GetFunctionFieldByName(callParams.ParamNames[i]);
                if (axis == null) continue;

                if (callParams.ParamValues[i] is string s)
                {
                    callParams.ParamValues[i] = axis.NormalizeValue(s);
                }
            }
        }
    }
}
