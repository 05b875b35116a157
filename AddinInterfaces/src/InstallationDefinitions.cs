/*
 * Holds the name of the install directory registry value.
 */
namespace AddinInterfaces
{
    public static class InstallationDefinitions
    {
        public const string InstallDirRegValue = "InstallDir";
    }
}
