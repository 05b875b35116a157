/*
 * Holds the process-wide DriverLoader and the settings that shape it. Initialize builds the loader
 * once under a lock, using the signature policy and trusted-publisher list read from appSettings.
 * Shutdown disposes and clears the loader, so a later Initialize builds a fresh one.
 * ResolveDriverType falls back to ODBC for any type that is not installed, and PollingBody reports
 * the installed types. The file also declares the driver-source and signature-verifier interfaces
 * and the isolation enum read from driver manifests.
 */
namespace Talvezo.SyncToAll.Drivers
{
    using SyncInterfaces.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Web.Script.Serialization;
    using Talvezo.DotNet.Utils.Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public static class SyncToAllDrivers
    {
        /// <summary>The driver type used when a connection names no type, or one that is not installed.</summary>
        public const string OdbcType = "ODBC";

        /// <summary>
        /// Changed only by Initialize and Shutdown, both under Sync.
        /// </summary>
        public static DriverLoader Loader { get; private set; }

        /// <summary>Idempotent - the first call wins and returns its loader.</summary>
        public static DriverLoader Initialize(string driversRoot, NameValueCollection appSettings)
        {
            // The lock ensures concurrent first calls create a single loader; later calls ignore
            // their own arguments.
            lock (Sync)
            {
                DriverLoader loader = Loader;
                if (loader == null)
                {
                    loader = CreateLoader(driversRoot, appSettings);
                    Loader = loader;
                }
                return loader;
            }
        }

        public static void Shutdown()
        {
            lock (Sync)
            {
                Loader?.Dispose();
                Loader = null;
            }
        }

        internal static DriverLoader CreateLoader(string driversRoot, NameValueCollection appSettings)
        {
            // A null appSettings yields a null policy and null publisher setting, which means
            // signatures required and the default publishers.
            string policy = appSettings?[SignaturePolicyKey];
            bool requireSigned = RequireSigned(policy);
            IReadOnlyList<string> trusted = TrustedPublishers(appSettings?[TrustedPublishersKey]);

            // Only "Off" disables checking; a value such as "Optional" logs a warning and keeps
            // signatures required, while an absent or blank value stays required without a
            // warning.
            if (!requireSigned)
            {
                LogHelper.Warn("DriverSignaturePolicy=Off: driver DLLs are loaded without a signature check");
            }
            else if (!string.IsNullOrWhiteSpace(policy) && !IsPolicy(policy, "Required"))
            {
                LogHelper.Warn("DriverSignaturePolicy has an unknown value; signatures stay required");
            }

            // The first verifier, built without a publisher list, goes with the requireSigned
            // flag; the second carries the trusted publishers.
            var loader = new DriverLoader(driversRoot, new AuthenticodeVerifier(), requireSigned,
                new AuthenticodeVerifier(trusted), appSettings);
            LogHelper.Info("Drivers installed: " + loader.InstalledTypes.Count
                + ", signatures required=" + requireSigned
                + ", trusted dependency publishers: " + trusted.Count);
            return loader;
        }

        internal static bool RequireSigned(string policy)
        {
            // Case and surrounding spaces are ignored, so " off " turns checking off, while null,
            // "", "Required" or a typo keep it on.
            return !IsPolicy(policy, "Off");
        }

        /// <summary>Empty entries are ignored rather than hard-failed on.</summary>
        internal static IReadOnlyList<string> TrustedPublishers(string setting)
        {
            // Only an absent setting gives the defaults; an empty string gives an empty list, and
            // " A ; ;B" gives ["A", "B"].
            if (setting == null) { return DefaultTrustedPublishers; }
            return setting.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0).ToList().AsReadOnly();
        }

        public static string ResolveDriverType(
            SyncToAllServiceCommon.Models.DataIntegration connection, IDriverSource drivers)
        {
            return ResolveDriverType(connection?.Type, drivers);
        }

        public static string ResolveDriverType(string type, IDriverSource drivers)
        {
            // Matching is ordinal, so "sapOnPrem" does not match an installed "SAPOnPrem" and
            // resolves to ODBC; a null source or an empty type also yields ODBC.
            return !string.IsNullOrEmpty(type) && drivers != null && drivers.InstalledTypes.Contains(type, StringComparer.Ordinal)
                ? type
                : OdbcType;
        }

        /// <summary>Body of the polling request: machine_id, the service's driver-type key, and what this installation can run.</summary>
        public static string PollingBody(string machineId, IDriverSource drivers)
        {
            // Drivers_list is always "sql"; clients_list is empty when there is no driver source.
            return new JavaScriptSerializer().Serialize(
                new { machine_id = machineId, Drivers_list = "sql", clients_list = drivers?.InstalledTypes.ToArray() ?? Array.Empty<string>() });
        }

        // Driver signing: the policy switch (Required / Off) and the publishers trusted on a signed driver's dependencies.
        public const string SignaturePolicyKey = "DriverSignaturePolicy";
        public const string TrustedPublishersKey = "DriverTrustedPublishers";

        /// <summary>
        /// Used only when the publisher setting is absent, not when it is empty.
        /// </summary>
        public static readonly IReadOnlyList<string> DefaultTrustedPublishers =
            new[] { "Microsoft Corporation", "SAP SE", "Json.NET (.NET Foundation)" };

        private static bool IsPolicy(string value, string policy)
        {
            // A null value never equals a policy name, so it counts as neither "Off" nor
            // "Required".
            return string.Equals(value?.Trim(), policy, StringComparison.OrdinalIgnoreCase);
        }

        private static readonly object Sync = new object();
    }

    /// <summary>The driver types this installation hosts.</summary>
    public interface IDriverSource
    {
        System.Collections.Generic.IReadOnlyList<string> InstalledTypes { get; }
        IDataSourceDriver Get(string type, out string error);
    }

    /// <summary>Decides whether a driver file's signature is trusted.</summary>
    public interface ISignatureVerifier
    {
        bool IsTrusted(string filePath, out string reason);
    }

    /// <summary>How a driver is isolated from the sync service.</summary>
    public enum DriverIsolation
    {
        None,
        AppDomain
    }
}
