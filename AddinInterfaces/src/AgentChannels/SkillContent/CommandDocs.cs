/*
 * Hand-written metadata for each agent command id, giving its category, expected runtime text and
 * whether it writes. ById maps command ids to CommandDoc entries. CategoryOrder gives the sequence
 * in which the eight category names are presented. Each entry's Category is one of the Cat
 * constants, so grouping commands by category and walking CategoryOrder covers every entry. Adding
 * a command id means adding a ById entry here with the right mutation flag.
 */
using System.Collections.Generic;

namespace AddinInterfaces.AgentChannels.SkillContent
{
    /// <summary>What the catalog can't learn from reflection: category, expected runtime, and whether the command writes.</summary>
    public sealed class CommandDoc
    {
        /// <summary>
        /// Mutation defaults to false, so only entries that pass mutation: true are marked as
        /// writing.
        /// </summary>
        public CommandDoc(string category, string timeout, bool mutation = false)
        {
            Category = category;
            Timeout = timeout;
            Mutation = mutation;
        }

        /// <summary>
        /// Expected to hold one of the CommandDocs Cat constants, since CategoryOrder lists only
        /// those strings.
        /// </summary>
        public string Category { get; }

        /// <summary>Human-readable expected runtime, e.g. "5 s", "10 min".</summary>
        public string Timeout { get; }

        /// <summary>True if this command writes/creates/deletes — agents must confirm with the user before calling.</summary>
        public bool Mutation { get; }
    }

    /// <summary>
    /// Metadata for every command id the agent command channel accepts.
    /// </summary>
    public static class CommandDocs
    {
        /// <summary>
        /// Category display names. They serve both as the Category value of each CommandDoc and as
        /// the entries of CategoryOrder, so renaming one changes both.
        /// </summary>
        public const string CatMeta = "Discovery / meta";
        public const string CatReads = "Reads";
        public const string CatRefresh = "Refresh";
        public const string CatDrilldown = "Drill-down";
        public const string CatAuthoring = "Authoring";
        public const string CatLifecycle = "Workbook lifecycle";
        public const string CatNavigation = "Navigation";
        public const string CatFormula = "Formula evaluation";

        /// <summary>
        /// Lists all eight Cat constants, but not in declaration order: Formula evaluation comes
        /// right after Reads, ahead of Refresh.
        /// </summary>
        public static readonly IReadOnlyList<string> CategoryOrder = new[]
        {
            CatMeta, CatReads, CatFormula, CatRefresh, CatDrilldown, CatAuthoring, CatLifecycle, CatNavigation
        };

