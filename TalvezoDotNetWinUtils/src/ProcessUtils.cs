/*
 * Finds, waits for and kills processes by name, runs programs and cmd.exe command lines to get
 * their exit codes, and starts, stops and restarts Windows services through sc. Name matching goes
 * through TrimExeExt, so "Excel.EXE" and "excel" match the same ProcessName, and some methods keep
 * only processes in the caller's session. RunProcessAndGetExitCode is the core launcher.
 * RunProcess turns its exit code into a success flag, and ControlService, CopyFile and
 * OpenFileExplorer build cmd.exe or explorer.exe calls on top of it. Service operations wrap
 * ControlService in Retry.DoWithRetry, StopService can fall back to killing the service's
 * executable, and the Async variants only move the blocking calls onto the thread pool.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;

namespace Talvezo.DotNet.WinUtils
{
    public static class ProcessUtils
    {
        /// <summary>
        /// These names keep the .exe extension; the lookup methods strip it through TrimExeExt
        /// before comparing with Process.ProcessName.
        /// </summary>
        public static string EXCEL_EXE = "excel.exe";
        public static string EXPLORER_EXE = "explorer.exe";
        public static string CMD_EXE = "cmd.exe";

        // errors
        public static int SERVICE_ALREADY_RUNNING = 0x420;
        public static int SERVICE_NOT_RUNNING = 0x426;
        public static int PROCESS_SUCCESS = 0;

        /// <summary>
        /// Stopping accepts SERVICE_NOT_RUNNING as well as success, so a service that is already
        /// stopped counts as stopped.
        /// </summary>
        public static int[] STOP_SERVICE_EXIT_CODES = { PROCESS_SUCCESS, SERVICE_NOT_RUNNING };
        /// <summary>
        /// Starting accepts only PROCESS_SUCCESS; SERVICE_ALREADY_RUNNING or any other exit code
        /// makes the attempt report failure.
        /// </summary>
        public static int[] START_SERVICE_EXIT_CODES = { PROCESS_SUCCESS };

        /// <summary>
        /// Polls for the named process in the caller's session on a thread-pool task, once a second
        /// and at most 15 times, and races that task against Task.Delay(timeToWait) milliseconds.
        /// onTimeOut runs only when the delay finishes first, and the polling task is not cancelled
        /// then. Example: with timeToWait 5000 and the process still running, the callback runs
        /// after about 5 s; with timeToWait 30000, polling gives up after about 15 s and the method
        /// returns without the callback.
        /// </summary>
        public static async Task WaitForProcessExitInCurrentSession(string name, int timeToWait, OnProcessExitTimeout onTimeOut)
        {
            Task tsk = Task.Run(() =>
            {
                try
                {
                    for (int i = 0; (IsProcessRunningForCurrentSession(name) && (i < 15)); i++)
                    {
                        LogHelper.Info($"Waiting for {name} {i}");

                        System.Threading.Thread.Sleep(1000);
                    }
                }
                catch (Exception ex)
                {
                    // An error while enumerating processes is logged and ends the polling, which
                    // then counts as the task finishing.
                    ExceptionUtils.LogExceptionError(ex, "Error writing " + name, null, true);
                }
            });

            if (await Task.WhenAny(tsk, Task.Delay(timeToWait)) != tsk)
            {
                onTimeOut();
            }
        }

        /// <summary>
        /// Callback that WaitForProcessExitInCurrentSession invokes when the wait time runs out
        /// before the process is gone.
        /// </summary>
        public delegate void OnProcessExitTimeout();


        /// <summary>
        /// Keeps only processes whose SessionId equals this process's, so instances in other
        /// logged-on sessions are ignored.
        /// </summary>
        public static bool IsProcessRunningForCurrentSession(string name)
        {
            int ourSessionId = Process.GetCurrentProcess().SessionId;

            Process[] processes = Process.GetProcesses()
                .Where(b => b.SessionId == ourSessionId)
                .ToArray();

            return IsProcessRunning(name, processes);
        }

        /// <summary>
        /// Trims and lowercases the name, then returns true at the first process whose ProcessName
        /// matches it through CmpNoCase; an empty array gives false.
        /// </summary>
        private static bool IsProcessRunning(string name, Process[] processes)
        {
            string cname = TrimExeExt(name);

            foreach (Process p in processes)
            {
                if (p.ProcessName.CmpNoCase(cname))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same check over every process on the machine, in all sessions.
        /// </summary>
        public static bool IsProcessRunning(string name)
        {
            return IsProcessRunning(name, Process.GetProcesses());
        }

        /// <summary>
        /// Kills each entry in processes whose ProcessName matches name. The name is compared as
        /// given, so callers pass it already trimmed. A failure on one process is logged and makes
        /// the result false but does not stop the loop. A null name gives false and an empty array
        /// gives true.
        /// </summary>
        public static bool KillProcessesByName(string name, Process[] processes)
        {
            if (name == null)
            {
                return false;
            }

            bool result = true;

            foreach (Process process in processes)
            {
                try
                {
                    if (process.ProcessName.CmpNoCase(name))
                    {
                        process.Kill();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionUtils.LogExceptionWarn(ex, "Error in kill process " + process.ProcessName, null, true);
                    result = false;
                }
            }

            return result;
        }

        /// <returns>true if succeeded to kill all process</returns>
        public static bool KillProcessesByNameForCurrentSession(string name)
        {
            // Filtering by session and name happens here, so KillProcessesByName receives only
            // matching processes; if none are found, the empty array yields true.
            string ourName = TrimExeExt(name);

            int ourSessionId = Process.GetCurrentProcess().SessionId;

            Process[] processes = Process.GetProcesses()
                .Where(b => (b.SessionId == ourSessionId) && ourName.CmpNoCase(b.ProcessName))
                .ToArray();

            return KillProcessesByName(ourName, processes);
        }

        /// <returns>true if succeeded to kill all process</returns>
        public static bool KillProcessesByName(string name)
        {
            // GetProcessesByName expects the name without .exe, hence the trim.
            string cname = TrimExeExt(name);

            Process[] processes = Process.GetProcessesByName(cname);

            // Unlike the session variant, finding no process returns false rather than true.
            if (processes.Length == 0)
            {
                return false;
            }

            return KillProcessesByName(cname, processes);
        }

        /// <summary>
        /// Lowercases the name and drops a trailing .exe: "Excel.EXE" becomes "excel", "notepad"
        /// stays "notepad", and null stays null.
        /// </summary>
        private static string TrimExeExt(string processName)
        {
            string lowerName = processName?.ToLower();
            return (lowerName != null && lowerName.EndsWith(".exe")) ? lowerName.Substring(0, lowerName.Length - 4) : lowerName;
        }


        /// <summary>
        /// Runs cmdLine as the arguments of cmd.exe with no window and all three standard streams
        /// redirected. Each output and error line is echoed to the console with an output&gt;&gt;
        /// or error&gt;&gt; prefix. Returns -1 when Start reports failure, 0 right after launch
        /// when wait is false, and otherwise the exit code after the process ends.
        /// </summary>
        public static int RunCmdLineGetExitCode(string cmdLine, bool showWnd, bool wait, string workingDir = null, bool shellExec = false,
            bool createNoWindow = false)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = CMD_EXE,
                Arguments = cmdLine,
                WorkingDirectory = workingDir,
                UseShellExecute = false,
                CreateNoWindow = true,
                // REF https://stackoverflow.com/questions/9847087/process-standardoutput-readtoend-freezes
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            string path = startInfo.Environment["PATH"];

            LogHelper.Debug($"RunProcessAndGetExitCode {startInfo.FileName}, Arguments={startInfo.Arguments}, UseShellExecute={startInfo.UseShellExecute}, CreateNoWindow={startInfo.CreateNoWindow}");

            Process proc = new Process { StartInfo = startInfo };

            if (!proc.Start())
            {
                LogHelper.Error("RunProcessAndGetExitCode -> Error running process " + startInfo.FileName + ", " +
                                startInfo.Arguments);
                return -1;
            }

            // Output is read asynchronously, also when not waiting. Otherwise a child that fills
            // the redirected pipe would block, and WaitForExit would never return.
            proc.OutputDataReceived += (sender, e) => Console.WriteLine("output>>" + e.Data);
            proc.BeginOutputReadLine();
            proc.ErrorDataReceived += (sender, e) => Console.WriteLine("error>>" + e.Data);
            proc.BeginErrorReadLine();

            if (!wait)
            {
                return 0;
            }

            proc.WaitForExit();

            int exitCode = proc.ExitCode;

            Console.WriteLine("ExitCode: {0}", exitCode);

            LogHelper.Debug($"RunProcessAndGetExitCode -> After run: exit code={exitCode}");

            // Close frees the process resources; ExitCode is read before it because it cannot be
            // read afterwards.
            proc.Close();

            return exitCode;
        }


        /// <summary>
        /// Starts path with cmdLine, hidden unless showWnd is set. It follows the same return
        /// convention as RunCmdLineGetExitCode: -1 when Start fails, 0 when not waiting, otherwise
        /// the exit code. Nothing is redirected here, so waiting needs no pipe reading.
        /// </summary>
        public static int RunProcessAndGetExitCode(string path, string cmdLine, bool showWnd, bool wait, string workingDir = null, bool shellExec = false,
            bool createNoWindow = false)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                WindowStyle = showWnd ? System.Diagnostics.ProcessWindowStyle.Normal : System.Diagnostics.ProcessWindowStyle.Hidden,
                FileName = path,
                Arguments = cmdLine,
                WorkingDirectory = workingDir,
                UseShellExecute = shellExec,
                // ignored CreateNoWindow if UseShellExecute=true
                CreateNoWindow = createNoWindow
            };

            LogHelper.Debug($"RunProcessAndGetExitCode {startInfo.FileName}, Arguments={startInfo.Arguments}, UseShellExecute={startInfo.UseShellExecute}, CreateNoWindow={startInfo.CreateNoWindow}");

            Process proc = new Process {StartInfo = startInfo};

            if (!proc.Start())
            {
                LogHelper.Error("RunProcessAndGetExitCode -> Error running process " + startInfo.FileName + ", " +
                                startInfo.Arguments);
                return -1;
            }

            // This 0 only means the process was launched; RunProcess and ShellRun read it as
            // success.
            if (!wait)
            {
                return 0;
            }

            proc.WaitForExit();

            LogHelper.Debug($"RunProcessAndGetExitCode -> After run: exit code={proc.ExitCode}");

            return proc.ExitCode;
        }

        /// <summary>
        /// Extension on the executable path that runs it without shell execute and turns the exit
        /// code into a flag. With validReturnCodes null only 0 passes; with { 0,
        /// SERVICE_NOT_RUNNING }, an exit code of 0x426 also passes. When wait is false the
        /// launcher's 0 gives true, and a failed Start's -1 gives false unless -1 is listed.
        /// </summary>
        public static bool RunProcess(this string path, string cmdLine, bool showWnd, bool wait, string workingDir = null, int[] validReturnCodes = null,
            bool createNoWindow = false)
        {
            int exitCode = RunProcessAndGetExitCode(path, cmdLine, showWnd, wait, workingDir, false, createNoWindow);
            if (validReturnCodes == null)
            {
                return (exitCode == 0);
            }

            return validReturnCodes.Contains(exitCode);
        }

        /// <summary>
        /// Runs through the shell, so path may also be a file the shell opens with its associated
        /// program; only exit code 0 counts as success.
        /// </summary>
        public static bool ShellRun(string path, string cmdLine, bool showWnd, bool wait, string workingDir = null)
        {
            return (RunProcessAndGetExitCode(path, cmdLine, showWnd, wait, workingDir, true) == 0);
        }

        /// <summary>
        /// Opens explorer.exe on directory, visible and not waited on, so the result only reflects
        /// whether the launch succeeded.
        /// </summary>
        public static bool OpenFileExplorer(string directory)
        {
            return RunProcess(EXPLORER_EXE, directory, true, false);
        }

        /// <summary>
        /// Builds cmd.exe /C sc &lt;operation&gt; "&lt;name&gt;", hidden, and waits for it. Double
        /// quotes are removed from the name so it cannot close the quoted argument: My"Svc becomes
        /// "MySvc". The exit code that cmd passes back is checked against validReturnCodes.
        /// </summary>
        private static bool ControlService(string serviceName, string operation, int[] validReturnCodes)
        {
            return RunProcess(CMD_EXE, $"/C sc {operation} \"{serviceName?.Replace("\"", string.Empty)}\"", false, true, null, validReturnCodes);
        }

        /// <summary>
        /// Copies with cmd's copy command, with quotes stripped from both paths as in
        /// ControlService. It uses no console window and waits for the exit code. Each attempt goes
        /// through Retry.DoWithRetry with DateUtils.Seconds2, and only exit code 0 counts.
        /// </summary>
        public static bool CopyFile(string source, string target, int attempts = 1)
        {
            return Retry.DoWithRetry(() => RunProcess(CMD_EXE, $"/C copy \"{source?.Replace("\"", string.Empty)}\" \"{target?.Replace("\"", string.Empty)}\"", false, true, null, null, true), DateUtils.Seconds2, attempts);
        }

        /// <summary>
        /// Runs sc start through Retry.DoWithRetry with DateUtils.Seconds1 and the given attempts;
        /// any exception is logged and reported as false.
        /// </summary>
        public static bool StartService(string serviceName, int attempts = 1)
        {
            try
            {
                // start service

                return Retry.DoWithRetry(() => ControlService(serviceName, "start", START_SERVICE_EXIT_CODES), DateUtils.Seconds1, attempts);
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "Exception in start service " + serviceName, null, true);
            }

            return false;
        }

        /// <summary>
        /// Only moves the blocking StartService call onto the thread pool and returns its result
        /// unchanged.
        /// </summary>
        public static async Task<bool> StartServiceAsync(string serviceName, int attempts = 1)
        {
            return await Task.Run(() => StartService(serviceName, attempts));
        }

        /// <summary>
        /// Only 1 chance to know that the process was stopped - 
        /// IF we use retry, retry will try again and it will get error=1062
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="attempts"></param>
        /// <param name="exeName"></param>
        /// <returns></returns>
        public static bool StopService(string serviceName, int attempts = 1, string exeName = null)
        {
            // Without exeName, the result is just the outcome of sc stop. With exeName, the method
            // then waits up to DateUtils.Seconds10 for the Stopped status. If that wait throws, as
            // ServiceController does on timeout or for an unknown service, the executable is
            // killed by name and the stop is reported as true whatever the kill returned.
            try
            {
                // stop service, might fail when another procces tried too

                bool b = Retry.DoWithRetry(() => ControlService(serviceName, "stop", STOP_SERVICE_EXIT_CODES), DateUtils.Seconds1, attempts);
                if (string.IsNullOrWhiteSpace(exeName) == false)
                {
                    bool retryWating = false;
                    try
                    {
                        ServiceController contoller = new ServiceController(serviceName);
                        contoller.WaitForStatus(ServiceControllerStatus.Stopped, DateUtils.Seconds10);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Warn("Failed to wait for Stopped State. " + serviceName + ". Kill " + exeName + ". err=" + ex.Message);
                        retryWating = true;
                    }

                    if (retryWating)
                    {
                        LogHelper.Info("Failed to StopService " + serviceName + ". Kill " + exeName);

                        KillProcessesByName(exeName);

                        b = true;
                    }
                }

                return b;
            }
            catch (Exception ex)
            {
                // Exceptions from sc, Retry or the kill end the method with false.
                LogHelper.Error("Exception in stop service " + serviceName + ", err=" + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Thread-pool wrapper around StopService; the same applies to RestartServiceAsync below
        /// with RestartService.
        /// </summary>
        public static async Task<bool> StopServiceAsync(string serviceName, int attempts = 1, string exeName = null)
        {
            return await Task.Run(() => StopService(serviceName, attempts, exeName));
        }

        public static async Task<bool> RestartServiceAsync(string serviceName, int attempts = 1, string exeName = null)
        {
            return await Task.Run(() => RestartService(serviceName, attempts, exeName));
        }

        /// <summary>
        /// Stops with one attempt per call, passing exeName through, and Retry.DoWithRetry repeats
        /// this up to attempts times. Only when stopping reports true is the service started the
        /// same way. A failed stop or any exception returns false without starting.
        /// </summary>
        public static bool RestartService(string serviceName, int attempts = 1, string exeName = null)
        {
            try
            {
                // stop service, might fail when another procces tried too

                if (Retry.DoWithRetry(() => StopService(serviceName, 1, exeName), DateUtils.Seconds1, attempts))
                {
                    // start service

                    return Retry.DoWithRetry(() => StartService(serviceName, 1), DateUtils.Seconds1, attempts);
                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "Exception in restart service " + serviceName, null, true);
            }

            return false;
        }

    }
}
