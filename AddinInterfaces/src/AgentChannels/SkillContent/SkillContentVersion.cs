namespace AddinInterfaces.AgentChannels.SkillContent
{
    /// <summary>
    /// Revision stamp for the embedded skill body (<c>skillBody.md</c>), separate from the
    /// add-in's assembly version.
    /// </summary>
    public static class SkillContentVersion
    {
        /// <summary>
        /// Printed in the generated skill footer; raise it when skillBody.md changes.
        /// </summary>
        public const string Value = "1.24.0";
    }
}
