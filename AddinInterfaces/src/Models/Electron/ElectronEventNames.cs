/*
 * Defines the string message names used with the Electron side, grouped into two Read classes and
 * one Write class. Read values are camelCase, while most write values are snake_case, with
 * exceptions such as createWidget and openSettings. No value repeats within or across the three
 * classes, but several constant names differ from their values, so search by value when tracing a
 * message. Every member is const, so its value is compiled into each referencing assembly.
 */
namespace AddinInterfaces.Models.Electron
{
    /// <summary>
    /// This class is separate from ElectronRead, although its values use the same camelCase form.
    /// </summary>
    public static class ElectronAppCloseRead
    {
        public const string TAGS_CHANGED = "tagsChanged";
        public const string UPDATE_STATE = "updateState";
        /// <summary>
        /// sendRefresh is a prefix of ElectronRead.RESULT_REFRESH_DONTSHOW's value,
        /// sendRefreshDontShow, so only a whole-string match separates them.
        /// </summary>
        public const string RESULT_REFRESH = "sendRefresh";
    }

    /// <summary>
    /// Several names here do not echo their values, among them DATE_PICKER_READ,
    /// DATE_PICKER_READ_CONNECT, RESULT_NEW_VERSION and RESULT_IMPORT_WIDGET, so look up senders
    /// and handlers by value.
    /// </summary>
    public static class ElectronRead
    {
        public const string WIDGET_ID = "widgetId";
        public const string CONNECTED_FILEBOX_PARAMS = "connectedFileboxParams";
        /// <summary>
        /// connectedFilebox is a prefix of CONNECTED_FILEBOX_PARAMS's value, so prefix matching
        /// would confuse the two.
        /// </summary>
        public const string CONNECTED_FILEBOX = "connectedFilebox";
        public const string SELECT_FUNCTION = "selectFunction";
        public const string EDIT_FUNCTION = "editFunction";
        public const string DELETE_FUNCTION = "deleteFunction";
        public const string SELECT_TABLE = "selectTable";
        public const string UNSELECT_FUNCTION = "unselectFunction";
        public const string UNSELECT_TABLE = "unselectTable";
        public const string EDIT_TABLE = "editTable";
        public const string EXPORT_TABLE = "exportTable";
        public const string DELETE_TABLE = "deleteTable";
        public const string ADD_GLOBAL_FILTER = "addGlobalFilter";
        public const string DELETE_GLOBAL_FILTER = "deleteGlobalFilter";
        public const string REMOVE_GLOBAL_FILTER = "removeGlobalFilter";
        public const string ADD_EDIT_DYNAMIC_RANGE = "addEditDynamicRange";
        public const string DATE_PICKER_READ = "datePickerResult";
        public const string SUBMIT_SCAN_ANYWAY = "submitScanAnyway";
        public const string SUBMIT_SCAN_CANCEL = "submitScanCancel";
        public const string CONFIRMATION_DIALOG_OPENED = "confirmationDialogOpened";
        public const string CONFIRMATION_DIALOG_UNAVAILABLE = "confirmationDialogUnavailable";
        public const string JS_MIGRATION_SWITCH_NOW = "jsMigrationSwitchNow";
        public const string JS_MIGRATION_SWITCH_LATER = "jsMigrationSwitchLater";
        public const string JS_MIGRATION_INVITE_UNAVAILABLE = "jsMigrationInviteUnavailable";
        public const string AGENT_ANNOUNCEMENT_SHOWN = "agentAnnouncementShown";
        public const string AGENT_ANNOUNCEMENT_UNAVAILABLE = "agentAnnouncementUnavailable";
        public const string DATE_PICKER_READ_CONNECT = "connectRefDate";
        public const string EXPORT_REPORT_BUILDER = "exportReportBuilder";
        public const string REMOVE_REPORT_BUILDER = "removeReportBuilder";
        public const string EXPORT_BUDGET_BUILDER = "exportBudgetBuilder";
        public const string REMOVE_BUDGET_BUILDER = "removeBudgetBuilder";
        public const string RESULT_INVITE_USER = "resultInviteUser";
        public const string RESULT_NEW_VERSION = "downloadNewVersion";
        public const string RESULT_REFRESH_DONTSHOW = "sendRefreshDontShow";
        public const string RESULT_BUILDED_FORMULA = "sendBuildedFormula";
        public const string RESULT_AI_TABLE_TO_NEW_TAB = "aiTableToNewTab";
        public const string OPEN_DEFAULT_EMAIL_APP = "openDefaultEmailApp";
        public const string EMBED_RANGE_IN_DASHBOARD = "embedRangeInDashboard";
        public const string MANAGE_EMBEDDED_RANGES = "manageEmbeddedRanges";
        public const string RESULT_IMPORT_WIDGET = "importWidget";
        public const string REMINDER_EMBEDDED_RANGE = "reminderEmbeddedRange";
        public const string WELCOME_EMBEDDED_RANGE = "welcomeEmbeddedRange";
        public const string EMBED_RANGE_FAILURE = "embedRangeFailure";
        public const string EMBED_RANGE_SUCCESS = "embedRangeSuccess";
        public const string FORECAST_MODULE_DESIGN = "forecastModuleDesign";
        /// <summary>
        /// addUnifiedFilter is a prefix of the next value, addUnifiedFilterWithoutText, so compare
        /// whole strings.
        /// </summary>
        public const string ADD_UNIFIED_FILTER = "addUnifiedFilter";
        public const string ADD_UNIFIED_FILTER_WITHOUT_TEXT = "addUnifiedFilterWithoutText";
        public const string REMOVE_UNIFIED_FILTER = "removeUnifiedFilter";
        public const string REORDER_UNIFIED_FILTER = "reorderUnifiedFilter";
        public const string UPDATE_FILTER_VALUES = "updateFilterValues";
        public const string FX_RESULT = "fxResult";
    }

