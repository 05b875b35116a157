/*
 * Data-contract and XML model of the signed-in user's session, organization, proxy and analytics
 * settings. Password and UserDomain carry only XmlAttribute, so they reach the XML form but not
 * the data-contract form, while UserPermissions and Features travel only in the data contract.
 * IsValidConfig decides whether enough credentials are present, HasPermission and HasFeatureFlag
 * query the server-supplied lists, and the custom equality compares only the login, session, proxy
 * and fiscal-year fields.
 */
using Talvezo.DotNet.Utils.Extensions;
using SyncInterfaces.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class ConfigSettings
    {
        /// <summary>
        /// Joined with a semicolon, the same separator BypassAddressesArray splits on, so this
        /// value can be stored in BypassAddresses and read back as two entries.
        /// </summary>
        public string DefaultByPassList => string.Join(";", DefaultServerUrl, DefaultStaticUrl);

        [XmlAttribute]
        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        [XmlAttribute]
        [DataMember(Name = "userFirstName")]
        public string UserFirstName { get; set; }

        [DataMember(Name = "role")]
        public string Role { get; set; }

        [XmlAttribute]
        [DataMember(Name = "userLastName")]
        public string UserLastName { get; set; }

        /// <summary>
        /// Not a DataMember, so the password is written to XML but left out of data-contract
        /// output.
        /// </summary>
        [XmlAttribute]
        public string Password
        {
            get; set;
        }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "organizationName")]
        public string OrganizationName { get; set; }

        [DataMember(Name = "organizationId")]
        public int OrganizationId { get; set; }

        [DataMember(Name = "organizationAccountId")]
        public string OrganizationAccountId { get; set; }

        [DataMember(Name = "organizationCategory")]
        public string OrganizationCategory { get; set; }

        [DataMember(Name = "integrationCore")]
        public string IntegrationCore { get; set; }

        [DataMember(Name = "coreInterface")]
        public string CoreInterface { get; set; }

        [DataMember(Name = "isCustomer")]
        public bool? IsCustomer { get; set; }

        [DataMember(Name = "isSupportUser")]
        public bool IsSupportUser { get; set; }

        [DataMember(Name = "connectFileBoxParentId")]
        public int? ConnectFileBoxParentId { get; set; }

        [DataMember(Name = "isLoggedAs")]
        public bool IsLoggedAs { get; set; }

        [DataMember(Name = "originalUserEmail")]
        public string OriginalUserEmail { get; set; }

        [DataMember(Name = "originalUserRole")]
        public string OriginalUserRole { get; set; }

        [DataMember(Name = "isSupportingManager")]
        public bool IsSupportingManager { get; set; }

        [XmlAttribute]
        [DataMember(Name = "sessionId")]
        public string SessionId { get; set; }

        [XmlAttribute]
        [DataMember(Name = "csrfToken")]
        public string CsrfToken { get; set; }

        [XmlAttribute]
        [DataMember(Name = "jwtToken")]
        public string JwtToken { get; set; }

        [XmlAttribute]
        [DataMember(Name = "host")]
        public string Host { get; set; }

        [XmlAttribute]
        [DataMember(Name = "serverUrl")]
        public string ServerUrl { get; set; }

        [XmlAttribute]
        [DataMember(Name = "accountType")]
        public string AccountType { get; set; }

        [XmlIgnore]
        [DataMember(Name = "userPermissions")]
        public List<string> UserPermissions { get; set; }

        [XmlIgnore]
        [DataMember(Name = "features")]
        public FeatureFlagsHash Features { get; set; }

        [XmlAttribute]
        [DataMember(Name = "useProxy")]
        public bool UseProxy { get; set; }

        [XmlAttribute]
        [DataMember(Name = "proxyUrl")]
        public string ProxyUrl { get; set; }

        [XmlAttribute]
        [DataMember(Name = "proxyUserName")]
        public string ProxyUserName { get; set; }

        [XmlAttribute]
        [DataMember(Name = "proxyPassword")]
        public string ProxyPassword { get; set; }

        [XmlAttribute]
        [DataMember(Name = "bypassProxy")]
        public bool BypassProxy { get; set; }

        [XmlAttribute]
        [DataMember(Name = "bypassAddresses")]
        public string BypassAddresses { get; set; }

        public string DefaultServerUrl => "https://app.sync-service.example";
        public string DefaultStaticUrl => "https://static.sync-service.example";

        /// <summary>
        /// Null when BypassAddresses is null; an empty string yields one empty entry, and a
        /// trailing semicolon yields an empty last entry.
        /// </summary>
        public string[] BypassAddressesArray => BypassAddresses?.Split(';');

        [XmlAttribute]
        public string UserDomain { get; set; }

        [DataMember(Name = "userId")]
        public int UserId { get; set; }

        [DataMember(Name = "mixPanelToken")]
        public string MixPanelToken { get; set; }

        [DataMember(Name = "mixPanelIngestUrl")]
        public string MixPanelIngestUrl { get; set; }

        /// <summary>
        /// Starts as "heap" for instances created with new.
        /// </summary>
        [DataMember(Name = "analytics_provider")]
        public string AnalyticsProvider { get; set; } = "heap";

        [DataMember(Name = "fiscalYear")]
        public long? FiscalYear { get; set; }

        [DataMember(Name = "web_view_debugging_port")]
        public int? WebView2DebuggingPort { get; set; }

        /// <summary>
        /// Valid when either a CSRF token and session id are both present, or a user name, password
        /// and host are all present; whitespace-only values count as missing. Example: CsrfToken
        /// "x", SessionId of spaces and no password gives false.
        /// </summary>
        public bool IsValidConfig()
        {
            return (!String.IsNullOrWhiteSpace(CsrfToken) && !String.IsNullOrWhiteSpace(SessionId)) || (!String.IsNullOrWhiteSpace(UserName) && !String.IsNullOrWhiteSpace(Password) && !String.IsNullOrWhiteSpace(Host));
        }

        /// <summary>
        /// Maps Host to a region code by exact string match, trailing slash included; a host
        /// written without its trailing slash falls to the default and returns an empty string.
        /// </summary>
        public string GetEnvironment()
        {
            // A null, empty or whitespace host is returned as is, so callers can get null here
            // rather than an empty string.
            if (string.IsNullOrWhiteSpace(Host))
            {
                return Host;
            }

            switch (Host)
            {
            case "https://app.sync-service.example/":
                return "US";
            case "https://ukapp.sync-service.example/":
                return "UK";
            case "https://caapp.sync-service.example/":
                return "CA";
            case "https://demoapp.sync-service.example/":
                return "DEMO";
            case "https://euapp.sync-service.example/":
                return "EU";
            case "https://testapp.sync-service.example/":
                return "TEST";
            default:
                return "";
            }
        }

        /// <summary>
        /// Both null compare equal and exactly one null compares unequal; otherwise only user name,
        /// password, tokens, host, proxy settings and fiscal year are compared, with ordinal string
        /// equality, while organization fields, permissions and features take no part.
        /// Object.Equals is used for the null checks because writing x == null here would call this
        /// operator again and recurse.
        /// </summary>
        public static bool operator ==(ConfigSettings x, ConfigSettings y)
        {
            if (Object.Equals(x, null) && Object.Equals(y, null))
            {
                return true; //If both x and y are null, then they are equal and '==' should return true
            }
            else if ((!Object.Equals(x, null) && Object.Equals(y, null)) ||
                     (Object.Equals(x, null) && !Object.Equals(y, null)))
            {
                return false; // If one is null but not both, then they are not equal and '==' should return false
            }
            else
            {
                //default ==
                return x.UserName == y.UserName && x.Password == y.Password && x.CsrfToken == y.CsrfToken &&
                       x.SessionId == y.SessionId && x.Host == y.Host &&
                       x.UseProxy == y.UseProxy && x.ProxyUserName == y.ProxyUserName &&
                       x.ProxyPassword == y.ProxyPassword && x.UseProxy == y.UseProxy
                       && x.ProxyUrl == y.ProxyUrl && x.FiscalYear == y.FiscalYear;
            }
        }

        public static bool operator !=(ConfigSettings x, ConfigSettings y)
        {
            return !(x == y);
        }

        /// <summary>
        /// A constant keeps the hash consistent with the custom equality, since any two instances
        /// that compare equal share it; hash-based collections then rely on Equals for every
        /// lookup.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Delegates to the overloaded ==, so Equals and == agree; a null or non-ConfigSettings
        /// argument gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj is ConfigSettings)
            {
                return this == (ConfigSettings)obj;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A null permission list means no permissions; otherwise true when any entry matches perm
        /// under CmpNoCase.
        /// </summary>
        public bool HasPermission(string perm)
        {
            return UserPermissions != null && (UserPermissions.FirstOrDefault(b => b.CmpNoCase(perm)) != null);
        }

        /// <summary>
        /// Unlike HasPermission, this lookup uses the set's default string comparer, so flag names
        /// must match case exactly.
        /// </summary>
        public bool HasFeatureFlag(string featureFlag)
        {
            return this.Features != null && this.Features.Contains(featureFlag);
        }

        /// <summary>
        /// Copies only the six proxy and bypass fields from the argument, leaving credentials,
        /// session and user data untouched; a null argument throws NullReferenceException.
        /// </summary>
        public void UpdateProxySettings(ConfigSettings configSettings)
        {
            ProxyUrl = configSettings.ProxyUrl;
            ProxyUserName = configSettings.ProxyUserName;
            ProxyPassword = configSettings.ProxyPassword;
            UseProxy = configSettings.UseProxy;
            BypassAddresses = configSettings.BypassAddresses;
            BypassProxy = configSettings.BypassProxy;
        }
    }
}
