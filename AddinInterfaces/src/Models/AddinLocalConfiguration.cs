/*
 * Holds the add-in's locally stored settings and upgrades older copies in place. SchemaVersion
 * gates MigrateToCurrentSchema. A config below version 1 gets its export-as-values polling
 * settings reset to current defaults when they are missing or still at a legacy default pair, and
 * is then stamped as version 1. The export-as-values and drill-down polling settings are nested
 * data-contract objects with their own JSON member names. An extension method reads per-user
 * first-login state from UserInfos by exact user name.
 */
using System.Collections.Generic;
using System.Linq;
using SyncInterfaces.Models;

namespace AddinInterfaces.Models
{
    public class ConfigLanguage
    {
        public string CultureName { get; set; }
        public string Name { get; set; }
    }

    public class AddinLocalConfiguration
    {
        public const int CurrentSchemaVersion = 1;

        // Default of 0 identifies unversioned configs for the one-time migration to v1
        public int SchemaVersion { get; set; }

        public bool PrintAllAddins { get; set; } = true;

        public bool AllowRestRequestCompression { get; set; } = true;

        public ConfigLanguage Language { get; set; }

        public string OneDriveEndPointUri { get; set; } = string.Empty;

        public string OneDriveLocalRootDir { get; set; } = string.Empty;

        public string OneDriveRemotePrefixDir { get; set; } = string.Empty;

        public List<UserInfo> UserInfos { get; set; } = new List<UserInfo>();

        public ExportAsValuesApiConfiguration ExportAsValuesApi { get; set; } = new ExportAsValuesApiConfiguration();

        public DrillDownApiConfiguration DrillDownApi { get; set; } = new DrillDownApiConfiguration();

        /// <summary>
        /// Returns true only when it changed the config; a second call returns false because
        /// SchemaVersion is already 1. Example: version 0 with 15 s and 20 tries becomes 20 s and
        /// 60 tries, while version 0 with 30 s and 20 tries keeps its values.
        /// </summary>
        public bool MigrateToCurrentSchema()
        {
            if (SchemaVersion >= CurrentSchemaVersion)
            {
                return false;
            }

            if (ExportAsValuesApi == null || ExportAsValuesApi.IsLegacyDefault)
            {
                ExportAsValuesApi = new ExportAsValuesApiConfiguration();
            }

            SchemaVersion = CurrentSchemaVersion;
            return true;
        }

        public override int GetHashCode()
        {
            return 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Falls back to object.Equals, so a configuration equals only the same instance.
            return obj is AddinLocalConfiguration configuration && base.Equals(configuration);
        }
    }

    [System.Runtime.Serialization.DataContract]
    public class ExportAsValuesApiConfiguration
    {
        public const int DefaultPollingIntervalInSeconds = 20;
        public const int DefaultTryCount = 60;
        public const int LegacyPollingIntervalInSeconds = 15;
        public const int LegacyPollingIntervalInSecondsOriginal = 10;
        public const int LegacyTryCount = 20;

        [System.Runtime.Serialization.DataMember(Name = "pollingIntervalInSeconds")]
        public int PollingIntervalInSeconds { get; set; } = DefaultPollingIntervalInSeconds;

        [System.Runtime.Serialization.DataMember(Name = "tryCount")]
        public int TryCount { get; set; } = DefaultTryCount;

        /// <summary>
        /// True for either older default interval (15 or 10 s) paired with 20 tries; a chosen 15 s
        /// with 60 tries is not legacy.
        /// </summary>
        public bool IsLegacyDefault =>
            (PollingIntervalInSeconds == LegacyPollingIntervalInSeconds ||
             PollingIntervalInSeconds == LegacyPollingIntervalInSecondsOriginal)
            && TryCount == LegacyTryCount;
    }

    [System.Runtime.Serialization.DataContract]
    public class DrillDownApiConfiguration
    {
        [System.Runtime.Serialization.DataMember(Name = "pollingIntervalInSeconds")]
        public int PollingIntervalInSeconds { get; set; } = 15;

        [System.Runtime.Serialization.DataMember(Name = "tryCount")]
        public int TryCount { get; set; } = 20;
    }

    public static class AddinLocalConfigurationExtensions
    {
        /// <summary>
        /// Blank names and a null UserInfos both give false; the first entry whose Name matches
        /// exactly (case-sensitive) decides.
        /// </summary>
        public static bool IsFirstTimeLoggedInUser(this AddinLocalConfiguration usersInfo, string userName)
        {
            if (string.IsNullOrWhiteSpace(userName)) return false;
            var userInfo = usersInfo.UserInfos?.FirstOrDefault(info => info.Name == userName);
            return userInfo != null && userInfo.IsFirstAddinLogin;
        }
    }
}
