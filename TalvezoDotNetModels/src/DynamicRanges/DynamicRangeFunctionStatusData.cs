/*
 * Maps string keys to CellDrFunctionsStatus values and carries one SchemaId beside the whole map.
 */
using System.Collections.Generic;
using Talvezo.DotNet.Models.Functions;

namespace Talvezo.DotNet.Models.DynamicRanges
{
    public class DynamicRangeFunctionStatusData : Dictionary<string, CellDrFunctionsStatus>
    {
        public int SchemaId { get; set; }
    }
}
