/*
 * Holds keys for per-user settings, plus the string pair used as their on and off values.
 */
namespace AddinInterfaces.Models
{
    public static class PersonalConstant
    {
        public const string DR_CONNECT_SHOW_WELCOME = "dr_connect_show_welcome";
        public const string DR_CONNECT_REFRESH_DONTSHOW = "dr_connect_refresh_dont_show";
        public const string DR_EMBEDDED_RANGE_SHOW_REMINDER = "dr_embedded_range_show_reminder";
        public const string DR_EMBEDDED_RANGE_SHOW_WELCOME = "dr_embedded_range_show_welcome";
        public const string DR_NAME_CLEANUP_SUPPRESS = "dr_name_cleanup_suppress";
        public const string DR_ADDIN_AGENT_ANNOUNCEMENT_SEEN = "dr_addin_agent_announcement_seen";
        /// <summary>
        /// ON and OFF are the strings "1" and "0", not numbers or bools, so comparisons against
        /// them must be string comparisons.
        /// </summary>
        public const string ON = "1";
        public const string OFF = "0";
    }
}
