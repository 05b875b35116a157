/*
 * A file box name and an optional parent id, both nullable.
 */
namespace AddinInterfaces.Models.Connect
{
    public class FileBoxParams
    {
        public string? FileBoxName { get; set; }
        public int? FileBoxParent { get; set; }
    }
}
