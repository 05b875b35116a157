/*
 * A data error for a dynamic range that hands all construction to DataError and adds a name and a
 * flag for clearing data.
 */
using AddinInterfaces.Models.Errors;
using Talvezo.DotNet.Utils;

namespace AddinInterfaces.Models.DynamicRanges
{
    public class DynamicRangeDataError : DataError
    {
        public DynamicRangeDataError(DataErrorType type, string file, string id, MultiParamResultHttp multiParamResultHttp, string customError = null)
            : base(type, file, id, multiParamResultHttp, customError)
        {
        }

        /// <summary>
        /// A null file passes through to the base unchanged, because the null-forgiving operator
        /// only silences the warning.
        /// </summary>
        public DynamicRangeDataError(DataErrorType type, string? file, string id, string? sheet = null, string? address = null, string? customError = null)
            : base(type, file!, id, sheet, address, customError)
        {
        }

        public string? Name { get; set; }

        public bool ClearData { get; set; }
    }
}