    /// <summary>
    /// Most values here are snake_case and begin with open_ or manage_, but bare words such as
    /// logout, connect and quit sit among them. Names such as LOGOFF_CHILD_ORGANIZATION,
    /// CONNECT_UUID, CONNECT_SYNC, SETTINGS and MAPPINGS do not echo their values.
    /// </summary>
    public static class ElectronWrite
    {
        /// <summary>
        /// logout is a suffix of weblogout, the value of LOGOFF_CHILD_ORGANIZATION, so an EndsWith
        /// or Contains check would match both.
        /// </summary>
        public const string LOGOUT = "logout";
        public const string CREATE_WIDGET = "createWidget";
        public const string GLOBAL_FILTERS = "globalFilters";
        public const string FILE_INFO = "fileInfo";
        public const string SHOW_LOGIN = "showLogin";
        public const string OPEN_SWITCH_ORGANIZATION = "open_switch_organization";
        public const string LOGOFF_CHILD_ORGANIZATION = "weblogout";
        public const string CONNECT_UUID = "get_connect_params";
        /// <summary>
        /// connect is a bare word that several other values contain, such as get_connect_params and
        /// open_refresh_connect, so a Contains check would match them too.
        /// </summary>
        public const string CONNECT_SYNC = "connect";
        public const string GRAPHICAL_DRILL_DOWN = "graphicalDrillDown";
        public const string COMPARATIVE_ANALYSIS = "comparativeAnalysis";
        /// <summary>
        /// SETTINGS sends openSettings, which is camelCase unlike the open_ values around it, so a
        /// search for open_settings finds nothing.
        /// </summary>
        public const string SETTINGS = "openSettings";
        public const string LIVE_CHART = "liveChart";
        public const string INSIGHTS = "insights";
        public const string MAPPINGS = "list_of_mappings";
        public const string OPEN_FORMULA_DATA_EXPLORER = "open_formula_data_explorer";
        public const string QUIT = "quit";
        public const string MANAGE_FUNCTIONS = "manage_functions";
        public const string MANAGE_TABLES = "manage_tables";
        public const string DYNAMIC_RANGE_ADD_EDIT = "dynamic_range_add_edit";
        public const string DATE_PICKER_OPEN = "open_date_picker";
        public const string OPEN_SUBMIT_SCAN_CONFIRMATION = "open_submit_scan_confirmation";
        public const string OPEN_CONFIRMATION_DIALOG = "open_confirmation_dialog";
        public const string OPEN_JS_MIGRATION_INVITE = "open_js_migration_invite";
        public const string OPEN_AGENT_ANNOUNCEMENT = "open_agent_announcement";
        public const string OPEN_SCAN_PROGRESS = "open_scan_progress";
        public const string MANAGE_REPORT_BUILDER = "manage_report_builder";
        public const string MANAGE_BUDGET_BUILDER = "manage_budget_builder";
        public const string INVITE_USER = "invite_user";
        public const string OPEN_GET_DATA_FIRST_SCREEN = "open_get_data_first_screen";
        /// <summary>
        /// The value carries an excel_connect_ segment that the constant name leaves out.
        /// </summary>
        public const string OPEN_FORMULA_BUILDER = "open_excel_connect_formula_builder";
        public const string OPEN_NEW_VERSION = "open_new_version";
        public const string OPEN_REFRESH_CONNECT = "open_refresh_connect";
        public const string OPEN_SYNC_CONNECT = "open_sync_connect";
        public const string OPEN_GIFT_MODAL = "open_gift_modal";
        /// <summary>
        /// The word order differs: OPEN_LOOKUPS_CONNECT holds open_connect_lookups.
        /// </summary>
        public const string OPEN_LOOKUPS_CONNECT = "open_connect_lookups";
        public const string OPEN_EMBED_RANGE_IN_DASHBOARD = "open_embed_range_in_dashboard";
        public const string OPEN_MANAGE_EMBEDDED_RANGES = "open_manage_embedded_ranges";
        public const string OPEN_IMPORT_WIDGET = "open_import_widget";
        public const string OPEN_REMINDER_NEW_EMBEDDED_RANGE = "open_reminder_new_embedded_range";
        public const string OPEN_EMBEDDED_RANGE_GO_TO_DASHBOARD = "open_embedded_range_go_to_dashboard";
        public const string OPEN_WELCOME_NEW_EMBEDDED_RANGE = "open_welcome_new_embedded_range";
        public const string OPEN_EMBED_RANGE_FAILURE = "open_embed_range_failure";
        public const string OPEN_EMBED_RANGE_SUCCESS = "open_embed_range_success";
        public const string OPEN_FORECAST_MODULE_DESIGN = "open_forecast_module_design";
        public const string OPEN_UNIFIED_FILTERS = "open_unified_filters";
        public const string AI_EXPLAIN = "ai_explain";
        public const string AI_VARIANCE_ANALYSIS = "ai_variance_analysis";
        public const string OPEN_FILTER_VALUES = "open_filter_values";
        public const string OPEN_FUNCTIONS_MANAGEMENT = "open_functions_management";
        public const string FX_CONVERSION = "fx_conversion";
    }
}
