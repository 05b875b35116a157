namespace UpdaterBL.Commands
{
    /// <summary>
    /// Details of the upgrade command: the version to install, and where its installer is,
    /// either file (relative to the server's host) or file_path (a \\server\share path or an absolute URL).
    /// </summary>
    public class UpgradeVersionDetails
    {
        public string version { get; set; }
        public string file { get; set; }
        public string file_path { get; set; }
    }
}
