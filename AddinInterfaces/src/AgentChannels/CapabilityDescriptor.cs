/*
 * Describes which commands an add-in build supports, as a JSON-serializable descriptor that an
 * agent can fetch. Each command is a record of its id, minimum add-in version, description and
 * parameter names. The shared descriptor behind Default is built on first access under a lock,
 * stamped with the assembly version and filled from a hard-coded command list; every later read
 * returns that same instance. Callers ask whether an id is listed through IsKnown, which builds a
 * hash set of ids once and reuses it, or read an id's minimum version through MinAddinVersionFor,
 * which scans the list on each call. A page subtype adds cursor fields so the command list can be
 * returned in slices, each slice still carrying the schema and add-in version strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// Returned by agent.list_commands. Lets the agent self-discover
    /// which commands this add-in build supports.
    /// </summary>
    public class CapabilityDescriptor
    {
        /// <summary>Schema version of the descriptor itself. Bumps when fields change.</summary>
        [JsonProperty("schemaVersion")]
        public string SchemaVersion { get; set; }

        /// <summary>Add-in build version (AssemblyVersion).</summary>
        [JsonProperty("addinVersion")]
        public string AddinVersion { get; set; }

        /// <summary>Supported commands on this build.</summary>
        [JsonProperty("commands")]
        public List<CapabilityCommand> Commands { get; set; } = new List<CapabilityCommand>();

        // Built lazily once, so IsKnown doesn't rebuild a lookup set per dispatch.
        private HashSet<string> _idLookup;

        /// <summary>
        /// Reports whether commandId matches the Id of any entry in Commands. It uses the default
        /// string comparer, so the match is ordinal and case-sensitive: "agent.ping" is known, but
        /// "Agent.Ping" and " agent.ping" are not. The answer comes from a set built on the first
        /// call with a non-empty id. Replacing or editing Commands after that point does not change
        /// what this method returns on the same instance.
        /// </summary>
        public bool IsKnown(string commandId)
        {
            // A null or empty id returns false before the lookup is touched, so such a call
            // neither builds the set nor needs Commands to be populated.
            if (string.IsNullOrEmpty(commandId)) return false;
            // The set is created only once per instance. If Commands is null at that moment, an
            // empty sequence is used, so every later call returns false even if a list is assigned
            // afterwards. Duplicate ids in the list collapse into one set entry, which is harmless
            // here because only membership is asked. The field is private and has no JsonProperty
            // attribute, so the Json.NET serializer neither writes nor reads it.
            if (_idLookup == null)
                _idLookup = new HashSet<string>(Commands?.Select(c => c.Id) ?? Enumerable.Empty<string>());
            // HashSet lookup is constant time on average, which is why repeated checks use the
            // cached set instead of scanning Commands the way MinAddinVersionFor does.
            return _idLookup.Contains(commandId);
        }

        /// <summary>
        /// Returns the MinAddinVersion string of the first command whose Id equals commandId, or
        /// null when there is no such command. A null result can mean three things: the id is
        /// unknown, Commands is null, or the matching entry has no minimum version. Callers cannot
        /// tell these apart from the return value alone and can use IsKnown to separate the first
        /// case.
        /// </summary>
        public string MinAddinVersionFor(string commandId)
        {
            // This is a linear scan with ordinal equality and no use of the cached id set, so it
            // always sees the current Commands list. If two entries share an id, the earlier one
            // in list order wins. With commandId null, the comparison only matches an entry whose
            // Id is also null.
            return Commands?.FirstOrDefault(c => c.Id == commandId)?.MinAddinVersion;
        }

        /// <summary>
        /// Holds the one shared descriptor returned by Default. It stays null until the first read
        /// of Default and is never reset afterwards, so all callers get the same object for the
        /// life of the process. Any mutation made through that object, such as editing its Commands
        /// list, is seen by every other caller.
        /// </summary>
        private static CapabilityDescriptor _default;
        /// <summary>
        /// A private lock object, so no code outside this class can take the same lock and
        /// interfere with the one-time build in Default.
        /// </summary>
        private static readonly object _gate = new object();

        /// <summary>
        /// Hand-maintained list of commands this build supports. Update
        /// when adding/removing a command on the add-in side. Lazily
        /// built on first access.
        /// </summary>
        public static CapabilityDescriptor Default
        {
            // Uses a check, then a lock, then a second check. Reads that happen after
            // initialization return the cached instance without locking, while the first
            // concurrent callers serialize on _gate so BuildDefault runs once.
            get
            {
                // This is the fast path: once _default is assigned, no lock is taken on later
                // reads.
                if (_default != null) return _default;

                // Two threads can both see null above. Only one at a time enters this block.
                lock (_gate)
                {
                    // The second check is what keeps the build to a single run. A thread that
                    // waited on the lock while another thread built the descriptor finds it set
                    // here and returns it, rather than building and publishing a second instance.
                    if (_default != null) return _default;
                    // The descriptor is fully constructed by BuildDefault before the reference is
                    // stored, so the field moves from null directly to a populated object.
                    _default = BuildDefault();
                    // The lock is released when the block exits, including on this return path.
                    return _default;
                }
            }
        }

        /// <summary>
        /// Creates a new descriptor each time it is called. Default calls it only once and caches
        /// the result. The order of the list built here is the order in which commands are
        /// serialized. It is also the order that the Cursor of CapabilityDescriptorPage indexes
        /// into as a 0-based start. Inserting an entry in the middle therefore shifts the cursor
        /// position of every entry after it. Each entry passes its id, its minimum add-in version,
        /// and a free-text description meant for the agent, followed by zero or more parameter
        /// names.
        /// </summary>
        private static CapabilityDescriptor BuildDefault()
        {
            // The version comes from the assembly that contains this class, not from whichever
            // assembly calls Default. Version.ToString() yields its full defined form, for example
            // four parts such as 1.2.3.4. If the assembly name has no version, the Version
            // property is null, the null-conditional skips ToString, and the literal "0.0.0" is
            // used instead.
            var asmVersion = typeof(CapabilityDescriptor).Assembly.GetName().Version?.ToString() ?? "0.0.0";

            // SchemaVersion describes the shape of the descriptor and is separate from
            // AddinVersion. Both appear on every page because the page class inherits them. Two
            // kinds of ids live side by side in this list: names with the "agent." prefix and bare
            // names such as refresh_ribbon or submit. Some commands, such as connect_file and
            // agent.connect_file, exist in both forms as separate entries, because IsKnown and
            // MinAddinVersionFor compare the full id string. Parameter names ending in "?" are
            // optional and those without it are required, following the convention documented on
            // CapabilityCommand.Params. An entry listed with no parameter names still gets an
            // empty Params list rather than null.
            return new CapabilityDescriptor
            {
                SchemaVersion = "1.0",
                AddinVersion = asmVersion,
                Commands = new List<CapabilityCommand>
                {
                    new CapabilityCommand("agent.batch",
                        "2026.5.0",
                        "run up to 10 sub-commands from ONE send/poll cycle — params.commands is a JSON-STRING array of [{commandId, params}, ...]. Sequential; one failed item does not abort the rest (per-item status/errorCode in results[]). Mark the whole batch as mutating: confirm with the user if ANY item mutates. Don't batch large reads — oversized item data is stripped (dataTruncated hint); re-run those standalone with pagination. Nested batch not allowed.",
                        "commands"),
                    new CapabilityCommand("agent.ping", "2026.5.0", "no-op liveness; returns schema + addin version"),
                    new CapabilityCommand("agent.list_commands", "2026.5.0", "returns this capability descriptor whole; if that fails with content_too_large, call with cursor=0 to get it in pages and follow nextCursor until it is null, joining every page's commands", "cursor?"),
                    new CapabilityCommand("agent.get_skill", "2026.5.0", "returns this add-in build's operating manual as markdown (command catalog + rules), generated from the live descriptor so it can't drift; chunked via the cursor param — follow nextCursor to the end", "cursor?"),
                    new CapabilityCommand("agent.get_session", "2026.5.0", "workbook + principal + gate state; includes a diagnostics block (connected, documentId, documentVersionId, lastRefreshed, functionCount, globalFilterCount) explaining why DR.GET may be 0. isConnected requires BOTH documentId and documentVersionId — a documentId with documentVersionId 0 is a half-loaded file, not a connection. Known carve-out: a connected .csv reports isConnected false, because the underlying predicate excludes CSV"),
                    new CapabilityCommand("agent.cancel_request", "2026.5.0", "cancel an in-flight requestId", "targetRequestId"),
                    new CapabilityCommand("agent.list_sheets", "2026.5.0", "enumerate workbook sheets"),
                    new CapabilityCommand("agent.get_selection", "2026.5.0", "active sheet + selection address + active cell value; also returns the selection grid (values/formulas), row-paginated for large selections — pass cursor/maxCells and follow nextCursor", "cursor?", "maxCells?"),
                    new CapabilityCommand("agent.read_range", "2026.5.0", "values, formulas, addresses + data.sources[] for a range; row-paginated for large ranges — a small range returns in full (nextCursor=null), a large one returns a bounded page + nextCursor; raise the page with maxCells", "sheetName", "cellAddress", "cursor?", "maxCells?"),
                    new CapabilityCommand("agent.list_dynamic_range_schemas", "2026.5.0", "dynamic-range schemas available to place (id, name, fieldCount, fields[]) — call this before create_dynamic_range so you know the required column count. Paginated: returns totalCount/totalPages so you know whether to fetch more, default pageSize=20, max 100 (the whole catalog does not fit the outbox cell). Check error before reading count: a non-null error means the catalog could not be fetched, and count:0 there says nothing about what exists. An empty list WITH error:null and totalCount:0 means the org has no dynamic-range schemas yet, NOT that the feature is unavailable — define one with agent.list_templates + agent.create_dynamic_range_schema, then place it.", "page?", "pageSize?"),
                    new CapabilityCommand("agent.list_dynamic_ranges", "2026.5.0", "dynamic-range INSTANCES already placed in the current workbook (id, name, suppressZeros, hasForecastModule) — distinct from list_dynamic_range_schemas"),
                    new CapabilityCommand("agent.list_functions", "2026.5.0", "function widgets in the org catalog (id, name, dimensionField). Paginated — always returns totalCount/totalPages so you know whether to fetch more pages. Default pageSize=20, max 100. Response is intentionally slim (no fields[]) to stay under Excel's cell-value limit on large catalogs.", "page?", "pageSize?"),
                    new CapabilityCommand("agent.list_metrics", "2026.9.0", "metrics in the org catalog (id, name, tokenName) — call before agent.add_metric_by_id. tokenName is the Excel name a formula uses, e.g. =DR.METRIC.YTD(tokenName, \"[DATE]\", B1): the display name with spaces and other characters Excel does not allow turned into '_'. [DATE] rules: =DR.METRIC takes none (omit the \"[DATE]\" pair for the whole history), one date cell, or DR.RANGE(from,to); the .MTD/.QTD/.YTD/.MTG/.QTG/.YTG/.ROLLINGMONTHS verbs take exactly one date, never DR.RANGE. A \"[DATE]\" pair pointing at an empty cell, DR.INCLUDE or a multi-cell range in [DATE] shows #N/A. Paginated like agent.list_functions (default pageSize=20, max 100). Check error before reading count: a non-null error means the catalog could not be fetched (or metrics are not enabled), and count:0 there says nothing about what exists.", "page?", "pageSize?"),
                    new CapabilityCommand("agent.list_dashboards", "2026.5.0", "dashboards available to publish to (id, name) — call before publish_to_dashboard"),
                    new CapabilityCommand("agent.list_available_tables", "2026.5.0", "DR Excel Tables that ALREADY EXIST and can be placed as-is (id, name, templateId, dimensionField) — call before agent.create_excel_table to resolve a tableId. Scoped to templates you can access; it does NOT depend on the workbook being connected to a filebox. An empty list means the org has no saved DR Excel Tables — to define a new one use agent.list_templates + agent.create_table_definition, do not conclude the workbook needs connecting."),
                    new CapabilityCommand("agent.list_templates", "2026.9.0", "table TEMPLATES — the only field-id source for agent.create_table_definition (a new DR Excel Table) and agent.create_dynamic_range_schema (a new dynamic range). TWO SHAPES. With templateId: that ONE template with fields[] (id/name/type) — the normal path, since agent.list_dynamic_range_schemas gives a templateId. Its fields are paged by cursor? to fit the response cell: a normal template returns all of them with nextCursor null; a very wide one splits — call again with cursor=nextCursor until it is null, and never treat fields[] as complete before that; totalCount = field count. Without templateId: a paginated, SLIM template list (id, name, dataModel, fieldCount, no fields[]); page?/pageSize? default 20, max 100; totalCount = template count. A field's `type` is its type NAME (\"Integer\", \"String\", …), not a number — pass it through verbatim. Hidden fields are omitted from fields[] and fieldCount. A template is the data table, NOT an insertable table: to place an existing one use agent.list_available_tables.", "templateId?", "cursor?", "page?", "pageSize?"),
                    new CapabilityCommand("agent.list_available_filters", "2026.5.0", "global filters you can add to the workbook (id, name, type, fields) — call before agent.add_global_filter to resolve a filterId to place, or agent.set_global_filter to set a value on one already placed. Distinct from agent.list_filters, which lists the filters already applied."),
                    new CapabilityCommand("agent.get_connection_info", "2026.5.0", "workbook name + path, isConnected, filebox id, Talvezo environment host, signed-in user, isLoggedIn. isConnected is the same predicate agent.get_session, agent.disconnect_file and agent.connect_file use — a non-null fileboxId on its own does NOT mean connected"),
                    new CapabilityCommand("agent.list_filebox_options", "2026.5.0", "read-only options for connecting a filebox: fileboxes[] (the filebox/folder tree — id, name, parent, isFolder, useType, plus kinds/reportFormat where filebox types are on (absent = unknown), for picking a parent or an existing filebox) and tagConfigs[] (id, name, type, allowed values, plus valueFormat — \"unix_seconds\" for a DATE tag, meaning agent.connect_file wants a number like 1756598400, not a date string). Call before agent.connect_file. The scenario cycle and planning scenario are NOT parameters and are NOT filled in for you — the server DERIVES them from the tags you send, so a user who names either is asking for a tag. Forecast scenario: BOTH come from the \"Forecast\"/\"Forecast (New)\" tag, whose labelFormat says its label must contain <past>+<future> (e.g. \"4+8\"); the cycle is parsed from that label, and the planning scenario (the \"Forecast Cycle\" tag) is discarded along with it if it does not parse — so send the forecast tag even when only a planning scenario was asked for. Budget scenario: the cycle comes from the \"Budget Cycle\" tag's value, and there is no planning scenario. Actuals: both are just \"Actuals\". Omit the tags and those values stay empty."),
                    new CapabilityCommand("refresh_ribbon", "2026.5.0", "refresh all functions in workbook — also the capstone after a run of filter changes made with refresh:false. refreshed:true = it ran and every DR function and metric loaded. refreshed:false + error, one of: the add-in was busy (NOTHING refreshed — retry); DR functions/metrics failed to load (error names them + the reason, their cells are #N/A unless they keep an earlier value, and it says whether a retry may help); the refresh hit an exception or did not complete (error says so, may name no function, cells not guaranteed #N/A — report it as-is)."),
                    new CapabilityCommand("refresh_selected_cells_ribbon", "2026.5.0", "refresh cells in cellAddress; refreshed + address, or refreshed:false + error as refresh_ribbon (an exception, or a selection refresh that did not complete, is reported as-is)", "sheetName", "cellAddress"),
                    new CapabilityCommand("refresh_table_table_ribbon", "2026.5.0", "refresh table under selection", "sheetName", "cellAddress"),
                    new CapabilityCommand("drilldown_list", "2026.5.0", "drill-down list view; level? metric|raw", "sheetName", "cellAddress", "level?"),
                    new CapabilityCommand("drilldown_by_pivot", "2026.5.0", "drill-down pivot view. Agent mode: rowField required (field to break down by; no picker); targetTemplateId/targetTemplateName optional (default: source); level? metric|raw", "sheetName", "cellAddress", "rowField", "targetTemplateId?", "targetTemplateName?", "level?"),
                    new CapabilityCommand("drilldown_by_pivot_favorites_1", "2026.5.0", "favorite 1", "sheetName", "cellAddress"),
                    new CapabilityCommand("drilldown_by_pivot_favorites_2", "2026.5.0", "favorite 2", "sheetName", "cellAddress"),
                    new CapabilityCommand("drilldown_by_pivot_favorites_3", "2026.5.0", "favorite 3", "sheetName", "cellAddress"),
                    new CapabilityCommand("drilldown_by_pivot_favorites_4", "2026.5.0", "favorite 4", "sheetName", "cellAddress"),
                    new CapabilityCommand("drilldown_by_pivot_favorites_5", "2026.5.0", "favorite 5", "sheetName", "cellAddress"),
                    new CapabilityCommand("add_function_by_id", "2026.5.0", "add Talvezo function widget at active cell; supply functionId (numeric) OR functionName (resolved via org catalog, case-insensitive). Pass registerOnly:true to register the token (defined name) WITHOUT inserting a formula — use before hand-authoring =DR.GET(tokenName, ...) formulas where the token isn't registered yet (they show #NAME? otherwise), then refresh once. Response echoes tokenName + formulaInserted.", "functionId?", "functionName?", "registerOnly?"),
                    new CapabilityCommand("agent.add_metric_by_id", "2026.9.0", "add a Talvezo metric to the workbook by id (from agent.list_metrics): registers its Excel name (tokenName) and writes =DR.METRIC(tokenName) at the active cell, then refreshes. Pass registerOnly:true to register the name WITHOUT inserting a formula, before hand-authoring =DR.METRIC.YTD(tokenName, \"[DATE]\", ...) cells. Check added before anything else: added:false means nothing changed, with refusal (name_taken, not_found, metrics_disabled, catalog_unavailable, invalid_name, write_rejected) and error explaining why — name_taken means the workbook already uses that name for a function, another metric or an Excel name, and is not fixed by retrying.", "metricId", "registerOnly?"),
                    new CapabilityCommand("agent.create_dynamic_range_schema", "2026.9.0", "DEFINE a new dynamic range on the server (the headless ribbon Add New + Select fields). Resolve templateId + field ids via agent.list_templates; ids that template does not offer are rejected before anything is created. fieldIds = comma-separated positive ids, in column order. It only creates the definition: place it with create_dynamic_range by the returned dynamicRangeId (NOT the name, which need not be unique), sizing listRange to the returned fieldCount. On a failure check createStatus: \"rejected\" = nothing created, change the request; \"unknown\" = the response was lost and a definition MAY exist — call agent.list_dynamic_range_schemas first, or you create a duplicate that cannot be deleted from here. FILTERS on category fields (e.g. Cost Center = Sales) ARE supported: filters? is a JSON-STRING array (like batch's commands), one object per field, e.g. \"[{\\\"field\\\":\\\"Cost Center\\\",\\\"values\\\":[\\\"Sales\\\"]}]\"; keys: field or fieldId (name case-insensitive; need not be in fieldIds), values (strings to keep, spelled as in the data), isExcluded (true = every row EXCEPT them), overrideGlobalFilter (true = wins over a workbook global filter); both flags default false. One filter per field; unknown keys/fields and date or true/false fields are rejected before anything is created. A value NOT in the data is NOT rejected: it matches no rows — confirm exact values with the user, and check the spelling if the placed range is empty. No filters = every row. The result echoes the stored filters — tell the user what the range is filtered on.", "name", "templateId", "fieldIds", "filters?"),
                    new CapabilityCommand("create_dynamic_range", "2026.5.0", "PLACE an existing dynamic-range schema in the workbook — despite the name it does NOT define one: get an id from agent.list_dynamic_range_schemas, or define one first with agent.create_dynamic_range_schema. Pass the schema id (or name — prefer the id, names are not unique) + an Excel listRange whose column count equals the schema's fieldCount. ASK THE USER WHETHER THEY WANT A FORMULA AREA, and recommend one: listRange alone places only the row labels; the formula area puts numbers beside them, usually one column per period (e.g. 12 months or 4 quarters). For it pass formulaRange + formulaFunctionId (or formulaFunctionName, from agent.list_functions) + formulaDimensionField (the function's dimension, e.g. Period) + formulaDimensionValues (comma-separated, one value per formulaRange column). Hard errors: formulaRange must start at row 2 or lower (the add-in writes the period headers in the row ABOVE it, and each formula references its header with a mixed ref, so editing a header updates that column); exactly one value per formulaRange column; formulaRange, formulaFunction* and formulaDimension* go together. Only row 1 of formulaRange is written; refresh drags it down. Typical: listRange=A2:A21, formulaRange=B2:M21 with 12 months, headers in B1:M1.", "dynamicRangeId?", "dynamicRangeName?", "listRange", "formulaRange?", "formulaFunctionId?", "formulaDimensionField?", "formulaDimensionValues?"),
                    new CapabilityCommand("publish_to_dashboard", "2026.5.0", "publish range to dashboard", "rangeAddress", "dashboardId?", "dashboardName?", "widgetName?"),
                    new CapabilityCommand("agent.create_excel_table", "2026.5.0", "place an EXISTING DR Excel Table (table + fields) into the workbook headlessly — it does NOT define a new table; to create one use agent.create_table_definition. param tableId is the numeric server table id from agent.list_available_tables. Placement: pass BOTH sheetName and cellAddress to choose the anchor, or cellAddress alone for the active sheet, or NEITHER for a fresh 'Table' sheet — sheetName without cellAddress is rejected (no anchor, the table could overwrite existing cells). Unknown/large/empty table, or a render that draws nothing → created:false with an error (check the created flag, not just absence of an errorCode). Runs a data fetch (can take a while).", "tableId", "sheetName?", "cellAddress?"),
                    new CapabilityCommand("agent.create_table_definition", "2026.9.0", "DEFINE a new Talvezo DR Excel Table on the server and place it in the workbook — the headless equivalent of the ribbon Add Table flow. Resolve templateId + field ids via agent.list_templates first. fieldIds/valueFieldIds are comma-separated positive ids; every valueFieldId and the dimensionFieldId must also appear in fieldIds. dimensionFieldId and valueFieldIds go together (a dimension table aggregates value fields, aggregator SUM). Placement params behave exactly as in agent.create_excel_table. Response carries definitionCreated (server-side create) separately from created (drawn into the sheet): a definition can be created and still draw nothing when it returns no rows — do NOT retry the create in that case. Runs a create plus a data fetch (can take a while).", "name", "templateId", "fieldIds", "valueFieldIds?", "dimensionFieldId?", "sheetName?", "cellAddress?"),
                    new CapabilityCommand("agent.remove_excel_table", "2026.5.0", "remove a DR Excel Table widget from the workbook by id (from agent.list_functions/list_available_tables) and refresh.", "tableId"),
                    new CapabilityCommand("agent.refresh_excel_table", "2026.5.0", "re-fetch a DR Excel Table from the server and refresh it in the workbook by id (the edit/refresh path). Unknown/not-in-workbook id → refreshed:false with an error (check the refreshed flag). Runs a data fetch (can take a while).", "tableId"),
                    new CapabilityCommand("agent.get_reference_date", "2026.5.0", "read the workbook's current reference date — returns isSet + referenceDate (yyyy-MM-dd or null). Read-only."),
                    new CapabilityCommand("agent.clear_reference_date", "2026.5.0", "drop the workbook's current reference date and refresh so tables/functions re-evaluate. A workbook connected to a filebox that carries a date tag falls BACK to that tag's date instead of to no date — the value connect/submit/tag-change install. It never INSTALLS a date where there was none: a workbook with no reference date is left alone. Read the outcome off the response, do not assume it: cleared says whether the workbook has NO reference date now; referenceDate is the effective date (yyyy-MM-dd) or null; source is none or date_tag; changed says whether anything was written. changed:false means the workbook was already in that state and no refresh ran — not a failure. Once changed:true, do NOT re-run this command on a refresh error: the write already landed and error only reports the refresh. On failure cleared and changed are both false with an error and source:unknown. Runs a full refresh (can take minutes)."),
                    new CapabilityCommand("agent.set_reference_date", "2026.5.0", "set the model's reference date and refresh so tables/functions re-evaluate for that period. Writes dr_date_picker (and the derived dr_reference_date) — this command is how the date changes; never write the DR_DATE_PICKER or DR_REFERENCE_DATE names yourself (names.add/delete, or pointing either at a cell), or the add-in can stop reading them as a date. param date is date-only, exactly yyyy-MM-dd (e.g. 2026-08-31, within 1900-2100) — date-time and non-zero-padded forms are rejected. If the user's date could be read two ways (both numbers 12 or lower, e.g. 08/01/2025), ask which they mean before calling — the wire format is unambiguous but their phrasing is not. Runs a full refresh (can take minutes). Returns set + refreshed booleans.", "date"),
                    new CapabilityCommand("agent.set_global_filter", "2026.5.0", "set the selected values of a global filter ALREADY in this workbook, and refresh. params: filterId (from agent.list_filters) + values (a JSON-STRING array of strings, e.g. [\"Q1\",\"Q2\"]); blank values are dropped and the drawn control cells stay. A filter not in the workbook is rejected — place it with agent.add_global_filter first. Unknown id, not-in-workbook or a busy add-in → applied:false with an error; refreshed:true does not guarantee every phase succeeded. Optional refresh (default true): refresh:false applies and SAVES the selection (control and dr_control updated) but skips the recalculation — for N changes, run one refresh_ribbon at the end instead of N refreshes. refreshed:false + hint = the refresh was SKIPPED (change stored, not recalculated); refreshed:false + error = the refresh RAN and did not complete, values may be stale.", "filterId", "values", "refresh?"),
                    new CapabilityCommand("agent.list_filters", "2026.5.0", "list the global filters currently applied in the workbook (id, name, selectedValues) — read-only"),
                    new CapabilityCommand("agent.clear_filters", "2026.5.0", "clear all global filter selections and refresh. Optional refresh (default true): refresh:false clears them without recalculating (same stored state) — run one refresh_ribbon when the batch of filter changes is done. refreshed:false + hint = the refresh was SKIPPED (change stored, not recalculated); refreshed:false + error = the refresh RAN and did not complete, values may be stale.", "refresh?"),
                    new CapabilityCommand("agent.remove_filter", "2026.5.0", "remove ONE applied global filter (filterId from agent.list_filters) from the workbook and refresh; clear_filters resets ALL selections instead. Optional refresh (default true): refresh:false removes it without recalculating (same stored state) — run one refresh_ribbon when the batch of filter changes is done. refreshed:false + hint = the refresh was SKIPPED (change stored, not recalculated); refreshed:false + error = the refresh RAN and did not complete, values may be stale.", "filterId", "refresh?"),
                    new CapabilityCommand("agent.add_global_filter", "2026.5.0", "add a global filter (filterId from agent.list_available_filters) to the workbook AND draw its control cells at the active cell (choose it with agent.select_range first), then refresh; agent.set_global_filter only sets a value on a placed one. Returns added + refreshed. Optional refresh (default true): refresh:false stores, draws and registers it without recalculating — placing N filters costs one refresh_ribbon at the end. refreshed:false + hint = the refresh was SKIPPED (change stored, not recalculated); refreshed:false + error = the refresh RAN and did not complete, values may be stale.", "filterId", "refresh?"),
                    new CapabilityCommand("agent.create_global_filter", "2026.9.0", "DEFINE a new global filter on the server and place it in the workbook — for a filter that does not exist yet (agent.add_global_filter only attaches an existing one). Resolve fieldIds via agent.list_templates and let the USER pick the field; the type is derived from the fields, never passed. fieldIds = comma-separated positive ids, all of one type (mixed types are rejected, naming the ids). values? = JSON-STRING array of pre-selected values, e.g. [\"Q1\",\"Q2\"]; omit for none. injectOnly? / isExcluded? default false. Drawn at the active cell (agent.select_range first). Returns created (server define), filterId, filterName, placed (drawn) and refreshed: created:true with an error means the filter EXISTS — fix the reported problem, do NOT call again or you define a duplicate. A missing modify_db_filter permission is reported as such. Optional refresh (default true): refresh:false creates, places and draws it without recalculating — creating N filters costs one refresh_ribbon at the end. refreshed:false + hint = the refresh was SKIPPED (change stored, not recalculated); refreshed:false + error = the refresh RAN and did not complete, values may be stale.", "name", "fieldIds", "values?", "injectOnly?", "isExcluded?", "refresh?"),
                    new CapabilityCommand("agent.connect_file", "2026.5.0", "connect the workbook to Talvezo headlessly (no picker). existingFileboxId 0/absent creates a NEW filebox (optional parent folder id + tags); >0 uploads into an EXISTING one (from agent.list_filebox_options). tags? = JSON array [{name,value,label?}]: name matches a tagConfigs entry from agent.list_filebox_options, case-insensitive (the tag schema is fetched for you, pass only VALUES); a DATE tag takes a POSITIVE UNIX TIMESTAMP IN SECONDS (e.g. 1756598400), never a date string like 2026-08-31, rounded by the server to the tag period; unknown names and bad date values are bad_request. Tags are validated on both branches. scenario must be spelled exactly Forecast, Budget or Actuals: it selects the derivation, and anything else (or none) silently leaves the scenario cycle and planning scenario empty. Those two are DERIVED from the tags, never passed (see agent.list_filebox_options for which tag drives which). A \"Forecast\"/\"Forecast (New)\" tag REQUIRES a label containing <past>+<future> (e.g. \"4+8\" or \"4+8 (2026)\"): the cycle is parsed from the label, while the value is still the period — on the DATE-typed \"Forecast (New)\" send epoch seconds as the value AND the cycle as the label; without such a label it is bad_request. You do the epoch conversion, so a day/month swap lands silently here — if the user's date could be read two ways (both numbers 12 or lower, e.g. 08/01/2025), ask which they mean before converting. Passwords are NOT accepted — connect a password-protected filebox manually. Success returns fileboxId. On failure read failure (NoFileOpen / NoLocalFile / SaveFailed / UploadRejected / Failed), error, httpStatus, serverError and serverErrorCode; fileboxId is ALSO returned when the server named the filebox it created despite refusing to confirm it — do not create another. identityRestoreFailed:true: the workbook may carry the failed attempt's identity, verify with agent.get_connection_info first. retrySafe:false: the filebox may exist — check agent.get_connection_info and agent.list_filebox_options, never retry blind.", "documentName", "existingFileboxId?", "parent?", "scenario?", "useType?", "tags?"),
                    new CapabilityCommand("connect_file", "2026.5.0", "connect workbook to Talvezo"),
                    new CapabilityCommand("agent.disconnect_file", "2026.5.0", "disconnect the workbook from its filebox (removes the DR link, saves, re-inits). Not connected → disconnected:false with an error. Mutating — confirm with the user first."),
                    new CapabilityCommand("agent.submit", "2026.5.0", "submit the connected workbook to its filebox headlessly (pushes the current values/tags). Optional status = final or draft sets the file-status tag (like the ribbon Submit Final/Draft); omit for no status change. Not connected → submitted:false with an error (connect first via agent.connect_file). Location-based submit is not supported over the bridge.", "status?"),
                    new CapabilityCommand("submit", "2026.5.0", "submit workbook"),
                    new CapabilityCommand("agent.activate_sheet", "2026.5.0", "activate a sheet by name", "sheetName"),
                    new CapabilityCommand("agent.select_range", "2026.5.0", "select a range on a sheet", "sheetName", "cellAddress"),
                    new CapabilityCommand("agent.evaluate_drget", "2026.5.0", "evaluate =DR.GET(functionName,fieldName,rowMember[,dimField,dimValue]) and return the resolved value. Requires the function widget to be placed in the workbook (use add_function_by_id first if not). If data is not yet cached a targeted server fetch is performed automatically — no prior refresh needed. Returns {value, error, formula, dataNotLoaded} — error is null on success. For a METRIC cell (=DR.METRIC…) name the cell instead: sheetName + cellAddress and no functionName. It returns the cell's value, or its Excel error with the reason (errorCode, e.g. METRIC_NOT_FOUND, when the metric has one); a cell that does not call a metric is refused.", "functionName?", "fieldName?", "rowMember?", "dimField?", "dimValue?", "sheetName?", "cellAddress?"),
                    new CapabilityCommand("agent.evaluate_drmetric", "2026.11.0", "evaluate ONE DR.METRIC call by its parameters, writing no cell (works on a protected sheet; the metric need not be in the workbook): metricId or metricName (tokenName); timeFrame point_in_time (default)|MTD|QTD|YTD|ROLLINGMONTHS|MTG|QTG|YTG; date (yyyy-MM-dd) or dateFrom+dateTo (point_in_time only); scenario; conditions = JSON-STRING object {dimension: value}. Equals that cell after a refresh. Check error first: non-null = no value (errorCode = the cell's error class), never 0; noData:true is a real 0. formula = the cell formula, to offer inserting it.", "metricId?", "metricName?", "timeFrame?", "date?", "dateFrom?", "dateTo?", "scenario?", "conditions?"),
                }
            };
        }
    }

    /// <summary>
    /// One page of the capability descriptor (agent.list_commands, paginated).
    /// Extends CapabilityDescriptor so each page carries schemaVersion/addinVersion
    /// while cursor/nextCursor/totalPages drive the client loop. Clients terminate
    /// on nextCursor, not totalPages.
    /// </summary>
    public class CapabilityDescriptorPage : CapabilityDescriptor
    {
        /// <summary>This page's 0-based start index into the command list.</summary>
        [JsonProperty("cursor")]
        public int Cursor { get; set; }

        /// <summary>Next page's cursor, or null/absent when this is the last page.</summary>
        [JsonProperty("nextCursor")]
        public int? NextCursor { get; set; }

        /// <summary>Total page count, for progress.</summary>
        [JsonProperty("totalPages")]
        public int TotalPages { get; set; }
    }

    /// <summary>
    /// One entry in a capability list: an id that callers match exactly, the minimum add-in version
    /// that supports it, a description shown to the agent, and the names of the parameters it
    /// reads. Instances come either from the four-argument constructor, as in BuildDefault, or from
    /// the JSON deserializer through the parameterless constructor.
    /// </summary>
    public class CapabilityCommand
    {
        /// <summary>
        /// Serialized as "id". IsKnown and MinAddinVersionFor compare this value ordinally and
        /// case-sensitively, so its exact spelling, including any "agent." prefix, is what callers
        /// must send.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Kept as an opaque string. The code shown here only stores it and returns it through
        /// MinAddinVersionFor, and never parses or compares it as a version.
        /// </summary>
        [JsonProperty("minAddinVersion")]
        public string MinAddinVersion { get; set; }

        /// <summary>
        /// Serialized as "description". It is free text addressed to the agent, holding usage rules
        /// that are not enforced anywhere in the code shown here.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Argument names this command reads from its params object — each value is
        /// what the caller passes under that name. A trailing "?" marks an optional
        /// argument (e.g. "cursor?"); no "?" means required.
        /// </summary>
        [JsonProperty("params")]
        public List<string> Params { get; set; }

        /// <summary>
        /// Gives the JSON deserializer a constructor that sets nothing. A command read from JSON
        /// that has no "params" key therefore keeps Params as null, unlike commands built with the
        /// other constructor, where Params is always a list.
        /// </summary>
        public CapabilityCommand() { }

        /// <summary>
        /// paramNames are the argument names the command's data object reads, each
        /// suffixed "?" when optional (e.g. cursor?, sheetName, cellAddress).
        /// </summary>
        public CapabilityCommand(string id, string minVersion, string description, params string[] paramNames)
        {
            // The id is stored as passed, with no trimming or case change, so the string literal
            // in BuildDefault is exactly what lookups must match.
            Id = id;
            // The version string is stored unvalidated. A malformed value would only surface to
            // whoever reads MinAddinVersion.
            MinAddinVersion = minVersion;
            // The description is stored as passed and goes into the JSON output unchanged.
            Description = description;
            // When no parameter names are given, C# passes an empty array, which yields an empty
            // list. The "?? new List" branch covers an explicit null array, so Params is never
            // null on this path. ToList copies the names into a new list, so changes made later to
            // the caller's array do not reach Params.
            Params = paramNames?.ToList() ?? new List<string>();
        }
    }
}
