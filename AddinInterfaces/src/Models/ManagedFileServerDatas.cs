/*
 * Holds server-side state for each file, keyed by file path without regard to case, and writes
 * filter and ribbon state back to document storage when filter or widget events fire. Init
 * subscribes the handlers, and they use WP, DataStorage and the dictionary entries, so those
 * properties must be set before any event fires. Filter value, add and remove events save widget
 * filters. Ribbon, display-name and custom-order events save the file's ribbon objects, but only
 * for paths that are already keys. The remaining methods merge open-file reports, opened-by users
 * and template refresh flags into the entries, and each reports whether anything changed.
 */
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models.Filters;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace AddinInterfaces.Models
{
    /// <summary>
    /// The class is itself the store: each value is the data for one file, looked up by that file's
    /// path.
    /// </summary>
    public class ManagedFileServerDatas : ConcurrentDictionary<string, ManagedFileServerData>
    {
        public IWidgetDataProvider WP { get; set; }
        public IWidgetEventsSubscriber WidgetEvents { get; set; }
        public IFilterEventsSubscriber FilterEvents { get; set; }
        public IDataStorage DataStorage { get; set; }
        public IFilters Filters { get; set; }

        /// <summary>
        /// The invariant-culture ignore-case comparer makes "C:\A.xlsx" and "c:\a.xlsx" the same
        /// key, so both reach one entry.
        /// </summary>
        public ManagedFileServerDatas() : base(StringComparer.InvariantCultureIgnoreCase)
        {

        }

        /// <summary>
        /// Each call adds another subscription to every event, so calling it twice runs every
        /// handler twice per event.
        /// </summary>
        public void Init()
        {
            //hook filters changes - save file filters
            FilterEvents.FilterValuesChanged += FilterEvents_FilterValuesChanged;
            FilterEvents.FilterRibbonAdded += FilterEvents_FilterRibbonAdded;
            FilterEvents.FilterRibbonRemoved += FilterEvents_FilterRibbonRemoved;
            FilterEvents.FilterDisplayNameChanged += FilterEvents_FilterDisplayNameChanged;
            FilterEvents.FilterCustomOrderChanged += FilterEvents_FilterCustomOrderChanged;
            WidgetEvents.BeforeWidgetDelete += WidgetEvents_BeforeWidgetDelete;
            FilterEvents.FilterAdded += FilterEvents_FilterAdded;
            FilterEvents.FilterRemoved += FilterEvents_FilterRemoved;
        }

        private void FilterEvents_FilterRemoved(ICallContext context, IFilter filter)
        {
            // The ribbon entry is removed for any filter type, but only Filter and FunctionFilter
            // lead to a save, which goes through WP rather than this class's own
            // SaveFileWidgetFilters.
            context.File.RemoveRibbonFilter(context, filter.KeyForRibbon);
            if (filter is Filter || filter is FunctionFilter)
            {
                WP.SaveFileWidgetFilters(context);
            }
        }

        private void FilterEvents_FilterAdded(ICallContext context, IFilter filter)
        {
            if (filter is Filter || filter is FunctionFilter)
            {
                WP.SaveFileWidgetFilters(context);
            }
        }

        /// <summary>
        /// Stores the widgets of the context's file into the running application's document,
        /// replacing nothing else in this dictionary.
        /// </summary>
        public void SaveFileWidgetFilters(ICallContext context)
        {
            LogHelper.Info("SaveFileWidgetFilters " + context.FilePath);
            DataStorage.SaveWidgetFilters(context.RunningApp.Document, this.WP.Widgets.For(context));
        }

        private void FilterEvents_FilterCustomOrderChanged(ICallContext args, IRibbonObject filter, int? prev)
        {
            LogHelper.Info("FilterEvents_FilterCustomOrderChanged " + args.File.FilePath);
            // Custom-order, display-name, ribbon-added and ribbon-removed events all end here, so
            // the whole ribbon object set of the file is saved, not just the changed filter.
            RibbonAddedRemovedHandler(args, filter);
        }

        private void FilterEvents_FilterDisplayNameChanged(ICallContext args, IRibbonObject filter, string oldDisplayName)
        {
            LogHelper.Info("FilterEvents_FilterDisplayNameChanged " + args.File.FilePath);
            RibbonAddedRemovedHandler(args, filter);
        }

        private void WidgetEvents_BeforeWidgetDelete(ICallContext context, Widget widget)
        {
            // The entry is chosen by the widget's own FilePath, not the context's; a widget whose
            // path is not tracked is deleted without touching any ribbon filters.
            if (this.ContainsKey(widget.FilePath))
            {
                LogHelper.Info("WidgetEvents_BeforeWidgetDelete " + context.FilePath + " " + widget.Key);                
                this[widget.FilePath].RemoveRibbonFilters(context, widget.Key);                
            }
        }

        private void FilterEvents_FilterRibbonRemoved(ICallContext args, IRibbonObject filter)
        {
            LogHelper.Info("FilterEvents_FilterRibbonRemoved " + args.File.FilePath);
            RibbonAddedRemovedHandler(args, filter);
        }

        private void FilterEvents_FilterRibbonAdded(ICallContext args, IRibbonObject filter)
        {
            LogHelper.Info("FilterEvents_FilterRibbonAdded " + args.File.FilePath);
            RibbonAddedRemovedHandler(args, filter);
        }

        private void RibbonAddedRemovedHandler(ICallContext args, IRibbonObject filter)
        {
            // Files with no entry are skipped silently, so nothing is saved for them.
            if (!this.ContainsKey(args.File.FilePath))
            {
                return;
            }
            DataStorage.SaveRibbonFilters(args.RunningApp.Document, this[args.File.FilePath].GetRibbonObjects());
        }

        private void FilterEvents_FilterValuesChanged(ICallContext context, FilterValues values)
        {            
            // Global filters and table filters are not stored per file, so their value changes
            // cause no save.
            if (values.Filter.IsGlobal || values.Filter is TableFilter)
            {
                return;
            };
            LogHelper.Info("FilterEvents_FilterValuesChanged " + context.FilePath);
            SaveFileWidgetFilters(context);
        }
                
        /// <summary>
        /// Only entries that are open and have a valid document version contribute; two entries
        /// sharing a version id both add it to the list.
        /// </summary>
        public List<int> GetAllOpenedFilesVersionIds()
        {
            return (from a in this
                    where a.Value.IsOpened && a.Value.IsValidDocumentVersion()
                    select a.Value.DocumentVersionId).ToList();
        }

        public bool LoadFromOpenFilesReports(ReportOpenedFilesResponses responses)
        {
            var hasChanges = false;

            // Every entry is processed even after one has changed, so all reports are applied;
            // entries without a matching report keep their state.
            foreach (var file in this.Values)
            {
                var report = responses.GetByVersionId(file.DocumentVersionId);
                if (report == null) continue;
                
                if (file.LoadFromOpenFilesReports(report))
                {
                    hasChanges = true;
                };
            }
            return hasChanges;
        }

        public bool ApplyOpenedBy(IReadOnlyDictionary<int, OpenedUsers> openedBy)
        {
            var hasChanges = false;
            
            var openedDocuments = from f in this.Values where f.IsOpened && f.IsValidDocumentVersion() select f;
            foreach (var opened in openedDocuments)
            {
                // Because && short-circuits, ApplyOpenedUsers is only called when the version id
                // has opened-by data.
                if (openedBy.TryGetValue(opened.DocumentVersionId, out var opnenedByInfo) && opened.ApplyOpenedUsers(opnenedByInfo))
                {
                    hasChanges = true;
                };
            }
            
            return hasChanges;
        }
        
        public bool LoadChangedTemplates(TrackedReportResponses trackedReportResponses, Action<ManagedFileServerData, Models.Refresh.ShouldRefreshChangedEventArgs> onRefreshChangedAction)
        {
            var hasanyrefresh = false;
            foreach (var file in this.Values)
            {                
                // Each file gets fresh args, so a refresh flag left from one file cannot carry
                // into the next; files with no widgets keep their flags unchanged.
                Models.Refresh.ShouldRefreshChangedEventArgs args = new Models.Refresh.ShouldRefreshChangedEventArgs();
                var filepath = file.FilePath;
                var widgets = WP.Widgets.For(filepath).GetWidgetsByFileName(filepath);
                if (!widgets.IsNullOrEmpty())
                {
                    if (widgets.HasMissingData)
                    {
                        args.ShouldRefresh = true;
                        // A later match in the loop below overwrites this reason with
                        // "RefreshTables" while keeping ShouldRefresh true.
                        args.RefreshReason = "MissingValues";
                    }
                    foreach (var widget in widgets)
                    {
                        foreach (var r in trackedReportResponses)
                        {
                            // Widgets are matched to tracked responses by SchemaId against
                            // WidgetId; widgets already refreshing and metric widgets are skipped.
                            if (widget.Value.SchemaId == r.WidgetId && !widget.Value.IsRefreshing && !WidgetHelpers.IsMetric(widget.Value.Config)) //metric template can't refresh
                            {
                                var clientSideLastTemplateRefresh = widget.Value.Config?.LastTemplateRefresh;
                                var clientSideServerUpdateTime = widget.Value.Config?.ServerUpdateTime;
                                // These comparisons are on nullable values, so a null Config makes
                                // both false. For example, with a LastTemplateRefresh of 100 and
                                // an UpdateTime of 150, the test is true.
                                if (clientSideLastTemplateRefresh < r.UpdateTime || clientSideServerUpdateTime < r.UpdateTime)
                                {
                                    // A LastTemplateRefresh of zero skips the refresh even when
                                    // the server time is newer.
                                    if (clientSideLastTemplateRefresh != 0)
                                    {
                                        args.ShouldRefresh = true;
                                        args.RefreshReason = "RefreshTables";
                                        if (widget.Value.Config != null && r.UpdateTime != null)
                                        {
                                            widget.Value.Config.ServerUpdateTime = r.UpdateTime.Value;
                                            // IsNewVersion is set only when a server time was
                                            // already recorded: going from 120 to 150 marks a new
                                            // version, while going from 0 to 150 does not.
                                            if (clientSideServerUpdateTime > 0)
                                                widget.Value.IsNewVersion = true;
                                        }
                                    }
                                }                                
                            }
                        }
                    }

                    // This is true when any file's flag flips in either direction, including from
                    // true to false.
                    if (!hasanyrefresh && file.ShouldRefreshTemplate != args.ShouldRefresh)
                    {
                        hasanyrefresh = true;
                    }

                    // This must be computed before the assignment below, or the comparison would
                    // always be false and the callback would never run.
                    var shouldRefreshChanged = file.ShouldRefreshTemplate != args.ShouldRefresh;
                    
                    file.ShouldRefreshTemplate = args.ShouldRefresh;
                    file.RefreshReason = args.RefreshReason;
                    
                    if (shouldRefreshChanged && onRefreshChangedAction != null)
                    {
                        onRefreshChangedAction(file, args);
                    }
                }
            }
            return hasanyrefresh;
        }
    }
}
