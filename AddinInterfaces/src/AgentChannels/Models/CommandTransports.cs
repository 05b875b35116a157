namespace AddinInterfaces.AgentChannels.Models
{
    public static class CommandTransports
    {
        /// <summary>The hidden <see cref="AgentChannelDefinitions.AgentSheetName"/> worksheet.</summary>
        public const string Sheet = "sheet";

        /// <summary>The named-pipe server.</summary>
        public const string Pipe = "pipe";
    }
}
