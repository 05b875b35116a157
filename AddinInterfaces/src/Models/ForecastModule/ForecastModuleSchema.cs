/*
 * Forecast module schema pairing its metadata with the column names; Columns starts empty rather
 * than null.
 */
using System.Collections.Generic;
using Talvezo.DotNet.Models.ForecastModule;

namespace AddinInterfaces.Models.ForecastModule
{
    public class ForecastModuleSchema
    {
        public ForecastModuleMetadata Metadata { get; set; }
        public List<string> Columns { get; set; } = new List<string>();
    }
}
