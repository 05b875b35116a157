/*
 * Resolves tag values for a document by finding a tag configuration, by name or by type, and then
 * fetching the value that carries that configuration's id. It also moves date values and derives
 * earlier forecast and plan-version labels. Every lookup returns null when either collection or
 * the configuration is missing. TrySetNextPrevPeriod changes the date value in place and uses the
 * value's name as the period unit. The two string helpers return "0" when no earlier label can be
 * derived.
 */
using System;
using System.Text.RegularExpressions;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;

namespace SyncInterfaces.Helpers
{
	/// <summary>
	/// Tag names used internally
	/// </summary>
	public static class CommonTagNames
	{
		public const string DATE = "DATE";
        public const string FORECAST = "Forecast";
        public const string PLAN = "Plan";
        /// <summary>
        /// FORECAST_NEW names the tag, and FORECAST_NEW_LOWER is its lower-case form, which is
        /// matched against a date value's lower-cased name.
        /// </summary>
        public const string FORECAST_NEW = "Forecast (New)";
        public const string FORECAST_NEW_LOWER = "forecast (new)";
       
        /// <summary>
        /// These are lower-case so they match the ToLower() name in TrySetNextPrevPeriod's switch.
        /// </summary>
        public const string DAY = "day";
        public const string WEEK = "week";
        public const string MONTH = "month";
        public const string QUARTER = "quarter";
        public const string YEAR = "year";
        public const string BudgetCycle = "Budget Cycle";
        public const string FORECAST_CYCLE = "Forecast Cycle";
        public const string SCENARIO_CYCLE = "Scenario cycle";
        /// <summary>
        /// This is a static field rather than a const, so it cannot serve as a case label or as an
        /// attribute argument.
        /// </summary>
        public static string FILE_STATUS = "File Status";
    }
	/// <summary>
	/// Tag values used internally
	/// </summary>
	public static class CommonTagValues
	{
		public const string FILE_STATUS_FINAL = "Final";
		public const string FILE_STATUS_DRAFT = "Draft";
		/// <summary>
		/// GetPrevPlanVersionValue both matches and produces this prefix, so its output can be fed
		/// back in.
		/// </summary>
		public const string PlanVersion = "Plan version";
	}
	/// <summary>
	/// Extension methods on TagConfs that find a value by resolving a configuration and then
	/// fetching the value with that configuration's id.
	/// </summary>
	public static class TagHelper
    {
        public static TagValue GetDateTagValue(this TagConfs tagConfs, TagsValues tagValues)
        {
            return GetTagValueByType(CommonTagNames.DATE, tagConfs, tagValues);
        }

        /// <summary>
        /// Moves the date value by addPeriod units of its own name, where "forecast (new)" counts
        /// as months, and writes the result back into the same TagValue. For example, a week value
        /// with addPeriod -2 moves 14 days back. It returns false and changes nothing when there is
        /// no date value or the name is unknown.
        /// </summary>
        public static bool TrySetNextPrevPeriod(this TagConfs tagConfs, TagsValues tagValues, int addPeriod)
        {
            bool res = false;

            var dateTagValue = tagConfs.GetDateTagValue(tagValues);

            DateTime newTime = DateTime.MinValue;
            if (dateTagValue != null)
            {
                var curr = dateTagValue.value.ToLongOrZero().UnixTimestampToUtcDateTime();
                switch (dateTagValue.name?.ToLower())
                {
                    case CommonTagNames.DAY:
                        newTime = curr.AddDays(addPeriod);
                        break;
                    case CommonTagNames.WEEK:
                        newTime = curr.AddDays(7 * addPeriod);
                        break;
                    case CommonTagNames.MONTH:
                    case CommonTagNames.FORECAST_NEW_LOWER:
                        // AddMonths clamps to the last day of the target month, so a day-31 value
                        // moved one month can land on day 28 to 30, and moving it back does not
                        // restore day 31.
                        newTime = curr.AddMonths(addPeriod);
                        break;
                    case CommonTagNames.QUARTER:
                        newTime = curr.AddMonths(3 * addPeriod);
                        break;
                    case CommonTagNames.YEAR:
                        newTime = curr.AddYears(addPeriod);
                        break;
                    default:
                        LogHelper.Info("TryGetNextPrevPeriod cannot identify name " + dateTagValue.name);
                        break;
                }

                // MinValue serves as the unchanged marker, so the value is written back only when
                // one of the cases above ran.
                if (newTime != DateTime.MinValue)
                {
                    dateTagValue.value = newTime.UnixTimestampLong();
                    res = true;
                }
            }
            return res;
        }