        /// <summary>
        /// Filled through indexer assignment, so a repeated key would silently replace the earlier
        /// entry instead of throwing. Keys are matched case-sensitively by the default comparer.
        /// Ids with and without the "agent." prefix are separate keys, such as connect_file and
        /// agent.connect_file, or submit and agent.submit. The mutation flag does not follow
        /// category: agent.batch under Discovery/meta and agent.refresh_excel_table under Refresh
        /// are both marked as writing, while every Navigation entry is not. Timeout strings are
        /// free text such as "5 s" or "10 min" and are not parsed here.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, CommandDoc> ById = new Dictionary<string, CommandDoc>
        {
            // Discovery / meta
            ["agent.batch"] = new CommandDoc(CatMeta, "5 min", mutation: true),
            ["agent.list_commands"] = new CommandDoc(CatMeta, "5 s"),
            ["agent.get_session"] = new CommandDoc(CatMeta, "5 s"),
            ["agent.get_skill"] = new CommandDoc(CatMeta, "5 s"),
            ["agent.ping"] = new CommandDoc(CatMeta, "5 s"),
            ["agent.cancel_request"] = new CommandDoc(CatMeta, "5 s"),

            // Reads
            ["agent.get_selection"] = new CommandDoc(CatReads, "5 s"),
            ["agent.list_sheets"] = new CommandDoc(CatReads, "5 s"),
            ["agent.list_functions"] = new CommandDoc(CatReads, "30 s"),
            ["agent.list_metrics"] = new CommandDoc(CatReads, "30 s"),
            ["agent.list_dynamic_ranges"] = new CommandDoc(CatReads, "30 s"),
            ["agent.list_dynamic_range_schemas"] = new CommandDoc(CatReads, "30 s"),
            ["agent.list_dashboards"] = new CommandDoc(CatReads, "30 s"),
            ["agent.read_range"] = new CommandDoc(CatReads, "30 s"),
            ["agent.list_available_tables"] = new CommandDoc(CatReads, "30 s"),
            ["agent.list_available_filters"] = new CommandDoc(CatReads, "30 s"),
            ["agent.list_filters"] = new CommandDoc(CatReads, "5 s"),
            ["agent.get_connection_info"] = new CommandDoc(CatReads, "5 s"),
            ["agent.list_filebox_options"] = new CommandDoc(CatReads, "30 s"),
            ["agent.list_templates"] = new CommandDoc(CatReads, "30 s"),
            ["agent.get_reference_date"] = new CommandDoc(CatReads, "5 s"),

            // Formula evaluation
            ["agent.evaluate_drget"] = new CommandDoc(CatFormula, "10 s"),
            ["agent.evaluate_drmetric"] = new CommandDoc(CatFormula, "5 min"),

            // Refresh
            ["refresh_ribbon"] = new CommandDoc(CatRefresh, "10 min"),
            ["refresh_selected_cells_ribbon"] = new CommandDoc(CatRefresh, "10 min"),
            ["refresh_table_table_ribbon"] = new CommandDoc(CatRefresh, "10 min"),
            ["agent.refresh_excel_table"] = new CommandDoc(CatRefresh, "3 min", mutation: true),

            // Drill-down
            ["drilldown_list"] = new CommandDoc(CatDrilldown, "3 min"),
            ["drilldown_by_pivot"] = new CommandDoc(CatDrilldown, "3 min"),
            ["drilldown_by_pivot_favorites_1"] = new CommandDoc(CatDrilldown, "3 min"),
            ["drilldown_by_pivot_favorites_2"] = new CommandDoc(CatDrilldown, "3 min"),
            ["drilldown_by_pivot_favorites_3"] = new CommandDoc(CatDrilldown, "3 min"),
            ["drilldown_by_pivot_favorites_4"] = new CommandDoc(CatDrilldown, "3 min"),
            ["drilldown_by_pivot_favorites_5"] = new CommandDoc(CatDrilldown, "3 min"),

            // Authoring
            ["add_function_by_id"] = new CommandDoc(CatAuthoring, "60 s", mutation: true),
            ["agent.add_metric_by_id"] = new CommandDoc(CatAuthoring, "60 s", mutation: true),
            ["agent.set_global_filter"] = new CommandDoc(CatAuthoring, "10 min", mutation: true),
            ["agent.set_reference_date"] = new CommandDoc(CatAuthoring, "10 min", mutation: true),
            ["agent.clear_reference_date"] = new CommandDoc(CatAuthoring, "10 min", mutation: true),
            ["agent.clear_filters"] = new CommandDoc(CatAuthoring, "10 min", mutation: true),
            ["agent.remove_filter"] = new CommandDoc(CatAuthoring, "10 min", mutation: true),
            ["agent.add_global_filter"] = new CommandDoc(CatAuthoring, "10 min", mutation: true),
            ["agent.create_global_filter"] = new CommandDoc(CatAuthoring, "10 min", mutation: true),
            ["create_dynamic_range"] = new CommandDoc(CatAuthoring, "60 s", mutation: true),
            ["agent.create_dynamic_range_schema"] = new CommandDoc(CatAuthoring, "60 s", mutation: true),
            ["publish_to_dashboard"] = new CommandDoc(CatAuthoring, "3 min", mutation: true),
            ["agent.create_excel_table"] = new CommandDoc(CatAuthoring, "3 min", mutation: true),
            ["agent.remove_excel_table"] = new CommandDoc(CatAuthoring, "60 s", mutation: true),
            ["agent.create_table_definition"] = new CommandDoc(CatAuthoring, "5 min", mutation: true),

            // Workbook lifecycle
            ["agent.connect_file"] = new CommandDoc(CatLifecycle, "3 min", mutation: true),
            ["agent.disconnect_file"] = new CommandDoc(CatLifecycle, "60 s", mutation: true),
            ["connect_file"] = new CommandDoc(CatLifecycle, "3 min", mutation: true),
            ["agent.submit"] = new CommandDoc(CatLifecycle, "3 min", mutation: true),
            ["submit"] = new CommandDoc(CatLifecycle, "3 min", mutation: true),

            // Navigation
            ["agent.activate_sheet"] = new CommandDoc(CatNavigation, "60 s"),
            ["agent.select_range"] = new CommandDoc(CatNavigation, "60 s"),
        };
    }
}
