/*
 * Reads the reply command from the JS migration invite and fills metric-edit fields on a
 * BuilderModel. JsMigrationInvitePolicy compares replies ordinally, and a null reply means no
 * answer. MetricEditPayload.Apply sets the metric kind, id and formula, then calls
 * ApplyHostSupport. ApplyHostSupport adds supported windows and the reference date only when the
 * metric Excel-functions flag is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ExcelExtensions.FeatureFlags;

namespace AddinInterfaces.Models.Electron
{
	public static class JsMigrationInvitePolicy
	{
		public static bool OpensInstallGuide(string replyCommand)
		{
			return string.Equals(replyCommand,
			                     "jsMigrationSwitchNow",
			                     StringComparison.Ordinal);
		}

		/// <summary>
		/// Any non-null reply counts as displayed except jsMigrationInviteUnavailable.
		/// </summary>
		public static bool WasDisplayed(string replyCommand)
		{
			return replyCommand != null &&
			       !string.Equals(replyCommand,
			                      "jsMigrationInviteUnavailable",
			                      StringComparison.Ordinal);
		}

		public static bool WentUnanswered(string replyCommand)
		{
			return replyCommand == null;
		}

		/// <summary>
		/// Only the switch-now and switch-later replies map to an analytics event; anything else,
		/// null included, gives null.
		/// </summary>
		public static string AnalyticsEventFor(string replyCommand)
		{
			if (string.Equals(replyCommand, "jsMigrationSwitchNow", StringComparison.Ordinal))
			{
				return Interfaces.AnalyticsConstants.COM_JS_MIGRATION_INVITE_SWITCH_NOW;
			}

			if (string.Equals(replyCommand, "jsMigrationSwitchLater", StringComparison.Ordinal))
			{
				return Interfaces.AnalyticsConstants.COM_JS_MIGRATION_INVITE_REMIND_LATER;
			}

			return null;
		}
	}

	[DataContract]
	public class MetricEditParams
	{
		[DataMember(Name = "formula")]
		public string Formula { get; set; }
	}

	public static class MetricEditPayload
	{
		public const string Kind = "metric";

		private static readonly string[] Windows = { "default", "mtd", "qtd", "ytd", "rm", "mtg", "qtg", "ytg" };

		public static IReadOnlyList<string> SupportedWindows => Windows;

		public static void ApplyHostSupport(BuilderModel model)
		{
			if (!MetricFeatureFlags.IsExcelFunctionsEnabled)
			{
				return;
			}

			// ToArray gives each model its own copy of the shared windows array.
			model.SupportedWindows = Windows.ToArray();
			// Copies the value the constructor stored, so the model must be built with its
			// date-picker value first.
			model.ReferenceDate = model.FrameDateFilterReferenceDate;
		}

		public static void Apply(BuilderModel model, int metricId, string formula)
		{
			model.Kind = Kind;
			model.MetricId = metricId;
			model.Params = new MetricEditParams { Formula = formula };
			ApplyHostSupport(model);
		}
	}
}
