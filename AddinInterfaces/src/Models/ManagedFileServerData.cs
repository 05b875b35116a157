/*
 * Holds the state one open workbook shares with the server: the Document and DocumentVersion from
 * server responses, opened-user reports, submit data, and the ribbon filters shown for the file.
 * FilePath must be assigned before Init, because its setter resolves LocalPath and Init reads the
 * path to load SyncFileConfig. Ribbon filter changes all run through the same steps: update the
 * RibbonFilters dictionary, renumber IndexOnRibbon with SortAll, then raise events on
 * FilterEventsPublisher. For that reason FilterEventsPublisher, Filters and TableFilterStorage
 * must be set before any ribbon method is called. Tag and status helpers return null or empty
 * values while no document is loaded.
 */
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models.Filters;
using Talvezo.DotNet.Models.Ribbons;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using SyncInterfaces.Helpers;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AddinInterfaces.Models
{
    public class ManagedFileServerData
    {
        /// <summary>
        /// Keyed by each ribbon object's GetKey(); SortAll numbers the values in the order the
        /// dictionary enumerates them.
        /// </summary>
        public Dictionary<string , IRibbonObject> RibbonFilters { get; set; } = new Dictionary<string , IRibbonObject>() ;
        public OpenedUsers OpenedUsers { get; private set; } = new OpenedUsers();
        public Dictionary<string , object> AIQueries { get; set; } = new Dictionary<string , object>();
        public Dictionary<string, object> AIForecastQueries { get; set; } = new Dictionary<string, object>();
        /// <summary>
        /// Starts true and changes only through ReportOpen.
        /// </summary>
        public bool IsOpened { get; private set; } = true;

        private readonly IAppContext _context;
        private string _filePath;
        /// <summary>
        /// The context is used only by the FilePath setter, to find CacheDir for temporary copies.
        /// </summary>
        public ManagedFileServerData(IAppContext context)
        {
            _context = context;
        }
        public IFilterEventsPublisher FilterEventsPublisher { get; set; }
        public IFilterStorage TableFilterStorage { get; set; }
        public IFilters Filters { get; set; }
        public string OneDriveEndPointUriLocalConfig { get; set; }
        public string OneDriveLocalRootDirLocalConfig { get; set; }
        public Document Document { get; private set; }
        /// <summary>
        /// Set on every opened-users report or update, whether or not the user list changed.
        /// </summary>
        public DateTime? LastOpenedUsersUtc { get; private set; }
        public DocumentVersion DocumentVersion { get; private set; }
        public SyncFileConfig SyncFileConfig { get; private set; }
        public bool IsDocumentLocationBased
        {
            get { return Document != null && Document.location_based; }
        }
        public bool IsReadOnly { get; set; } = false;
        public bool ShouldRefreshTemplate { get; set; } = false;
        public string RefreshReason { get; set; }
        public void ReportOpen(bool isOpen)
        {
            IsOpened = isOpen;
        }
        public string FileBoxName
        {
            get
            {
                if (Document == null)
                {
                    return "";
                }
                // Prefers bucket_name unless it is null or whitespace, then falls back to the
                // document name; empty while no document is loaded.
                return Document.bucket_name.IsNullOrWhiteSpace() ? Document.name : Document.bucket_name;
            }
        }
        public bool AmIOwner
        {
            get { return Document != null && Document.IsOwner; }
        }
        public bool CanISubmit
        {
            get { return Document != null && Document.CanSubmit; }
        }
        /// <summary>
        /// Set true by the FilePath setter when the path is not local and the workbook has to be
        /// placed under a cache folder.
        /// </summary>
        public bool WorkbookCopyNeeded { get; private set; } = false;
        public string FilePath
        {            
            get { return _filePath; }
            // A non-local path such as one ending in Book.xlsx gives LocalPath CacheDir\<new
            // guid>\Book.xlsx. A new guid folder is created on every assignment, so two files with
            // the same name never collide.
            set
            {
                _filePath = value;
                LocalPath = TryResolveLocal(_filePath);
                if (LocalPath == null)
                {
                    LogHelper.Info("Local path is null -> probably one drive.");
                    var tempDir = Path.Combine(_context.CacheDir, Guid.NewGuid().ToString());
                    LogHelper.Info($"Creating {tempDir} to store the file.");
                    Directory.CreateDirectory(tempDir);

                    LocalPath = Path.Combine(tempDir, Path.GetFileName(_filePath));
                    LogHelper.Info($"LocalPath={LocalPath}");

                    WorkbookCopyNeeded = true;
                }
            }
        }

        /// <summary>
        /// Returns the path itself when IsLocalFile is true and null when it is false. If the check
        /// throws, the error is logged and the path is kept, so the setter treats it as local and
        /// makes no cache copy.
        /// </summary>
        private string TryResolveLocal(string tryPath)
        {
            string result = null;
            try
            {
                if (tryPath.IsLocalFile())
                {
                    result = tryPath;
                }
            }
            catch (Exception e)
            {
                e.LogExceptionError("FilePath set error " + tryPath);
                // Default to the given path
                result = tryPath;
            }
            return result;
        }

        public string LocalPath { get; private set; }

        public string DocumentGuid { get; set; }
        public string DocumentVersionGuid { get; set; }
        public string PrevDocumentVersionGuid { get; set; }

        /// <summary>
        /// When the ribbon was updated , the last submit time is inserted into this object
        /// </summary>
        public LastSubmitVersionData LastSubmitVersionData { get; set; }

        /// <summary>
        /// False unless both a version and the document's latest_version_id exist. After that, an
        /// explicit dimension_tags_latest wins. Otherwise, if the document has
        /// date_latest_version_id, the version's date_tag_latest decides. Otherwise the ids are
        /// compared: with both date and dimension markers absent, version id 7 against latest 7
        /// gives true.
        /// </summary>
        public bool IsLatestVersion
        {
            get =>
                DocumentVersion != null &&
                Document?.latest_version_id != null && (
                    DocumentVersion.dimension_tags_latest.HasValue ?
                    DocumentVersion.dimension_tags_latest == true :
                    (
                        Document.date_latest_version_id != null ?
                        DocumentVersion.date_tag_latest :
                        DocumentVersion.id == Document.latest_version_id
                    )
                );
        }

        /// <summary>
        /// Zero while no document is loaded; IsValidDocumentVersion depends on this to reject
        /// unloaded state.
        /// </summary>
        public int DocumentId
        {
            get
            {
                return Document?.id ?? 0;
            }
        }
        public int DocumentVersionId
        {
            get
            {
                return DocumentVersion?.id ?? 0;
            }
        }
        /// <summary>
        /// Dropping both objects makes IsLatestVersion false. Init then reloads SyncFileConfig from
        /// the folder of the current FilePath.
        /// </summary>
        public void ClearDocumentData()
        {
            Document = null;
            DocumentVersion = null;
            Init();
        }
        public bool IsVersionFinal()
        {
            // False when there is no version or it has no tags.
            return DocumentVersion?.tags?.IsFileStatusFinal() ?? false;
        }
        public bool HasFileStatusTag()
        {
            return DocumentVersion?.tags?.FileStatusTag() != null;
        }
        /// <summary>
        /// Returns the tag's raw value, where GetStatusName returns its DisplayName; both return an
        /// empty string when the tag is missing.
        /// </summary>
        public string FileStatusValue()
        {
            var fileStatusTag = DocumentVersion?.tags?.FileStatusTag();
            if (fileStatusTag == null)
            {
                return "";
            }
            return fileStatusTag.value.ToStringOrDefault("");
        }
        public string GetStatusName()
        {
            if (DocumentVersion?.tags == null)
            {
                return "";
            }
            var fileStatusValue = DocumentVersion.tags.FileStatusTag();
            if (fileStatusValue == null)
            {
                return "";
            }
            return fileStatusValue.DisplayName;
        }
        /// <summary>
        /// This getter and the tag getters after it return null unless both objects are loaded,
        /// because TagHelper needs the document's tags_config and the version's tags.
        /// </summary>
        public TagValue GetMonthTagValue()
        {
            if (DocumentVersion == null || Document == null)
            {
                return null;
            }
            return TagHelper.GetMonthTagValue(Document.tags_config, DocumentVersion.tags);
        }
        public TagValue GetDateTagValue()
        {
            if (DocumentVersion == null || Document == null)
            {
                return null;
            }
            return TagHelper.GetDateTagValue(Document.tags_config, DocumentVersion.tags);
        }
        public TagValue GetForecastTagValue()
        {
            if (DocumentVersion == null || Document == null)
            {
                return null;
            }
            return TagHelper.GetForecastTagValue(Document.tags_config, DocumentVersion.tags);
        }

        public TagValue GetForecastCycleTagValue()
        {
            if (DocumentVersion == null || Document == null)
            {
                return null;
            }
            return TagHelper.GetForecastCycleTagValue(Document.tags_config, DocumentVersion.tags);
        }
        public TagValue GetForecastNewTagValue()
        {
            if (DocumentVersion == null || Document == null)
            {
                return null;
            }
            return TagHelper.GetForecastNewTagValue(Document.tags_config, DocumentVersion.tags);
        }
        /// <summary>
        /// Checks the date tag first, then the forecast tag, then the new forecast tag, then the
        /// plan tag, and returns the first that is not null. It may still return null if the plan
        /// tag is missing too.
        /// </summary>
        public TagValue GetActivePeriodTagValue()
        {
            if (DocumentVersion == null || Document == null)
            {
                return null;
            }
            var dateTag = TagHelper.GetDateTagValue(Document.tags_config, DocumentVersion.tags);
            if (dateTag != null)
            {
                return dateTag;
            }
            var fcTag = TagHelper.GetForecastTagValue(Document.tags_config, DocumentVersion.tags);
            if (fcTag != null)
            {
                return fcTag;
            }
            var fcTagNew = TagHelper.GetForecastNewTagValue(Document.tags_config, DocumentVersion.tags);
            if (fcTagNew != null)
            {
                return fcTagNew;
            }
            var planTag = TagHelper.GetPlanTagValue(Document.tags_config, DocumentVersion.tags);
            return planTag;        
        }

        public TagValue GetBudgetCycleTagValue()
        {
            if (DocumentVersion == null || Document == null)
            {
                return null;
            }
            // Looked up by the literal tag name "Budget Cycle".
            return TagHelper.GetTagValue("Budget Cycle", Document.tags_config, DocumentVersion.tags);
        }

        public string GetScenario()
        {
            return Document == null ? null : Document.Scenario;
        }

        public bool IsBudgetScenario()
        {
            // Exact, case-sensitive comparison; with no document the scenario is null and the
            // result is false.
            return GetScenario() == "Budget";
        }

        public string GetActivePeriodTagValueAsString()
        {
            var tagValue = GetActivePeriodTagValue();
            if (tagValue != null)
            {
                return tagValue.DisplayName;
            }
            return "";
        }

        public string GetActivePeriodTagValueAsRawString()
        {
            // Prefers label, then the value's text. A tag with neither gives null, while a missing
            // tag gives an empty string.
            var tagValue = GetActivePeriodTagValue();
            if (tagValue != null)
            {
                return tagValue.label ?? tagValue.value?.ToString();
            }
            return "";
        }

        /// <summary>
        /// Null when no document or version is loaded, or when there is no date tag.
        /// </summary>
        public long? GetDateTagValueAsNumberOrNull()
        {
            if (Document == null || DocumentVersion == null)
            {
                return null;
            }
            var dateTag = TagHelper.GetDateTagValue(Document.tags_config, DocumentVersion.tags);
            return dateTag?.value.ToLong();
        }
        /// <summary>
        /// Loads SyncFileConfig only for a local FilePath that has a directory part; in any other
        /// case the previous SyncFileConfig is kept. Returns false only when an exception was
        /// caught and logged.
        /// </summary>
        public bool Init()
        {
            try
            {
                if (FilesUtils.IsLocalFile(this.FilePath))
                {
                    var folder = Path.GetDirectoryName(this.FilePath);
                    if (!string.IsNullOrWhiteSpace(folder))
                    {
                        SyncFileConfig = SyncFileConfig.TryInitConfigFile(folder);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "Init");
            }
            return false;
        }
        /// <summary>
        /// Both GUIDs must be non-blank.
        /// </summary>
        public bool HasDocumentGuid()
        {
            return !string.IsNullOrWhiteSpace(DocumentVersionGuid) &&
                !string.IsNullOrWhiteSpace(DocumentGuid);

        }
        /// <summary>
        /// A CSV path never counts as valid, whatever the ids; both ids must also be positive.
        /// </summary>
        public bool IsValidDocumentVersion()
        {
            return !ExcelUtils.IsCsvFile(this.FilePath) &&
                DocumentId > 0 && DocumentVersionId > 0;
        }
        /// <summary>
        /// Returns true when the latest-version status flips, when last-submit data appears,
        /// disappears or has a new update_time, or when the opened-users signature differs.
        /// LastSubmitVersionData and the heartbeat time are updated in every case, but OpenedUsers
        /// is replaced only when true is returned. For example, the same users, the same
        /// update_time and an unchanged latest status give false, with only the timestamp
        /// refreshed.
        /// </summary>
        public bool LoadFromOpenFilesReports(ReportOpenedFilesResponse response)
        {
            var b = LoadFromDocumentResponse(response);
            if (LastSubmitVersionData == null && response.LastSubmitData != null ||
                LastSubmitVersionData != null && response.LastSubmitData == null ||
                (LastSubmitVersionData != null && response.LastSubmitData != null &&
                 LastSubmitVersionData.update_time != response.LastSubmitData.update_time))
            {
                // The file was updated by another person , a collect all is required
                b = true;
            }

            LastSubmitVersionData = response.LastSubmitData;
            // && binds tighter than ||, so this reads b || (OpenedUsers != null && the signatures
            // differ).
            bool b2 = b || this.OpenedUsers != null && this.OpenedUsers.Signature != response.OpenedUsers.Signature;

            // reports keeps data fresh even when unchanged
            LastOpenedUsersUtc = DateTime.UtcNow;
            if (!b2)
            {
                return false;
            }

            this.OpenedUsers = response.OpenedUsers;
            return true;
        }

        /// <summary>
        /// A null list is treated as an empty OpenedUsers before the signatures are compared.
        /// Returns true and stores the list only on a change, while the heartbeat time is always
        /// refreshed.
        /// </summary>
        public bool ApplyOpenedUsers(OpenedUsers users)
        {
            users = users ?? new OpenedUsers();

            var changed = this.OpenedUsers == null || this.OpenedUsers.Signature != users.Signature;

            // heartbeat timestamp (always)
            LastOpenedUsersUtc = DateTime.UtcNow;

            if (!changed)
            {
                return false;
            }

            this.OpenedUsers = users;
            return true;
        }

        /// <summary>
        /// Overwrites both objects with whatever the response holds, including nulls. Returns true
        /// only if IsLatestVersion differs before and after: for example, going from no document to
        /// the latest version gives true.
        /// </summary>
        public bool LoadFromDocumentResponse(CreateDocumentResponse response)
        {
            var wasLatest = IsLatestVersion;
            Document = response.document;
            DocumentVersion = response.document_version;
            var isLatest = IsLatestVersion;
            return wasLatest != isLatest;
        }

        public void RemoveRibbonFilters(ICallContext args, string widgetKey)
        {
            // Matching keys are copied into a list first, so the dictionary is not changed while
            // it is being enumerated. Each key is then passed to RemoveStartsWith, whose callback
            // renumbers the ribbon and raises a removal event for each ribbon it reports.
            RibbonFilters
                .Where(g => WidgetHelpers.IsSameWidget(g.Value.WidgetKey, widgetKey))
                .Select(g => g.Key)
                .ToList()
                .ForEach(key =>
                {
                    RibbonFilters.RemoveStartsWith(key, ribbon =>
                    {
                        SortAll();
                        FilterEventsPublisher.RaiseFilterRibbonRemoved(args, ribbon);
                    });
                });
        }

        /// <summary>
        /// Unknown keys are ignored. The removal event is raised before the underlying object is
        /// cleared, so handlers still see the filter attached.
        /// </summary>
        public void RemoveRibbonFilter(ICallContext args, string key)
        {
            if (!RibbonFilters.ContainsKey(key))
            {
                return;
            }
            var r = RibbonFilters[key];
            RibbonFilters.Remove(key);
            SortAll();
            FilterEventsPublisher.RaiseFilterRibbonRemoved(args, r);
            r.SetUnderlyingObject(null);
        }

        /// <summary>
        /// Adds a ribbon filter or replaces the one with the same key, then raises events by case.
        /// A new key raises Added. A replaced entry raises DisplayNameChanged and
        /// CustomOrderChanged only for the values that differ: replacing "Area" with "Region"
        /// passes "Area" as the old name.
        /// </summary>
        public void AddRibbonFilter(ICallContext args , IRibbonObject ribbonFilter)
        {
            IRibbonObject oldFilter = null;
            string oldDisplayName = null;
            if (RibbonFilters.ContainsKey(ribbonFilter.GetKey()))
            {
                oldFilter = RibbonFilters[ribbonFilter.GetKey()];
            }

            if (oldFilter != null)
            {
                // Captured before the dictionary entry is replaced, so the event can report the
                // previous name.
                oldDisplayName = oldFilter.DisplayName;
            }
            FilterValues filter;

            // Table filters are resolved from the per-file table storage by Id; every other type
            // goes through Filters, using filter info built from the file path.
            if (ribbonFilter.RibbonObjectType == RibbonObjectType.Table)
            {
                // A table filter is looked up in the per-file TableFilterStorage
                filter = TableFilterStorage.For(args.File.FilePath).FindById(ribbonFilter.Id);
            }
            else
            {
                filter = Filters.GetFilter(args.File.FilePath, ribbonFilter.ToFilterBaseInfo(args.File.FilePath));
            }
            // When no filter is found, the ribbon object is still stored, only without an
            // underlying object.
            if (filter?.Filter != null)
            {
                ribbonFilter.SetUnderlyingObject(filter.Filter);
                // transfer ribbon data to the filter object
                filter.Filter.SetDisplayNameResolver(ribbonFilter);
            }
            // Renumbering runs before any event, so handlers already see the final IndexOnRibbon
            // values.
            RibbonFilters[ribbonFilter.GetKey()] = ribbonFilter;
            SortAll();
            if (oldFilter == null)
            {
                FilterEventsPublisher.RaiseFilterRibbonAdded(args, ribbonFilter);
            }
            if (oldFilter != null && oldFilter.DisplayName != ribbonFilter.DisplayName)
            {
                FilterEventsPublisher.RaiseFilterDisplayNameChanged(args, ribbonFilter, oldDisplayName);
            }
            
            if(oldFilter != null &&
                oldFilter.CustomOrderOnRibbon != ribbonFilter.CustomOrderOnRibbon)
            {
                FilterEventsPublisher.RaiseFilterRibbonCustomOrderChanged(args, ribbonFilter, oldFilter.CustomOrderOnRibbon);
            }
        }
        /// <summary>
        /// Replaces the whole set: existing entries are cleared without removal events, and a null
        /// list leaves the dictionary empty. Unlike AddRibbonFilter, every entry is resolved
        /// through Filters, with no table-storage branch. A later item with the same key overwrites
        /// an earlier one, and Added is raised once per stored entry after numbering.
        /// </summary>
        public void AddRibbonFilters(ICallContext args , RibbonFilters filters)
        {
            RibbonFilters.Clear();
            filters?.ForEach(f =>
            {
                var filter = Filters.GetFilter(args.File.FilePath, f.ToFilterBaseInfo(args.File.FilePath));
                if (filter != null)
                {
                    f.SetUnderlyingObject(filter.Filter);
                    filter.Filter?.SetDisplayNameResolver(f);
                }
                RibbonFilters[f.GetKey()] = f;
            });
            SortAll();
            foreach (var key in RibbonFilters.Keys)
            {
                FilterEventsPublisher.RaiseFilterRibbonAdded(args, RibbonFilters[key]);
            }
        }
        /// <summary>
        /// Assigns 1-based positions in enumeration order: three entries get 1, 2 and 3.
        /// </summary>
        private void SortAll()
        {
            int idx = 1;
            RibbonFilters?.Values.ToList().ForEach(f=>f.IndexOnRibbon = idx++);            
        }
        public IRibbonObject GetRibbonFilter(int filterId)
        {
            // With no match, FirstOrDefault yields a default pair whose Value is null. If several
            // entries share an Id, the first enumerated one is returned.
            return RibbonFilters.FirstOrDefault(a => a.Value.Id == filterId).Value;
        }

        public RibbonFilters GetRibbonObjects()
        {
            // Each query builds a new RibbonFilters from the current values; the overloads below
            // filter by IsNewList, by type, or by type and Id.
            return new RibbonFilters(RibbonFilters.Values);
        }
        public RibbonFilters GetRibbonLists()
        {
            return new RibbonFilters(RibbonFilters.Values.Where(a=>a.IsNewList));
        }
        public RibbonFilters GetRibbonNonListObjects()
        {
            return new RibbonFilters(RibbonFilters.Values.Where(a => !a.IsNewList));
        }
        public RibbonFilters GetRibbonObjectsByType(RibbonObjectType type , int id)
        {
            return new RibbonFilters(RibbonFilters.Values.Where(a=>a.RibbonObjectType == type && a.Id == id));
        }
        public RibbonFilters GetRibbonObjectsByType(RibbonObjectType type)
        {
            return new RibbonFilters(RibbonFilters.Values.Where(a => a.RibbonObjectType == type));
        }

    }
}
