/*
 * Declares choosing a forecast action from tags and an apply-to target, then applying it with
 * metadata to a dynamic range's formula range.
 */
using Talvezo.DotNet.Models.ForecastModule;

namespace Talvezo.DotNet.Infra.Abstracts
{
    public interface IForecastModuleHandler<in TRange>
    {
        ForecastModuleActionModel GetForecastModuleAction(ForecastModuleTagsModel tags, string applyTo);
        void ApplyForecastAction(ForecastModuleActionModel action, ForecastModuleMetadata metadata,
            int dynamicRangeId, TRange formulaRange);
    }
}
