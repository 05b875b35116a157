/*
 * Declares a way to launch an external process, with options to show its window and to wait for
 * it.
 */
namespace AddinInterfaces.Interfaces
{
    public interface IProcessManager
    {
        bool ShellRun(string path, string cmdLine, bool showWnd, bool wait, string workingDir = null);
    }
}
