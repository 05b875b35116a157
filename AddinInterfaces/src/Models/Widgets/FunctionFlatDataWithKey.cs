/*
 * Pairs a function's flat data, keyed by string and passed to the base class, with the
 * FunctionResultsDataKey that identifies the function result it belongs to.
 */
using System.Collections.Generic;

namespace AddinInterfaces.Models.Widgets
{
    public class FunctionFlatDataWithKey : NewFunctionData
    {
        public FunctionFlatDataWithKey(FunctionResultsDataKey key,
            Dictionary<string, FlatDataCaseSensitive> dict) : base(dict)
        {
            Key = key;
        }

        public FunctionFlatDataWithKey(FunctionResultsDataKey key)
        {
            Key = key;
        }

        /// <summary>
        /// Leaves Key null until it is set.
        /// </summary>
        public FunctionFlatDataWithKey() {}

        public FunctionResultsDataKey Key { get; set; }
    }
}
