/*
 * Reads an app setting and prefers a NameValueCollection stored in the AppDomain under
 * DomainDataKey. When that collection exists, a missing key returns null instead of falling back
 * to the config file.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;

namespace Talvezo.SyncToAll.Drivers
{
    public static class DriverSettings
    {
        public const string DomainDataKey = "Talvezo.SyncToAll.Drivers.AppSettings";

        public static string Get(string key)
        {
            var fromDomain = AppDomain.CurrentDomain.GetData(DomainDataKey) as NameValueCollection;
            if (fromDomain != null)
            {
                return fromDomain[key];
            }

            return ConfigurationManager.AppSettings[key];
        }
    }
}
