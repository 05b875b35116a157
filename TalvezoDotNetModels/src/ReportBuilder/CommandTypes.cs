/*
 * Six lowercase command type strings; the multiword ones use underscores, such as "move_bulk" and
 * "delete_bulk".
 */
namespace Talvezo.DotNet.Models.ReportBuilder
{
    public static class CommandTypes
    {
        public const string Delete = "delete";
        public const string Update = "update";
        public const string Insert = "insert";
        public const string MoveBulk = "move_bulk";
        public const string UpdateStyles = "update_styles";
        public const string DeleteBulk = "delete_bulk";
    }
}
