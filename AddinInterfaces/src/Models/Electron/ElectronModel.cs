/*
 * Defines serializable messages whose data-member names fix the JSON-style keys the receiving side
 * reads. Every message derives from ElectronModel, so each one carries the command guid, a sender
 * tag, an optional file path, an optional version id and an optional flow session id, and each
 * subclass adds the fields for its own dialog or view. Document context comes from
 * ManagedFileServerData in the constructors. The base constructor copies only the version id,
 * while VersionOrGuidModel picks either the path or the version. HistoryModel and DataMapperModel
 * also add the document id. Callers build a message through a constructor, then set its remaining
 * properties before it is serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron
{
    /// <summary>
    /// Base for every message here, so addinGuid, from, filePath, versionId and flow_session_id
    /// appear in each subclass's payload alongside its own keys.
    /// </summary>
    [DataContract]
    public class ElectronModel
    {
        /// <summary>
        /// Leaves CommandGuid null; because its setter is private, only this class's constructors
        /// can assign it.
        /// </summary>
        public ElectronModel()
        {
        }

        public ElectronModel(string guid)
        {
            CommandGuid = guid;
        }

        /// <summary>
        /// Copies only DocumentVersionId from serverData; a null serverData leaves VersionId null,
        /// and FilePath is never filled here, unlike in VersionOrGuidModel.
        /// </summary>
        public ElectronModel(string guid, ManagedFileServerData serverData)
        {
            CommandGuid = guid;
            if (serverData != null)
            {
                VersionId = serverData.DocumentVersionId;
            }
        }

        /// <summary>
        /// Same result as the parameterless constructor: CommandGuid, FilePath and VersionId stay
        /// null and From is "addin".
        /// </summary>
        public static ElectronModel CreateDefault()
        {
            return new ElectronModel();
        }

        [DataMember(Name = "addinGuid")]
        public string CommandGuid { get; private set; }

        /// <summary>
        /// Every instance starts as "addin" unless a caller overwrites it.
        /// </summary>
        [DataMember(Name = "from")]
        public string From { get; set; } = "addin";

        [DataMember(Name = "filePath")]
        public string FilePath { get; set; }

        [DataMember(Name = "versionId")]
        public int? VersionId { get; set; }

        /// <summary>
        /// EmitDefaultValue = false drops the key when the value is null instead of writing
        /// flow_session_id as null.
        /// </summary>
        [DataMember(Name = "flow_session_id", EmitDefaultValue = false)]
        public string FlowSessionId { get; set; }
    }

    /// <summary>
    /// Adds a free-form string payload; its parameterless constructor leaves CommandGuid null.
    /// </summary>
    [DataContract]
    public class ElectronModelWithPayload : ElectronModel
    {
        public ElectronModelWithPayload()
        {
        }

        public ElectronModelWithPayload(string guid) : base(guid)
        {
        }

        [DataMember(Name = "payload")]
        public string Payload { get; set; }
    }

    [DataContract]
    public class ConfirmationDialogModel : ElectronModel
    {
        public ConfirmationDialogModel(string guid) : base(guid) { }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "question")]
        public string Question { get; set; }

        [DataMember(Name = "buttonText")]
        public string ButtonText { get; set; }

        [DataMember(Name = "confirmUrl")]
        public string ConfirmUrl { get; set; }
    }

    [DataContract]
    public class JsMigrationInviteModel : ElectronModel
    {
        public JsMigrationInviteModel(string guid) : base(guid) { }
    }

    [DataContract]
    public class AgentAnnouncementModel : ElectronModel
    {
        public AgentAnnouncementModel(string guid) : base(guid) { }
    }

    [DataContract]
    public class SubmitScanConfirmationModel : ElectronModel
    {
        public SubmitScanConfirmationModel(string guid) : base(guid) { }

        [DataMember(Name = "templateId")]
        public string TemplateId { get; set; }

        /// <summary>
        /// Progress and Tables start at 0 and are written even when unset, while Scanned and Total
        /// stay null until assigned.
        /// </summary>
        [DataMember(Name = "progress")]
        public int Progress { get; set; } = 0;

        [DataMember(Name = "tables")]
        public int Tables { get; set; } = 0;

        [DataMember(Name = "scanned")]
        public int? Scanned { get; set; }

        [DataMember(Name = "total")]
        public int? Total { get; set; }

        [DataMember(Name = "viewDetailsUrl")]
        public string ViewDetailsUrl { get; set; }
    }

    [DataContract]
    public class ScanProgressModel : ElectronModel
    {
        public ScanProgressModel(string guid) : base(guid) { }

        /// <summary>
        /// Per-table progress entries; null unless a caller assigns a list.
        /// </summary>
        [DataMember(Name = "tables")]
        public List<ScanProgressTable> Tables { get; set; }

        [DataMember(Name = "viewDetailsUrl")]
        public string ViewDetailsUrl { get; set; }
    }

    [DataContract]
    public class ScanProgressTable
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "progress")]
        public int Progress { get; set; }
    }

    [DataContract]
    public class DatePickerModel : ElectronModel
    {
        /// <summary>
        /// Only the date and format come in through the constructor; ShouldShowAddCheckBox must be
        /// set afterwards if it is needed.
        /// </summary>
        public DatePickerModel(string guid, long? currentDate, string format) : base(guid)
        {
            CurrentDate = currentDate;
            Format = format;
        }

        [DataMember(Name = "format")]
        public string Format { get; set; }

        [DataMember(Name = "currentDate")]
        public long? CurrentDate { get; set; }

        [DataMember(Name = "shouldShowAddCheckBox")]
        public bool ShouldShowAddCheckBox { get; set; } = false;
    }

    /// <summary>
    /// Uses the parameterless base constructor, so CommandGuid is null and only the organization
    /// flag and user id carry data.
    /// </summary>
    [DataContract]
    public class IsConnectedToChildModel : ElectronModel
    {
        public IsConnectedToChildModel()
        {
        }

        [DataMember(Name = "isConnectedToChildOrganization")]
        public bool IsConnectedToChildOrganization { get; set; }

        [DataMember(Name = "userId")]
        public int UserId { get; set; }
    }

    [DataContract]
    public class ManageFunctionsModel : ElectronModel
    {
        public ManageFunctionsModel(string guid) : base(guid) { }

        [DataMember(Name = "usedFunctions")]
        public List<int> UsedFunctions { get; set; }

        [DataMember(Name = "functionId")]
        public int? FunctionId { get; set; }
    }

    [DataContract]
    public class FxConversionModel : ElectronModel
    {
        public FxConversionModel(string guid) : base(guid) { }

        [DataMember(Name = "currentCurrencyCode")]
        public string CurrentCurrencyCode { get; set; }

        // all functions used in the selected range
        [DataMember(Name = "function_ids")]
        public List<int> FunctionIds { get; set; }
    }

    [DataContract]
    public class ManageTablesModel : ElectronModel
    {
        public ManageTablesModel(string guid) : base(guid) { }

        [DataMember(Name = "usedTables")]
        public List<int> UsedTables { get; set; }

        [DataMember(Name = "tableId")]
        public int? TableId { get; set; }

        [DataMember(Name = "globalFilters")]
        public object GlobalFilters { get; set; }

        /// <summary>
        /// LiveGraph.DatePickerValue is written under this same key, so both messages send the
        /// frame date under one name.
        /// </summary>
        [DataMember(Name = "frame_date_filter_reference_date")]
        public long? FrameDateFilterReferenceDate { get; set; }

        /// <summary>
        /// Signals the JS side that the dashboard frame date
        /// comes from a dr_date_tag_table_filter and therefore has no reference date.
        /// </summary>
        [DataMember(Name = "dr_date_tag_table_filter")]
        public bool HasDateTagTableFilter { get; set; }
    }

    [DataContract]
    public class ManageDynamicRange : ElectronModel
    {
        public ManageDynamicRange(string guid) : base(guid) { }

        [DataMember(Name = "dynamicRangeName")]
        public string DynamicRangeName { get; set; }

        [DataMember(Name = "tableId")]
        public int? TableId { get; set; }

        [DataMember(Name = "templateId")]
        public int? TemplateId { get; set; } // for new drs without table id

        [DataMember(Name = "numberOfColumns")]
        public int ColNumber { get; set; }

        [DataMember(Name = "referenceDate")]
        public long? ReferenceDate { get; set; }

        /// <summary>
        /// Returns false when ReferenceDate is null, so a serializer that honours the
        /// ShouldSerialize{Property} convention leaves referenceDate out instead of writing null.
        /// </summary>
        public bool ShouldSerializeReferenceDate()
        {
            return ReferenceDate != null;
        }
    }

    [DataContract]
    public class ManageReportsModel : ElectronModel
    {
        public ManageReportsModel(string guid) : base(guid)
        {
        }

        /// <summary>
        /// Starts as an empty list, so it serializes as an empty array rather than null unless it
        /// is replaced.
        /// </summary>
        [DataMember(Name = "usedReports")]
        public List<int> UsedReports { get; set; } = new List<int>();

        [DataMember(Name = "enabledExportButtons")]
        public bool EnabledExportButtons { get; set; }
    }

    [DataContract]
    public class ManageBudgetsModel : ElectronModel
    {
        public ManageBudgetsModel(string guid) : base(guid)
        {
        }

        [DataMember(Name = "usedBudgets")]
        public List<int> UsedBudgets { get; set; } = new List<int>();

        /// <summary>
        /// BudgetId and Year start at -1 until they are set, as DocumentData.DocumentId does.
        /// </summary>
        [DataMember(Name = "budgetId")]
        public int BudgetId { get; set; } = -1;

        [DataMember(Name = "year")]
        public int Year { get; set; } = -1;

        [DataMember(Name = "enabledExportButtons")]
        public bool EnabledExportButtons { get; set; }

        [DataMember(Name = "budgetCycle")]
        public string BudgetCycle { get; set; }

        [DataMember(Name = "name")]
        public string DocName { get; set; }

        [DataMember(Name = "document_data")]
        public DocumentData DocData { get; set; }
    }

    [DataContract]
    public class DocumentData
    {
        [DataMember(Name = "document_id")]
        public int DocumentId { get; set; } = -1;

        [DataMember(Name = "tags_str")]
        public string TagsStr { get; set; }
    }

    /// <summary>
    /// Сlass <c>DrillDownGraphical</c>
    /// Contains properties for opening graphical/table widget edit page and showing user entered values
    /// used by GraphButtonControl for showing preview
    /// </summary>
    public class DrillDownGraphical : ElectronModel
    {
        public DrillDownGraphical()
        {

        }
        public DrillDownGraphical(string guid) : base(guid)
        {
        }

        [DataMember(Name = "cell_range")]
        public string CellRange { get; set; }

        [DataMember(Name = "page_title")]
        public string PageTitle { get; set; }

        [DataMember(Name = "page_edit_title")]
        public string PageEditTitle { get; set; }

        //template id only when new one
        [DataMember(Name = "template_id")]
        public int TemplateId { get; set; }

        [DataMember(Name = "widgetFilters")]
        public object WidgetFilters { get; set; }

        [DataMember(Name = "dimensionFilters")]
        public object DimensionFilters { get; set; }

        [DataMember(Name = "globalFilters")]
        public object GlobalFilters { get; set; }

        /// <summary>
        /// report_id and function_id have no setters and both read WidgetOrFunctionId; for example,
        /// WidgetOrFunctionId = 42 writes report_id 42 and function_id 42.
        /// </summary>
        [DataMember(Name = "report_id")]
        public int WidgetId => WidgetOrFunctionId;

        [DataMember(Name = "function_id")]
        public int FunctionId => WidgetOrFunctionId;

        [DataMember(Name = "cell_values")]
        public Dictionary<string, object> CellValues { get; set; }

        /// <summary>
        /// The one backing value for the two serialized ids above; it is excluded itself, so the
        /// number reaches the output only through them.
        /// </summary>
        [IgnoreDataMember]
        public int WidgetOrFunctionId { get; set; }

        [DataMember(Name = "agg_type")]
        public string AggType { get; set; }

    }

    /// <summary>
    /// Сlass <c>LiveGraph</c> used in new global filter frame row / column selection, when frame is already created
    /// used for update date picker and live graph widgets between global filters
    /// </summary>
    public class LiveGraph : ElectronModel
    {
        public LiveGraph(string guid) : base(guid)
        {
        }

        [DataMember(Name = "page_title")]
        public string PageTitle { get; set; }

        [DataMember(Name = "page_edit_title")]
        public string PageEditTitle { get; set; }

        [DataMember(Name = "globalFilters")]
        public object GlobalFilters { get; set; }

        [DataMember(Name = "widgetId")]
        public int WidgetId { get; set; }

        /// <summary>
        /// Shares the frame_date_filter_reference_date key with
        /// ManageTablesModel.FrameDateFilterReferenceDate.
        /// </summary>
        [DataMember(Name = "frame_date_filter_reference_date")]
        public long? DatePickerValue { get; set; }

        [DataMember(Name = "date_format")]
        public string DatePickerFormat { get; set; }
    }
    /// <summary>
    /// Fills at most one of FilePath or VersionId: location-based documents send the path, the rest
    /// send the version id, and a null serverData leaves both null. It chains to base(guid), so the
    /// base constructor's version copy does not run.
    /// </summary>
    public class VersionOrGuidModel : ElectronModel
    {
        public VersionOrGuidModel(string guid, ManagedFileServerData serverData) : base(guid)
        {
            if (serverData != null)
            {
                if (serverData.IsDocumentLocationBased)
                {
                    FilePath = serverData.FilePath;
                }
                else
                {
                    VersionId = serverData.DocumentVersionId;
                }
            }
        }
    }

    [DataContract]
    public class HistoryModel : VersionOrGuidModel
    {
        /// <summary>
        /// Runs after VersionOrGuidModel's constructor and sets DocumentId only for
        /// non-location-based documents, matching when VersionId is set; serverData must be
        /// non-null here because it is read without a check.
        /// </summary>
        public HistoryModel(string guid, ManagedFileServerData serverData) : base(guid, serverData)
        {
            if (!serverData.IsDocumentLocationBased)
            {
                DocumentId = serverData.DocumentId;
            }
        }

        [DataMember(Name = "documentId")]
        public int? DocumentId { get; set; }
    }

    [DataContract]
    public class DataMapperModel : ElectronModel
    {
        /// <summary>
        /// Needs a non-null serverData, which is read directly; the base constructor has already
        /// set VersionId, and the repeat assigns the same value.
        /// </summary>
        public DataMapperModel(string guid, ManagedFileServerData serverData) : base(guid, serverData)
        {
            DocumentId = serverData.DocumentId;
            VersionId = serverData.DocumentVersionId;
            FileBoxName = serverData.FileBoxName;
        }

        [DataMember(Name = "documentId")]
        public int DocumentId { get; set; }

        [DataMember(Name = "fileBoxName")]
        public string FileBoxName { get; set; }
    }

    [DataContract]
    public class CreateEditFunctionModel : ElectronModel
    {
        public CreateEditFunctionModel(string guid, ManagedFileServerData serverData) : base(guid, serverData)
        {
        }

        [DataMember(Name = "isEdit")]
        public bool IsEdit { get; set; }

        [DataMember(Name = "functionId")]
        public int FunctionId { get; set; }
    }

    [DataContract]
    public class CreateWidgetModel : ElectronModel
    {
        public CreateWidgetModel(string guid, ManagedFileServerData serverData) : base(guid, serverData)
        {
        }

        [DataMember(Name = "isEdit")]
        public bool IsEdit { get; set; }

        [DataMember(Name = "widgetIds")]
        public List<int> WidgetIds { get; set; }
    }

    /// <summary>
    /// Sends only filter and template id lists, whereas GlobalFiltersElectronModel sends full
    /// filter objects with the active filter id.
    /// </summary>
    [DataContract]
    public class GlobalFiltersModel : ElectronModel
    {
        public GlobalFiltersModel(string guid, ManagedFileServerData serverData) : base(guid, serverData)
        {
        }

        [DataMember(Name = "filterIds")]
        public List<int> FilterIds { get; set; }

        [DataMember(Name = "templateIds")]
        public List<int> TemplateIds { get; set; }
    }

    [DataContract]
    public class GlobalFiltersElectronModel : ElectronModel
    {
        public GlobalFiltersElectronModel(string guid, ManagedFileServerData serverData) : base(guid, serverData)
        {
        }

        [DataMember(Name = "activeFilterId")]
        public int ActiveFilterId { get; set; }

        [DataMember(Name = "filters")]
        public List<FilterForElectron> Filters { get; set; }

        [DataMember(Name = "reference_date")]
        public long? ReferenceDate { get; set; }
    }

    [DataContract]
    public class FilterForElectron
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "fields")]
        public List<FilterFieldForElectron> Fields { get; set; }
        
        /// <summary>
        /// Typed as object, so its serialized shape is whatever value the caller assigns.
        /// </summary>
        [DataMember(Name = "values")]
        public object Values { get; set; }

        [DataMember(Name = "is_excluded")]
        public bool IsExcluded { get; set; }

        [DataMember(Name = "is_restrict_values")]
        public bool IsRestrictValues { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "allValues")]
        public List<string> AllValues { get; set; }

        /// <summary>
        /// is_readonly is written as false unless a caller sets it.
        /// </summary>
        [DataMember(Name = "is_readonly")]
        public bool IsReadonly { get; set; } = false;
    }
}
