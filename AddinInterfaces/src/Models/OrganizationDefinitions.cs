/*
 * Holds two organization-level flag keys as const strings.
 */
namespace AddinInterfaces.Models
{
    public static class OrganizationDefinitions
    {
        public const string UseNewTablePermission = "use_new_table_perms";
        public const string PlanningForContributors = "planning_for_contributors";
    }
}
