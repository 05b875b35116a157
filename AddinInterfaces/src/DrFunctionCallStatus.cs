/*
 * Pairs a missing-value flag for a function call with its call parameters.
 */
using Talvezo.DotNet.Utils.Json;

namespace AddinInterfaces
{
    public class DrFunctionCallStatus
    {
        public bool IsDrFuncMissingValue { get; set; }
        public FunctionCallParams FuncCallParams { get; set; }
    }
}
