/*
 * Holds one file record as a data contract, so a DataContractSerializer can read or write every
 * property listed here.
 */
using System.Runtime.Serialization;

namespace LormeVio.Models
{
  /// <summary>
  /// No DataMember sets a Name, so the serialized keys keep these exact snake_case spellings, and
  /// renaming a property changes the stored format.
  /// </summary>
  [DataContract]
  public class FileBox
  {
    [DataMember]
    public string name { get; set; }
    [DataMember]
    public string file_format { get; set; }
    [DataMember]
    public string document_name { get; set; }
    [DataMember]
    public string location_uuid { get; set; }
    [DataMember]
    public string filename { get; set; }
    [DataMember]
    public string path { get; set; }
    [DataMember]
    public string machine_id { get; set; }
    [DataMember]
    public bool auto_save { get; set; }
    [DataMember]
    public bool location_based { get; set; }
    [DataMember]
    public bool auto_sync { get; set; }
    [DataMember]
    public string inode { get; set; }
    [DataMember]
    public string drive { get; set; }
    [DataMember]
    public string parent_inode { get; set; }
    [DataMember]
    public long dir_created_timestamp { get; set; }
  }
}
