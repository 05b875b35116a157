using System;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;

namespace SyncInterfaces.Helpers
{
	/// <summary>
	/// Single source of truth for the "was this tenant migrated to the
	/// Office.js (JS) add-in?" decision.
	///
	/// <para>
	/// The one signal is the feature flag (<see cref="OfficeJsOrgFeature"/>).
	/// When the flag is present the tenant is on the JS add-in and the COM/VSTO
	/// add-in must stand down. When absent, COM behaves exactly as before.
	/// </para>
	/// </summary>
	public static class OfficeJsOrgPolicy
	{
		/// <summary>Kill-switch feature-flag name.</summary>
		public const string OfficeJsOrgFeature = "office_js_org";
		/// <summary>Feature-flag name for Excel companion invite rollout.</summary>
		public const string ExcelInviteFeature = "com_to_officejs_switch_popup_excel";
		/// <summary>Public install guide for the Excel add-in.</summary>
		public const string InstallGuideUrl = "https://support.example/hc/en-us/articles/installing-the-excel-add-in";

		/// <summary>
		/// True when <paramref name="settings"/> forwards the migration feature
		/// flag, i.e. this tenant already uses the Office.js (JS) add-in.
		/// </summary>
		public static bool BlocksComAddin(ConfigSettings settings)
		{
			// A null settings object counts as not migrated, so COM runs as before.
			return settings != null && settings.HasFeatureFlag(OfficeJsOrgFeature);
		}

		/// <summary>
		/// True when an opened workbook should be warned about the block.
		/// <paramref name="isTalvezoFile"/> prevents the warning for
		/// unrelated workbooks.
		/// </summary>
		public static bool ShouldWarnOnOpen(ConfigSettings settings, Func<bool> isTalvezoFile)
		{
			// The file check is a delegate and runs only after the flag check passes, so unrelated
			// or non-migrated opens skip it.
			return BlocksComAddin(settings) && isTalvezoFile != null && isTalvezoFile();
		}

		public static bool ShouldInviteOnOpen(ConfigSettings settings, Func<bool> isTalvezoFile)
		{
			// The invite fires only for the invite flag and only on the tool's own workbooks.
			return IsInvitedInExcel(settings) && isTalvezoFile != null && isTalvezoFile();
		}

		private static bool IsInvitedInExcel(ConfigSettings settings)
		{
			// A tenant already migrated gets the block warning instead, never the invite, so the
			// two prompts never show together.
			return settings != null && settings.HasFeatureFlag(ExcelInviteFeature) && !settings.HasFeatureFlag(OfficeJsOrgFeature);
		}
	}

	/// <summary>
	/// Tracks in-flight JS-migration block and install invite work per
	/// spreadsheet file so duplicate notifications do not stack.
	/// </summary>
	public sealed class JsMigrationInviteTracker
	{
		/// <summary>
		/// Paths compare case-insensitively, so "A.xlsx" and "a.xlsx" count as one file.
		/// </summary>
		private readonly System.Collections.Generic.HashSet<string> _pending =
			new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>True when the caller may show UI; false when work is already in flight.</summary>
		public bool TryBegin(string filePath)
		{
			// Blank paths never start work, so they never need a Release.
			if (string.IsNullOrWhiteSpace(filePath))
			{
				return false;
			}
			lock (_pending)
			{
				// Add returns false when the path is already pending, which stops a second prompt
				// for the same file.
				return _pending.Add(filePath);
			}
		}

		/// <summary>
		/// Must follow every successful TryBegin, or that file is blocked from prompts for the
		/// tracker's lifetime.
		/// </summary>
		public void Release(string filePath)
		{
			if (string.IsNullOrWhiteSpace(filePath))
			{
				return;
			}
			lock (_pending)
			{
				_pending.Remove(filePath);
			}
		}
	}

	/// <summary>
	/// Remembers which workbook paths already received the "please reopen in the
	/// JS add-in" warning so they aren't nagged again.
	/// </summary>
	public sealed class OfficeJsOrgNoticeTracker
	{
		/// <summary>
		/// Entries are never removed, so each path is warned once for the tracker's lifetime; there
		/// is no lock, unlike the invite tracker.
		/// </summary>
		private readonly System.Collections.Generic.HashSet<string> _notified =
			new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// True iff we should show the warning for this path (and record it so
		/// later opens stay silent).
		/// </summary>
		public bool ShouldShowFor(string filePath)
		{
			if (string.IsNullOrWhiteSpace(filePath))
			{
				return false;
			}
			// Add records the path and reports whether it is new, so the first call returns true
			// and later calls false.
			return _notified.Add(filePath);
		}
	}
}
