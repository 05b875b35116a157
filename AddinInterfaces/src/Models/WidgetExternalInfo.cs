/*
 * Carries what a client sends about a widget or document: ids, names, tags, versions, the widget
 * schema and exported table rows. Tags and their configuration arrive as JSON strings and become
 * objects only in Init, so callers read Tags and TagsConfig after calling it.
 * FxConversionExternalInfo adds a currency code to the same payload, and
 * ExportElectronTableDataList holds one row of untyped cells.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyncInterfaces.Models;

namespace AddinInterfaces.Models;

[DataContract]
public class WidgetExternalInfo
{
    [DataMember(Name = "addDatePickerToExcel")] public bool AddDatePickerToExcel { get; set; } = true;
    public WidgetExternalInfo() { }
    public WidgetExternalInfo(int fileBoxId) { __FileBoxId = fileBoxId; }

    /// <summary>
    /// A positive file-box id wins; otherwise the plain id is used, so fileBoxId 0 and id 9 give 9.
    /// </summary>
    public int ContextId =>
        __FileBoxId > 0 ? __FileBoxId : __Id;

    /// <summary>
    /// Command has no DataMember, so it is set in code rather than read from the payload, like
    /// TagsConfig.
    /// </summary>
    public string Command { get; set; }
    [DataMember(Name = "fileBoxId")] public int __FileBoxId { get; set; }
    [DataMember(Name = "id")] public int __Id { get; set; }
    [DataMember(Name = "name")] public string FunctionName { get; set; }
    [DataMember(Name = "document_name")] public string DocumentName { get; set; }
    [DataMember(Name = "path")] public string Path { get; set; }
    [DataMember(Name = "tags_str")] public string TagsStr { get; set; }
    [DataMember(Name = "tags_config_str")] public string TagsConfigStr { get; set; }
    [DataMember(Name = "format")] public string Format { get; set; }
    [DataMember(Name = "title")] public string Title { get; set; }
    [DataMember(Name = "currentDate")] public long? CurrentDate { get; set; }
    [DataMember(Name = "versions_ids")] public List<int> VersionsIds { get; set; }
    [DataMember(Name = "action")] public string Action { get; set; }
    [DataMember(Name = "tags")] public TagsValues Tags { get; set; }
    [DataMember(Name = "parent")] public int? Parent { get; set; }
    [DataMember(Name = "function_list")] public List<List<string>> FunctionsList { get; set; }
    [DataMember(Name = "function")] public WidgetSchema Function { get; set; }
    [DataMember(Name = "scenario")] public string Scenario { get; set; }
    [DataMember(Name = "data")] public List<ExportElectronTableDataList> Data { get; set; }

    /// <summary>
    /// Case-insensitive check for the two action strings that signal the client was closed by the
    /// user or the desktop app quit.
    /// </summary>
    public bool IsClosed() =>
        Action.CmpNoCase("webClientClosed_byUser") || Action.CmpNoCase("desktopApp_quit");

    /// <summary>
    /// Each parse runs in its own try block and only for non-blank strings, so a blank string keeps
    /// whatever Tags or TagsConfig already hold.
    /// </summary>
    public void Init()
    {
        try {
            if (!TagsStr.IsNullOrWhiteSpace()) {
                Tags = JsonUtils.Deserialize<TagsValues>(TagsStr);
            }
        } catch (Exception ex) {
            ExceptionUtils.LogExceptionError(ex, "Error parsing tags", throwException: true);
        }

        try {
            if (!TagsConfigStr.IsNullOrWhiteSpace()) {
                TagsConfig = JsonUtils.Deserialize<TagConfs>(TagsConfigStr);
            }
        } catch (Exception ex) {
            ExceptionUtils.LogExceptionError(ex, "Error parsing tags config", throwException: true);
        }
    }

    public TagConfs TagsConfig { get; set; }
}

[DataContract]
public class FxConversionExternalInfo : WidgetExternalInfo
{
    [DataMember(Name = "currency_code")] public string CurrencyCode { get; set; }
    public FxConversionExternalInfo() { }
}

[DataContract]
public class ExportElectronTableDataList : List<object>
{
    public ExportElectronTableDataList() { }
}
