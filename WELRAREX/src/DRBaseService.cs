/*
 * Runs a Windows service, or the same code as a console app, that serves up to MaxPipes named-pipe
 * instances under AppContext.PipeName. OnStart schedules the subclass's DoStart one second later.
 * StartPipes runs a ten-second timer whose handler fills any empty pipe slot and broadcasts a
 * pipe-connected notice. Text arriving on a pipe goes to AppContext.MessageHandler along with its
 * slot index, and SendMessage writes JSON back to one slot or to every connected one. OnStop and
 * the timer handler share _pipesSyncMutex, so slots are never rebuilt while OnStop is closing
 * them. CloseApp ends console mode by posting Enter to the process window, or exits the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using Talvezo.DotNet.WinUtils.Pipes;
using Talvezo.DotNet.WinUtils.Win32;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using Timer = System.Timers.Timer;

namespace WELRAREX
{
    /// <summary>
    /// Subclasses supply DoStart, called from the start timer with a null ConfigSettings, and
    /// UpdateConfig. AppContext must be set before OnStart, pipe setup, OnStop or CloseApp run,
    /// because each of them reads it.
    /// </summary>
    public abstract class DRBaseService : ServiceBase, INotifyAPI, IServiceControlAPI
    {
        public abstract bool DoStart(ConfigSettings configSettings);
        public abstract bool UpdateConfig(ConfigSettings configSettings);
        public IAppContext AppContext { get; set; }
        public IFileWatcherProvider FileWatcherProvider { get; set; }
        public IServiceComponent ServiceComponent { protected get; set; }

        /// <summary>
        /// Fires once, one second after OnStart. StopStartTimer stops it and sets it to null.
        /// </summary>
        protected Timer _startTimer = new Timer();
        /// <summary>
        /// Holds one slot per pipe instance, indexed 0 to MaxPipes-1. A null slot is rebuilt on the
        /// next pipe-timer tick.
        /// </summary>
        protected ServerPipe[] _serverPipes;
        /// <summary>
        /// This value sizes the slot array and is also passed to every ServerPipe as its instance
        /// count.
        /// </summary>
        protected int MaxPipes => 20;
        protected Timer _pipesTimer;
        private readonly Mutex _pipesSyncMutex = new Mutex(false);

        // console stuff
        private const int VK_RETURN = 0x0D;
        /// <summary>
        /// The message and key code that CloseApp posts to the process window to deliver an Enter
        /// key-down.
        /// </summary>
        private const int WM_KEYDOWN = 0x100;
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool SetConsoleTitle(String lpConsoleTitle);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Logs machine, OS and drive details for diagnostics, and allocates the empty pipe slots.
        /// A failure while reading drives is logged inside its own catch, so the environment lines
        /// already logged are kept.
        /// </summary>
        protected DRBaseService()
        {
            LogHelper.Info("DRBaseService");
            // setup pipes
            _serverPipes = new ServerPipe[MaxPipes];

            try
            {
                var m = System.Environment.GetEnvironmentVariables();

                LogHelper.Info($"NUMBER_OF_PROCESSORS: {m.GetValueOrDefault("NUMBER_OF_PROCESSORS", "n/a")}");
                LogHelper.Info($"PROCESSOR_ARCHITECTURE: {m.GetValueOrDefault("PROCESSOR_ARCHITECTURE", "n/a")}");
                LogHelper.Info($"PROCESSOR_IDENTIFIER: {m.GetValueOrDefault("PROCESSOR_IDENTIFIER", "n/a")}");
                LogHelper.Info($"PROCESSOR_LEVEL: {m.GetValueOrDefault("PROCESSOR_LEVEL", "n/a")}");
                LogHelper.Info($"PROCESSOR_REVISION: {m.GetValueOrDefault("PROCESSOR_REVISION", "n/a")}");
                LogHelper.Info($"Is 64-bit Process -> {System.Environment.Is64BitProcess}");
                LogHelper.Info($"Is 64-bit OS -> {System.Environment.Is64BitOperatingSystem}");
                LogHelper.Info($"OS version -> {System.Environment.OSVersion.VersionString}");
                // TickCount is in milliseconds, so a value of 90,000 logs as 90 seconds.
                LogHelper.Info($"System is up for -> {System.Environment.TickCount/1000} seconds.");
                LogHelper.Info($"Computer name -> {NetUtils.HostName}");
                LogHelper.Info($"Machine Guid -> {SystemUtils.MachineGuid}");
                LogHelper.Info($"Working Dir -> {System.Environment.CurrentDirectory}");

                try
                {
                    LogHelper.Info($"Getting drives info...");
                    DriveInfo[] allDrives = DriveInfo.GetDrives();
                    foreach (DriveInfo d in allDrives)
                    {
                        // Drives that are not ready, such as an empty optical drive, throw when
                        // their label or free space is read, so they are skipped.
                        if (!d.IsReady) continue;
                        LogHelper.Info($"Total {d.Name}, {d.VolumeLabel} available space: {d.TotalFreeSpace} bytes");
                    }
                }
                catch(Exception e)
                {
                    e.LogExceptionError("Getting drives info");
                }

            }
            catch (Exception e)
            {
                e.LogExceptionWarn("Failed to read environment variables");
            }





        }

        /// <summary>
        /// Deletes every file directly inside AppContext.CacheDir, but not its subfolders. Any
        /// exception, for example a missing directory, is logged and never rethrown.
        /// </summary>
        protected void CleanCache()
        {
            LogHelper.Info($"Trying to delete cache files from {AppContext.CacheDir}");
            try
            {
                var d = Directory.GetFiles(AppContext.CacheDir);
                LogHelper.Info($"Files number is {d.Length}");

                foreach (var filePath in d)
                {
                    FilesUtils.SafeDeleteFile(filePath);
                }
                LogHelper.Info("Done deleting");

            }
            catch (Exception ex)
            {
                ex.LogExceptionError("Clean Cache");
            }
        }

        /// <summary>
        /// Replaces any existing pipe timer, then runs the setup once right away. This way pipes
        /// exist immediately instead of only after the first ten-second tick.
        /// </summary>
        protected void StartPipes()
        {
            if (_pipesTimer != null)
            {
                _pipesTimer.Stop();
                _pipesTimer = null;
            }

            _pipesTimer = new Timer();
            _pipesTimer.Interval = 10 * 1000; //check pipes every 10 seconds
            _pipesTimer.Elapsed += OnSetupPipes;
            _pipesTimer.Enabled = true;
            _pipesTimer.Start();

            // call it first 
            OnSetupPipes(null, null);

        }

        /// <summary>
        /// Creates a ServerPipe only for the empty slots, so on a later tick only pipes that closed
        /// are rebuilt. Returns false if any creation throws. Slots filled before the failure are
        /// kept.
        /// </summary>
        private bool SetupPipes()
        {
            try
            {
                for (var c = 0; c < MaxPipes; c++)
                {
                    if (_serverPipes[c] == null)
                    {
                        LogHelper.Info($"Creating Pipe at index {c} {AppContext.PipeName}");

                        // The callback given to the constructor starts the pipe's asynchronous
                        // string reader, and Idx records the slot so the event handlers can find
                        // it.
                        var sp = new ServerPipe(AppContext.PipeName, MaxPipes, k => { k.StartStringReaderAsync(); })
                        {
                            Idx = c
                        };
                        _serverPipes[c] = sp;
                        // The slot index is passed with each message, and it matches the pipeId
                        // that SendMessage accepts for writing to that same pipe.
                        sp.DataReceived += (s, args) => { AppContext.MessageHandler.OnMessage(args.String, sp.Idx); };

                        // when some client connects to our pipe
                        sp.Connected += (s, args) =>
                        {
                            LogHelper.Info($"Client connected to our pipe. {sp.Idx}");
                        };

                        // When a client disconnects, the pipe is closed and its slot is cleared in
                        // finally, even if Close throws. The next timer tick then creates a fresh
                        // instance there.
                        sp.PipeClosed += (s, args) =>
                        {
                            try
                            {
                                LogHelper.Info($"PipeClosed handler: Pipe is closed {sp.Idx}");
                                sp.Close();
                            }
                            catch {}
                            finally
                            {
                                _serverPipes[sp.Idx] = null;
                            }
                        };
                    }


                }

                return true;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("Failed to create pipe");
            }

            return false;
        }


        /// <summary>
        /// DoStart runs on the timer's thread about a second later, so OnStart returns without
        /// waiting for it. AutoReset is false, so it runs only once.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            base.OnStart(args);

            LogHelper.Info(AppContext.ServiceName + " OnStart Version=" + AppContext.Version);
            _startTimer.Interval = 1000;
            _startTimer.AutoReset = false;
            _startTimer.Elapsed += (t, ar) =>
            {
                DoStart(null);
            };
            _startTimer.Start();
        }

        protected void StopStartTimer()
        {
            if (_startTimer != null)
            {
                _startTimer.Stop();
                _startTimer = null;
            }
        }
        /// <summary>
        /// Takes the pipe mutex, so a timer tick that is running finishes first, and a later tick
        /// sees the null timer and returns. Every open pipe is closed and its slot cleared. After
        /// that, ServiceComponent is stopped.
        /// </summary>
        protected override void OnStop()
        {
            LogHelper.Info(AppContext.ApplicationName  + " OnStop");

            try
            {
                _pipesSyncMutex.WaitOne();

                if (_pipesTimer != null)
                {
                    _pipesTimer.Enabled = false;
                    _pipesTimer.Stop();
                    _pipesTimer = null;
                }

                //close all pipes
                var counter = 1;
                do
                {
                    LogHelper.Info($"Pipe close attempt {counter}");
                    var filled = false;
                    for (var c = 0; c < MaxPipes; c++)
                    {
                        if (_serverPipes[c] != null)
                        {
                            try
                            {
                                LogHelper.Info($"Closing pipe {c}");
                                filled = true;
                                _serverPipes[c].Close();
                            }
                            catch (Exception e)
                            {
                                LogHelper.Debug("OnStop->Close pipes exception " + e.Message);
                            }
                            finally
                            {
                                _serverPipes[c] = null;
                            }
                        }
                    }

                    if (!filled)
                        break;

                    counter++;
                } while (counter < 15);
            }
            catch (Exception e)
            {
                e.LogExceptionError("OnStop -> Pipes exceptions");
            }
            finally
            {
                _pipesSyncMutex.ReleaseMutex();
            }

            try
            {
                ServiceComponent?.Stop();    
            }
            catch (Exception e)
            {
                e.LogExceptionError("OnStop -> ServiceComponent Exception ->");
            }


        }

        /// <summary>
        /// Timer handler, guarded by the same mutex as OnStop. The timer is disabled while slots
        /// are rebuilt, so a slow setup cannot overlap the next tick. Then App_ServicePipeConnected
        /// is broadcast to all connected pipes.
        /// </summary>
        private void OnSetupPipes(object source, ElapsedEventArgs e)
        {
            try
            {
                _pipesSyncMutex.WaitOne();

                // A null timer means StopPipes or OnStop has run, so no pipes are rebuilt after
                // shutdown.
                if (_pipesTimer == null)
                {
                    return;
                }

                _pipesTimer.Enabled = false;
                SetupPipes();
                SendMessage(new NotifyMessage
                {
                    MessageType = NotifyMessageType.App_ServicePipeConnected
                });
                _pipesTimer.Enabled = true;
            }
            finally
            {
                _pipesSyncMutex.ReleaseMutex();
            }


        }


        /// <summary>
        /// A pipeId from 0 to MaxPipes-1 writes only to that slot, and only if it is connected. Any
        /// other value, for example the default -1 or 20, broadcasts to every connected slot. Write
        /// failures are logged and not rethrown, and the method returns true in every case.
        /// </summary>
        public bool SendMessage(NotifyMessage nm, int pipeId = -1)
        {
            if (pipeId > -1 && pipeId < MaxPipes)
            {
                try
                {
                    if (_serverPipes[pipeId] != null && _serverPipes[pipeId].IsConnected())
                    {
                        _serverPipes[pipeId].WriteString(JsonUtils.Serialize(nm));
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Warn($"Can not send notification {e.Message} to pipe {pipeId}");
                }
            }
            else
            {
                for (var c = 0; c < MaxPipes; c++)
                {
                    if (_serverPipes[c] != null && _serverPipes[c].IsConnected())
                    {
                        try
                        {
                            _serverPipes[c].WriteString(JsonUtils.Serialize(nm));
                        }
                        catch (Exception e)
                        {
                            e.LogExceptionWarn("Can not send notification");
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the same start and stop path as the service, with a blocking Console.ReadLine
        /// between them. Pressing Enter, or the key-down that CloseApp posts, leads to OnStop.
        /// </summary>
        public void StartConsoleAppMode(string[] args)
        {
            LogHelper.Info(AppContext.ApplicationName + ", version " + AppContext.Version);
            if (args.Length > 0)
            {
                LogHelper.Info(string.Join(",", args) ?? "");
            }

            OnStart(args);
            Console.ReadLine();
            LogHelper.Info("Before OnStop");
            OnStop();
            LogHelper.Info("After OnStop");
        }

        /// <summary>
        /// Looks for a window to send Enter to, in this order: the process main window, then the
        /// console window, then a window found by a unique title. If none is found, the process
        /// exits with code 0.
        /// </summary>
        public void CloseApp()
        {
            LogHelper.Info("Trying to close the app.");
            // Off Windows (Mono) kernel32/user32 are missing and there is no console to post Enter
            // to, so the process ends as a Windows service does when no window is found.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) Environment.Exit(0);
            var proc = Process.GetCurrentProcess();
            var pId = proc.MainWindowHandle;
            LogHelper.Info("Process Main window handle is {0}, name is {1}", pId, proc.ProcessName);

            if (pId == IntPtr.Zero)
            {
                pId = GetConsoleWindow();
                LogHelper.Info("No main window, try console is {0}, name is {1}", pId, proc.ProcessName);

            }

            if (pId == IntPtr.Zero)
            {
                // A new GUID is used as the title so that FindWindow matches only this console.
                // The 40 ms pause gives the title change time to apply before the search.
                string newTitle = Guid.NewGuid().ToString();
                LogHelper.Info("Try setting Console to " + newTitle);

                SetConsoleTitle(newTitle);
                Thread.Sleep(40);
                pId = User32.FindWindow(null, newTitle);
                LogHelper.Info($"Window found from title={pId}");
            }


            if (pId != IntPtr.Zero)
            {

                User32.PostMessage(pId, WM_KEYDOWN, VK_RETURN, 0);

            } else
            {
                Environment.Exit(0);
            }

        }
    }
}