        public static TagValue GetForecastTagValue(this TagConfs tagConfs, TagsValues tagValues)
        {
            return GetTagValue(CommonTagNames.FORECAST, tagConfs, tagValues);
        }

        public static TagValue GetForecastCycleTagValue(this TagConfs tagConfs, TagsValues tagValues)
        {
            return GetTagValue(CommonTagNames.FORECAST_CYCLE, tagConfs, tagValues);
        }

        public static TagValue GetForecastNewTagValue(this TagConfs tagConfs, TagsValues tagValues)
        {
            return GetTagValue(CommonTagNames.FORECAST_NEW, tagConfs, tagValues);
        }


        public static TagValue GetPlanTagValue(this TagConfs tagConfs, TagsValues tagValues)
        {
            return GetTagValue(CommonTagNames.PLAN, tagConfs, tagValues);
        }

        public static TagValue GetTagValue(string tagName, TagConfs tagConfs, TagsValues tagValues)
        {
            if (tagConfs == null)
            {
                return null;
            }
            if (tagValues == null)
            {
                return null;
            }
            var conf = tagConfs.GetByName(tagName);
            if (conf == null)
            {
                return null;
            }
            return tagValues.GetById(conf.id);
        }

        public static TagValue GetMonthTagValue(this TagConfs tagConfs, TagsValues tagValues)
        {
            if (tagConfs == null)
            {
                return null;
            }
            if (tagValues == null)
            {
                return null;
            }
            // Returns the date value only when its name is month. A forecast (new) value gives
            // null here, even though TrySetNextPrevPeriod also steps it by months.
            var res = tagConfs.GetDateTagValue(tagValues);
            if (res == null)
            {
                return null;
            }
            
            if (!res.name.CmpNoCase(CommonTagNames.MONTH))
            {
                return null;
            }
            return res;
        }

        /// <summary>
        /// Follows the same chain as GetTagValue, except that the configuration is found by type.
        /// </summary>
        public static TagValue GetTagValueByType(string tagType, TagConfs tagConfs, TagsValues tagValues)
        {
            if (tagConfs == null)
            {
                return null;
            }
            if (tagValues == null)
            {
                return null;
            }
            var conf = tagConfs.GetByType(tagType);
            if (conf == null)
            {
                return null;
            }
            return tagValues.GetById(conf.id);
        }

        
        /// <summary>
        /// Paste files data, for forecast has different logic again.
        /// </summary>
        public static string GetPrevForecastValue(string prevVal)
        {
            // Null input yields an empty string, while any non-null input without a usable match
            // yields "0".
            string res = "";
            if (prevVal == null)
            {
                return res;
            }
            res = "0";
            try
            {
                // The pattern is unanchored, so text before the first digits is dropped: "FY 3+9
                // (B)" gives "2+10 (B)". The first number drops by one and the second rises by
                // one, and trailing text is kept only when it holds non-whitespace.
                Match match = Regex.Match(prevVal, @"(\d+)\+(\d+)(.*)");

                if (match.Groups.Count == 4)
                {
                    int year = match.Groups[1].Value.ToIntOrZero();
                    int version = match.Groups[2].Value.ToIntOrZero();
                    // A first number of 0 cannot go lower, so "0+4" gives "0".
                    if (year - 1 >= 0)
                    {
                        res = string.Format("{0}+{1}", year -= 1, version += 1);
                        if (!match.Groups[3].Value.IsNullOrWhiteSpace())
                        {
                            res += match.Groups[3].Value;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.LogExceptionError("GetPrevForecastValue");
            }
            return res;
        }

        public static string GetPrevPlanVersionValue(string val)
        {
            if (val == null)
            {
                return string.Empty;
            }
            int version = 0;
            Match match = Regex.Match(val, @"Plan version (\d+)");
            if (match.Success && match.Groups.Count == 2)
            {
                // "Plan version 3" gives "Plan version 2", while "Plan version 1" leaves version
                // at 0 and returns "0". Text without the prefix also returns "0", and the match is
                // case-sensitive.
                int currVersion = match.Groups[1].Value.ToIntOrZero();
                if (currVersion > 0)
                {
                    version = currVersion - 1;
                }
            }
            if (version != 0)
            {
                return string.Format("{0} {1}", CommonTagValues.PlanVersion, version);
            }
            return "0";
        }
    }
}
