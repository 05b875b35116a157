/*
 * Role names as strings; only ConnectAdmin's value carries the dr_ prefix.
 */
namespace AddinInterfaces.Models
{
    public static class RoleDefinitions
    {
        public const string Collaborator = "collaborator";
        public const string Admin = "admin";
        public const string ConnectAdmin = "dr_connect_admin";
        public const string Viewer = "viewer";
        public const string Contributor = "contributor";
    }
}
