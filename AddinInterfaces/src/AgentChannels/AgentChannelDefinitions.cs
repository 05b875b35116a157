namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// The sheet name is the key the sheet transport uses to find its worksheet; changing it
    /// orphans the sheet in existing workbooks.
    /// </summary>
    public static class AgentChannelDefinitions
    {
        /// <summary>
        /// Feature flag that enables the agent command channels.
        /// </summary>
        public const string EnableAgentFeatureFlag = "enable_addin_excel_agent";

        /// <summary>The hidden worksheet the sheet transport watches.</summary>
        public const string AgentSheetName = "__dr_agent";
    }
}
