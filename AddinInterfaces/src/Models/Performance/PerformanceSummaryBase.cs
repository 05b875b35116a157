/*
 * Base for per-entity performance records: Start records a UTC start time and Stop turns the
 * elapsed time into TotalTime in seconds. Update and SetTotal are no-op hooks that the aggregate
 * calls when merging duplicates and when finishing, and subclasses override them.
 */
using System;
using System.Runtime.CompilerServices;
using AddinInterfaces.Interfaces;
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json;

namespace AddinInterfaces.Models.Performance
{
    public abstract class PerformanceSummaryBase : IPerformanceSummary
    {
        protected DateTime _startTime = DateTime.MinValue;

        [Newtonsoft.Json.JsonProperty(Order = 1)]
        public virtual string Name { get; set; }
        [Newtonsoft.Json.JsonProperty(Order = 2)]
        public virtual int? Id { get; set; }
        [JsonIgnore]
        public WidgetKind? Kind { get; set; }
        [Newtonsoft.Json.JsonProperty(Order = 6)]
        public virtual double? TotalTime { get; set; }

        public virtual void Start()
        {
            _startTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Stop does not check that Start ran, so the caller is responsible for calling Start
        /// before it.
        /// </summary>
        public virtual void Stop()
        {
            TotalTime = DateUtils.GetTotalTimeUtc(_startTime).TotalSeconds.Round(2);
        }

        public virtual void Cancel()
        {
            _startTime = DateTime.MinValue;
        }

        /// <summary>
        /// Subclasses override this and call base first, so every level of the hierarchy can merge
        /// its own fields.
        /// </summary>
        internal virtual void Update(PerformanceSummaryBase other)
        {

        }

        internal virtual void SetTotal()
        {

        }
    }

    /// <summary>
    /// Fixed entity name strings for the kinds of entries tracked.
    /// </summary>
    public class PerformanceSummaryEntityNames
    {
        public const string ExTable = "ExTable";
        public const string Function = "Function";
        public const string DynamicRange = "DynamicRange";
        public const string FunctionDrillDown = "FunctionDrillDown";
        public const string TableDrillDown = "TableDrillDown";
        public const string TemplateDrillDown = "TemplateDrillDown";
    }
}
