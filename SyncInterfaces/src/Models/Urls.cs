/*
 * Builds server endpoint paths as strings and sends no requests itself. The constructor hands the
 * machine value to BaseUrls, and the inherited _machine field is written into the sync-location,
 * sync-list, sync-test and directory paths. Most members are fixed strings or interpolate integer
 * ids. Free-text arguments such as file names, folder paths, sheet names and coordinates go
 * through WebUtility.UrlEncode, while cache keys, MD5 values, folder ids and string document ids
 * are inserted as given. Some paths begin with '/' and some do not, and each string is returned
 * unchanged for the caller to combine with the server address.
 */
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace SyncInterfaces.Models
{
    public class Urls : SyncInterfaces.Urls.BaseUrls
    {
        /// <summary>
        /// Only forwards machine to BaseUrls, since this class declares no state of its own.
        /// </summary>
        public Urls(string machine) : base(machine)
        {
        }
        /// <summary>
        /// All four arguments are URL-encoded, so an '&amp;' or '/' in a path or name stays inside
        /// its own query value; for example, path "a&amp;b" is sent as "a%26b".
        /// </summary>
        public string CreateFileBox(string f_name, string path, string name, string document_name)
        {
            return $"/api/documents/?f_name={WebUtility.UrlEncode(f_name)}&path={WebUtility.UrlEncode(path)}&name={WebUtility.UrlEncode(name)}&document_name={WebUtility.UrlEncode(document_name)}";
        }
        /// <summary>
        /// Produces exactly the same path as GetSyncLocations; the two members differ only by name.
        /// </summary>
        public string SetSyncLocations
        {
            get { return $"/api/documents/locations?machine_id={_machine}"; }
        }
        public string GetSyncLocations
        {
            get { return $"/api/documents/locations?machine_id={_machine}"; }
        }
        public string SyncLocations
        {
            get { return $"/api/documents/sync_list?machine_id={_machine}"; }
        }
        /// <summary>
        /// Requests JSON via format=json and encodes the file name. UploadFileToDocumentSync
        /// returns this same string.
        /// </summary>
        public string UploadFileToDocument(string fileName)
        {
            return $"/api/documents/sync_upload_version?format=json&f_name={WebUtility.UrlEncode(fileName)}";
        }
        public string CheckDocument(string fileName)
        {
            return $"/api/documents/versions/check_document_by_badge_uuid?f_name={WebUtility.UrlEncode(fileName)}";
        }

        public string GetWidgetSchema(int widgetId)
        {
            return $"api/dashboards/widgets/{widgetId}";
        }
        public string GetWidgetData(int widgetId)
        {
            // source=addin is fixed in every widget data path built here.
            return $"api/dashboards/widgets/{widgetId}/data?source=addin";
        }
        public string GetWidgetDrillDownData(int widgetId)
        {
            return $"api/dashboards/widgets/{widgetId}/drill_down?include_fields=true";
        }
        /// <summary>
        /// The unpaged drill-down uses the v4 path, while both
        /// GetFunctionDrillDownDataWithPagination overloads use v3.
        /// </summary>
        public string GetFunctionDrillDownData(int functionId)
        {
            return $"/api/functions/{functionId}/drilldown/v4";
        }
        public string GetFunctionDrillDownExportToCsv(int functionId, string cacheKey)
        {
            return $"/api/functions/{functionId}/drilldown/export_to_csv?cache_key={cacheKey}";
        }
        /// <summary>
        /// For example, function 7 and page 2 give "/api/functions/7/drilldown/v3?page=2". The
        /// overload below omits the page query.
        /// </summary>
        public string GetFunctionDrillDownDataWithPagination(int functionId, int pageNumber)
        {
            return $"/api/functions/{functionId}/drilldown/v3?page={pageNumber}";
        }
        public string GetFunctionDrillDownDataWithPagination(int functionId)
        {
            return $"/api/functions/{functionId}/drilldown/v3";
        }
        public string GetTableDownData(int tableId)
        {
            return $"/api/extables/{tableId}/drilldown";
        }
        /// <summary>
        /// ExTablesCatalog and ExTablesCreate return the same path.
        /// </summary>
        public string ExTablesCatalog { get { return "api/extables/"; } }
        public string ExTablesCreate { get { return "api/extables/"; } }
        public string Templates { get { return "api/templates/"; } }
        public string HiddenDashboard { get { return "api/dashboards/hidden"; } }
        /// <summary>
        /// Appends a query to the private SubVersionToDocument path; for example, document 42 gives
        /// "/api/documents/42/versions?from_plugin=True".
        /// </summary>
        public string SubVersionToDocumentNoToken(int documentId)
        {
            return SubVersionToDocument(documentId) + "?from_plugin=True";
        }
        /// <summary>
        /// documentId is a string concatenated without encoding, so it must already be path-safe.
        /// ExportAsValuesV2 only adds a trailing segment.
        /// </summary>
        public string ExportAsValues(string documentId)
        {
            return "api/documents/" + documentId + "/export_document_as_values";
        }
        public string ExportAsValuesV2(string documentId)
        {
            return "api/documents/" + documentId + "/export_document_as_values/v2";
        }
        /// <summary>
        /// This path sits under documents/versions, whereas GetVersion puts the id directly under
        /// documents.
        /// </summary>
        public string DocumentVersionFile(string documentId)
        {
            return "api/documents/versions/" + documentId + "/file";
        }

        public string SyncServicePolling
        {
            get { return "/api/documents/sync_service_polling/v2"; }
        }

        public string SyncServiceOutboxSas
        {
            get { return "/api/documents/sync_service/outbox_sas"; }
        }

        public string CheckDocumentByLocationUuid
        {
            get
            {
                return "api/documents/check_document_by_location_uuid";
            }
        }
        /// <summary>
        /// Only the file name is encoded. md5 and folderId go in as given, and machine_id comes
        /// from the inherited _machine.
        /// </summary>
        public string SyncTestFile(string md5, string folderId, string fileName)
        {
            return $"/api/documents/sync_test/v2?machine_id={_machine}&md5={md5}&location={folderId}&filename={WebUtility.UrlEncode(fileName)}";
        }
        public string RenameFilebox
        {
            get { return "/api/documents/relocate_filebox"; }
        }
        /// <summary>
        /// GetSyncDirectories and PutSyncDirectories build the same machine-specific path.
        /// </summary>
        public string GetSyncDirectories
        {
            get { return $"/api/badge/{_machine}/directories_v2"; }
        }
        public string PutSyncDirectories
        {
            get { return $"/api/badge/{_machine}/directories_v2"; }
        }
        public string UpdateDirectoriesStatuses
        {
            get { return "/api/badge/update_directories_status"; }
        }
        /// <summary>
        /// Repeats id once per element; for example, [3, 5] gives "api/templates?id=3&amp;id=5". An
        /// empty list leaves a bare "id=", and a null list makes string.Join throw
        /// ArgumentNullException. MetricsByIds, FunctionsByIds and GlobalFiltersByIds build their
        /// queries the same way.
        /// </summary>
        public string TemplatesByIds(List<int> ids)
        {
            return "api/templates?id=" + string.Join("&id=", ids);
        }
        public string AddLogs
        {
            get { return "/api/logs/add_log"; }
        }
        public string GetLastLogs
        {
            get { return "/api/badge/polling"; }
        }
        /// <summary>
        /// Lives at the root as /health, outside the api prefix.
        /// </summary>
        public string Health
        {
            get { return "/health"; }
        }
        public string Login
        {
            get { return "/api/badge/login"; }
        }
        public string TestDownload
        {
            get { return "api/get_test_download_files"; }
        }
        public string TestUpload
        {
            get { return "api/test_upload"; }
        }
        public string CommandsPolling
        {
            get { return "/api/badge/polling_cache_commands"; }
        }

        public string UpdateCommand(int id)
        {
            return $"/api/badge/commands/{id}";
        }
        public string Integrations
        {
            get { return "/api/it/integrations"; }
        }
        public string GetWidgetFilterField(int fieldId)
        {
            return $"/api/dashboards/field/{fieldId}/data";
        }
        /// <summary>
        /// The global filter paths use dashboard segment 0 rather than a caller-supplied id, while
        /// CreateGlobalFilter takes one.
        /// </summary>
        public string GetGlobalFilter(int filterId)
        {
            return $"/api/dashboards/0/filters/{filterId}";
        }
        public string GetGlobalFilterValues(int filterId)
        {
            return $"/api/dashboards/0/filters/{filterId}/data";
        }
        public string CreateGlobalFilter(int dashboardId)
        {
            return $"/api/dashboards/{dashboardId}/filters";
        }
        /// <summary>
        /// Private base path that is exposed only through SubVersionToDocumentNoToken with its
        /// query appended.
        /// </summary>
        private string SubVersionToDocument(int documentId)
        {
            return $"/api/documents/{documentId}/versions";
        }
        /// <summary>
        /// Sheet name and coordinate are URL-encoded, so characters such as
        /// "&amp;" or "#" in a sheet name cannot split or truncate the query.
        /// </summary>
        public string GetLogicalId(int documentVersionId, string sheetName, string coordinate)
        {
            return $"/api/cells/cell2lid?document_version_id={documentVersionId}&sheet_name={WebUtility.UrlEncode(sheetName)}&coordinate={WebUtility.UrlEncode(coordinate)}";
        }
        public string GetTemplate(int id)
        {
            return $"/api/templates/{id}";
        }
        public string GetTemplateDrillDown(int id)
        {
            return $"/api/templates/{id}/drilldown";
        }
        /// <summary>
        /// gets template related documents and integrations
        /// </summary>
        public string GetTemplateExecutionGraph(int id)
        {
            return $"/api/templates/{id}/execution_graph";
        }

        public string AllTemplates
        {
            get { return $"/api/templates"; }
        }

        /// <summary>
        /// dpi goes in as a number, compressImage is written with ToLowerString, and b64 and
        /// noDownload are fixed to true.
        /// </summary>
        public string GetWidgetImage(int id, int dpi, bool compressImage)
        {
            return $"/api/dashboards/widgets/{id}/data_image?b64=true&noDownload=true&dpi={dpi}&compress_images={compressImage.ToLowerString()}";
        }
        /// <summary>
        /// Uses the same fixed b64 and noDownload flags as GetWidgetImage, but offers no dpi or
        /// compression choice.
        /// </summary>
        public string GetWidgetImageAndAiText(int id)
        {
            return $"/api/dashboards/widgets/{id}/image_text_data/v2?b64=true&noDownload=true";
        }
        public string GetLogo()
        {
            return "/api/it/organizations/get_logo";
        }
        /// <summary>
        /// Uses dashboard segment 0 like the global filter paths, while PrepareImagesAndAiText
        /// drops the dashboard segment and uses v2.
        /// </summary>
        public string PrepareImages
        {
            get { return $"/api/dashboards/0/prepare"; }
        }
        public string PrepareImagesAndAiText
        {
            get { return $"/api/dashboards/prepare/v2"; }
        }

        /// <summary>
        /// Returns the version file by id directly under documents. GetVersionValuesOnly instead
        /// uses the versions path and adds only_values=true.
        /// </summary>
        public string GetVersion(int id)
        {
            return $"/api/documents/{id}/file";
        }
        public string GetVersionValuesOnly(int versionId)
        {
            return $"api/documents/versions/{versionId}/file?only_values=true";
        }
        public string GetReportExcel(int id)
        {
            return $"/api/dashboards/report/{id}";
        }
        /// <summary>
        /// Shares GetReportExcel's path and differs only by the report_type query. GetBudgetExcel
        /// returns exactly the GetReportExcel path.
        /// </summary>
        public string GetDrillDownCsv(int id)
        {
            return $"/api/dashboards/report/{id}?report_type=drill_down_report";
        }
        public string GetBudgetExcel(int id)
        {
            return $"/api/dashboards/report/{id}";
        }
        public string GetDataSelector(int id)
        {
            return $"/api/templates/fields_selectors/{id}";
        }
        public string GetDataSelectors
        {
            get { return $"/api/templates/fields_selectors"; }
        }
        public string DocumentsWithIntegration
        {
            get { return $"/api/documents/with_data_query"; }
        }
        public string RenderQuery(int id)
        {
            return $"/api/data_integrations/queries/{id}/render";
        }
        public string DataIntegration(int id)
        {
            return $"/api/data_integrations/{id}";
        }
        public string SyncServiceTestReply
        {
            get { return $"api/data_integrations/sync_service_test"; }
        }
        public string GetDocumentPassword(int docId)
        {
            return $"api/documents/{docId}/password";
        }

        /// <summary>
        /// Builds the latest-version lookup. The cycle is Base64 of its UTF-8 bytes so any text
        /// survives the query, e.g. cycle "Q1" and time 1700000000 give
        /// "?cycle=UTE%3D&amp;date_tag_value=1700000000".
        /// </summary>
        public string GetLatestForDocument(int documentId, long? timeValue, string cycle)
        {
            StringBuilder url = new StringBuilder($"api/documents/{documentId}/versions/latestid");

            // An empty or null cycle adds nothing. The Base64 text is URL-encoded as well, because
            // Base64 can contain '+', '/' and '='.
            if (!cycle.IsNullOrEmpty())
            {
                byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(cycle);
                url.Append("?cycle=" + WebUtility.UrlEncode(Convert.ToBase64String(plainTextBytes)));
            }

            if (timeValue.HasValue)
            {
                // The separator mirrors the cycle test above: it is '?' when no query was started
                // and '&' otherwise. With neither a cycle nor a time the result is the bare path,
                // for example "api/documents/42/versions/latestid".
                url.Append(cycle.IsNullOrEmpty() ? $"?date_tag_value={timeValue}" : $"&date_tag_value={timeValue}");
            }

            return url.ToString();
        }

        /// <summary>
        /// Returns the UploadFileToDocument path for the same file name.
        /// </summary>
        public string UploadFileToDocumentSync(string fileName)
        {
            return UploadFileToDocument(fileName) ?? "";
        }

        public string Usage
        {
            get { return $"api/events/usage"; }
        }
        public string AddinPolling
        {
            get { return $"api/badge/addin_polling"; }
        }
        public string AddinHeartbeat
        {
            get { return $"api/badge/heartbeat"; }
        }
        public string DataQueryError(int documentId)
        {
            return $"api/documents/{documentId}/data_query_error";
        }

        public string FunctionData(int functionId)
        {
            return $"api/functions/{functionId}/data";
        }
        /// <summary>
        /// cacheKey goes into the query unencoded, so it must already be query-safe; the same holds
        /// for every cacheKey parameter here.
        /// </summary>
        public string FunctionDataV2(int functionId, string cacheKey)
        {
            return $"api/functions/{functionId}/data/v2?cache_key={cacheKey}";
        }

        public string FunctionSchema(int functionId)
        {
            return $"api/functions/{functionId}";
        }
        public string GetFunctionFilterFieldsValues(int functionId)
        {
            return $"/api/functions/{functionId}/fields_values";
        }
        /// <summary>
        /// The path segment is upper-case "V2", unlike the lower-case v2 in FunctionDataV2.
        /// </summary>
        public string GetFunctionFilterFieldsValuesV2(int functionId, string cacheKey)
        {
            return $"/api/functions/{functionId}/fields_values/V2?cache_key={cacheKey}";
        }

        public string AllFunctions
        {
            get { return "api/functions"; }
        }

        public string MetricDataV2(int metricId, string cacheKey)
        {
            return $"api/metrics/{metricId}/data/v2?cache_key={cacheKey}";
        }
        public string AllMetrics
        {
            get { return $"api/insights/metrics"; }
        }
        public string MetricsByIds(List<int> ids)
        {
            return "api/insights/metrics?id=" + string.Join("&id=", ids);
        }

        public string MetricDrillDown(int metricId, string cacheKey)
        {
            return $"api/metrics/{metricId}/drilldown?cache_key={cacheKey}";
        }
        public string MetricDrillDownExport(int metricId, string cacheKey)
        {
            return $"api/metrics/{metricId}/drilldown/export?cache_key={cacheKey}";
        }

        public string FunctionsByIds(List<int> ids)
        {
            return "api/functions?id=" + string.Join("&id=", ids);
        }
        public string GlobalFiltersByIds(List<int> ids)
        {
            return $"/api/dashboards/0/filters?id=" + string.Join("&id=", ids);
        }
        public string PersonalConfiguration
        {
            // The only path here under /bo instead of /api.
            get { return $"/bo/user/personal_config"; }
        }
        public string GetDocumentsV2WithoutVersions
        {
            get
            {
                return $"api/documents/v2?include_versions=False";
            }
        }
        public string GetFileboxTags
        {
            get
            {
                return $"api/documents/filebox_tags";
            }
        }
        public string GetDocumentVersionTags
        {
            get
            {
                return $"api/documents/versions/tags";
            }
        }

        public string GetDocumentsMini
        {
            get { return $"api/documents/mini"; }
        }
        /// <summary>
        /// The path of the server-version endpoint, not a version value.
        /// </summary>
        public string ServerVersion
        {
            get
            {
                return $"/api/it/server_version";
            }
        }


    }
}
