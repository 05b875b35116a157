/*
 * Defines flag keys as const strings, which C# compiles into each referencing assembly, so a
 * changed value reaches those assemblies only after they are rebuilt; enable-cash-add-in uses
 * hyphens, unlike the others.
 */
namespace AddinInterfaces.Models.Connect
{
    /// <summary>
    /// FeatureFlags name
    /// </summary>
    public static class ConnectDefinitions
    {
        public const string IsEnabledSwitchAddIns = "enable_switch_addins";
        public const string IsEnabledCash = "enable-cash-add-in";
        public const string IsConnectCustomerFF = "dr_connect_customer";
        public const string IsConnectUsingFilters = "connect_using_filters";
        public const string IsConnectForSupport = "connect_support_ribbon";
        public const string FunctionsManagement = "functions_management";
    }
}
