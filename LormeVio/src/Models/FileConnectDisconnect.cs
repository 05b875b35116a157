/*
 * Plain pair of file and guid strings with no serialization attributes.
 */
namespace LormeVio.Models
{
  public class FileConnectDisconnect
  {
    public string file { get; set; }
    public string guid { get; set; }
  }
}
