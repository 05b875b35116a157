using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Filebox
{
    /// <summary>
    /// DataMember names follow the snake_case JSON field names.
    /// </summary>
    [DataContract]
    public class DocumentMini
    {
        [DataMember(Name = "id")] public int Id { get; set; }

        /// <summary>
        /// This is nullable so that a null or absent parent deserializes without error.
        /// </summary>
        [DataMember(Name = "parent")] public int? Parent { get; set; }

        [DataMember(Name = "name")] public string Name { get; set; }

        [DataMember(Name = "is_folder")] public bool IsFolder { get; set; }

        [DataMember(Name = "is_process_root")] public bool IsProcessRoot { get; set; }

        [DataMember(Name = "use_type")] public string UseType { get; set; }

        [DataMember(Name = "kinds")] public List<string> Kinds { get; set; }

        [DataMember(Name = "report_format")] public string ReportFormat { get; set; }
    }

    [DataContract]
    public class DocumentMiniList : List<DocumentMini>
    {
    }

    [DataContract]
    public class FileboxInfo : WidgetExternalInfo
    {
        [DataMember(Name = "use_type")] public string UseType { get; set; }
    }
}
