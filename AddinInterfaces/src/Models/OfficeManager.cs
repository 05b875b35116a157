/*
 * Declares the data-contract models exchanged with the server for documents, dashboards, published
 * widgets and downloaded files. Each DataMember name gives the JSON key that a property maps to.
 * Extension checks tell whether a context, a downloaded file or an image result can be used.
 * DoDecode HTML-decodes dashboard names in place, and the list type runs it on every item.
 */
using Talvezo.DotNet.Utils;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using SyncInterfaces.Interfaces;
using System.Linq;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Models;
using System.Drawing;
using System.IO;
using AddinInterfaces.Models.Filters;

namespace AddinInterfaces.Models
{
    [DataContract]
    public class DocumentPassword
    {
        /// <summary>
        /// This property has no DataMember, so contract-based serialization of this class leaves
        /// DocId out and exchanges only the password key.
        /// </summary>
        public int DocId {get;set;}

        [DataMember(Name = "passwd")] public string Password { get; set; }
    }

    [DataContract]
    public class LogicalId
    {
        [DataMember(Name = "lid")] public string LID { get; set; }

        [DataMember(Name = "coordinate")] public string Coordinate { get; set; }
    }

    [DataContract]
    public class CellValue
    {
        [DataMember(Name = "value")] public string Value { get; set; }
    }

    [DataContract]
    public class DownloadedFileData
    {
        [DataMember(Name = "image")] public string Path { get; set; }
    }

    [DataContract]
    public class PublishItemLink
    {
        [DataMember(Name = "widget_id")] public int WidgetId { get; set; }
    }

    [DataContract]
    public class Dashboard: ISafeJsonValues
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        public void DoDecode()
        {
            Name = Name.HtmlDecode();
        }
    }

    public class DashboardInput
    {
        public string name { get; set; }
    }

    [DataContract]
    public class Dashboards : List<Dashboard>, ISafeJsonValues
    {
        public void DoDecode()
        {
            this.ForEach(a => a.DoDecode());
        }
    }

    [DataContract]
    public class PublishItemWidget
    {
        [DataMember(Name = "id")] public int Id { get; set; }

        /// <summary>
        /// The payload's name key lands in NameRangeName and widget_id in WidgetIdRet, while id is
        /// a separate value.
        /// </summary>
        [DataMember(Name = "name")] public string NameRangeName { get; set; }

        [DataMember(Name = "widget_name")] public string WidgetName { get; set; }

        [DataMember(Name = "sheet_name")] public string SheetName { get; set; }

        [DataMember(Name = "dashboard_id")] public int? DashBoardId { get; set; }

        [DataMember(Name = "type")] public string Type { get; set; }

        [DataMember(Name = "widget_id")] public int WidgetIdRet { get; set; }

        [DataMember(Name = "dashboard_name")] public string DashboardName { get; set; }
        
        [DataMember(Name = "source_file")]
        public string SourceFile { get; set; }
    }

    public class LoadFileResult
    {
        public bool Success { get; set; }

        public MultiParamResultHttp HttpResult { get; set; }
    }

    public class ImageDPI
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "dpi")]
        public int DPI { get; set; }
    }

    public static class DownloadedFileDataHelper
    {
        public static bool IsValidContext(this WidgetExternalInfo userAction)
        {
            // A context is valid only with a positive ContextId; a null action, or a zero or
            // negative id, fails.
            return userAction != null && userAction.ContextId > 0;
        }
        public static bool IsValid(this DownloadedFileData data)
        {
            // Checks the file system at call time, so a path that was valid on download fails once
            // the file is removed.
            return data != null && !data.Path.IsNullOrWhiteSpace() && File.Exists(data.Path);
        }

        public static bool IsValid(this ImageAndInsightTextModel data)
        {
            // True when the model's image sequence has at least one item.
            return data != null && data.Image.Any();
        }
    }
}
