using System.Collections.Generic;
using AddinInterfaces.AgentChannels.Models;
using AddinInterfaces.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// Builds the "what command was actually run" Mixpanel event for a completed agent command.
    /// </summary>
    public static class AgentUsageAnalytics
    {
        public const string Event = "agent action taken";
        public const string AgentProperty = "agent";
        public const string ExcelAgent = "excel_agent";
        public const string UnknownAction = "unknown";
        public const string LegacyAction = "agent_command";
        const string ActionNameKey = "action_name";
        const string StatusKey = "status";
        const string ErrorCodeKey = "error_code";

        /// <summary>
        /// Mixpanel properties for a completed command: <c>agent = "excel_agent"</c>,
        /// <c>action_name</c> = the runtime command id (or "unknown" for UNKNOWN_COMMAND), plus the
        /// outcome <c>status</c> and non-default <c>error_code</c>. Returns null when the request has no
        /// command id. The action label is sourced ONLY from the runtime command id.
        /// </summary>
        public static AnalyticsData Build(AgentCommandRequest request, AgentCommandResponse response)
        {
            // Without a command id there is no action to label, so no event is sent.
            if (string.IsNullOrWhiteSpace(request?.CommandId))
            {
                return null;
            }

            var properties = new Dictionary<string, object>
            {
                [AgentProperty] = ExcelAgent,
                [ActionNameKey] = response?.ErrorCode == AgentErrorCode.UnknownCommand ? UnknownAction : request.CommandId
            };

            if (response != null)
            {
                properties[StatusKey] = EnumValue(response.Status);
                // Skips the enum's default member, so a success that carries that value sends no
                // error_code.
                if (response.ErrorCode is { } code && code != default(AgentErrorCode))
                {
                    properties[ErrorCodeKey] = EnumValue(code);
                }
            }

            return new AnalyticsDataAgent
            {
                Action = LegacyAction,
                MixpanelEvent = Event,
                MixpanelProperties = properties
            };
        }

        /// <summary>
        /// Uses the same string names as the JSON responses, stripping the quotes JSON adds; an
        /// unnamed enum value serializes as a number.
        /// </summary>
        static string EnumValue<T>(T value) => JsonConvert.SerializeObject(value, new StringEnumConverter()).Trim('"');
    }

    public class AnalyticsDataAgent : AnalyticsData
    {
        public override string Source => AnalyticsConstants.EXCEL_SOURCE;
    }
}
