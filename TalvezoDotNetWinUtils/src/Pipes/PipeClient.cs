/*
 * Keeps a client connection to a named pipe on the local machine, rebuilding it from a background
 * thread after it closes. Run starts the thread. On each pass the thread either sleeps while a
 * pipe exists, or builds a new ClientPipe, forwards its events to this class's events and
 * connects. The PipeClosed handler clears _clientPipe, and that is what triggers the next
 * connection. Stop sets a flag that the loop checks between passes. _clientPipe and
 * _stopPipesThread are shared between the caller and the worker thread.
 */
using System;
using System.Threading;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;

namespace Talvezo.DotNet.WinUtils.Pipes
{
    public class PipeClient
    {
        public delegate void PipeClientEvent(string json);
        private Thread _pipeThread = null;
        private bool _stopPipesThread;
        private ClientPipe _clientPipe = null;

        public bool CloseOnThreadExit { get; set; } = false;

        public event PipeClientEvent OnData;
        public event PipeClientEvent OnBeforeConnect;
        public event PipeClientEvent OnAfterConnect;
        public event PipeClientEvent OnPipeClose;

        public bool IsConnected => _clientPipe != null && _clientPipe.IsConnected();
        
        /// <summary>
        /// Waits up to 5000 ms for the loop to notice the flag and aborts the thread after that.
        /// Any exception from joining or aborting is ignored.
        /// </summary>
        public void Stop()
        {
            _stopPipesThread = true;
            try
            {
                if ((_pipeThread != null) && _pipeThread.IsAlive)
                {
                    if (!_pipeThread.Join(5000))
                    {
                        _pipeThread.Abort();
                    }
                }
            }
            catch
            {
                //ignore
            }
        }


        public void WriteString(string str)
        {
            try
            {
                _clientPipe?.WriteString(str);
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "Error writing to client pipe.");
            }
        }

        /// <summary>
        /// Returns false if Run was never called. Otherwise it reports whether the thread ended
        /// within timeoutMilli.
        /// </summary>
        public bool Wait(int timeoutMilli)
        {
            if (_pipeThread == null) return false;
            return _pipeThread.Join(timeoutMilli);
        }

        public bool Run(string pipeName)
        {
            _pipeThread = new Thread(() =>
            {
                while (!_stopPipesThread)
                {
                    // While a pipe exists, the loop only polls every 3 s until the PipeClosed
                    // handler clears it or Stop is called.
                    if (_clientPipe != null)
                    {
                        Thread.Sleep(3000);
                    }
                    else
                    {
                        LogHelper.Info("Before trying to connect to ClientPipe");
                        OnBeforeConnect?.Invoke("");
                        // "." names the local machine. Once connected, the callback starts the
                        // string reader on the new pipe.
                        _clientPipe = new ClientPipe(".", pipeName, p => p.StartStringReaderAsync());
                        _clientPipe.PipeConnected += (_, _) =>
                        {
                            LogHelper.Info("After connect.");
                            OnAfterConnect?.Invoke("");
                        };
                        _clientPipe.DataReceived += (_, args) =>
                        {
                            OnData?.Invoke(args.String);
                        };
                        _clientPipe.PipeClosed += (_, _) =>
                        {
                            LogHelper.Info("Pipe has been closed.");
                            try
                            {                                
                                OnPipeClose?.Invoke("");
                            }
                            catch (Exception ex)
                            {
                                ExceptionUtils.LogExceptionWarn(ex, $"Failed to invoke OnPipeClose.");
                            }
                            
                            // Clearing the field after closing is what lets the loop create a
                            // fresh pipe on its next pass.
                            _clientPipe.Close();
                            _clientPipe = null;                          
                        };
                        LogHelper.Info("Before pipe connect");
                        // Connect has no timeout, so this thread stays here until a server accepts
                        // and only rechecks the stop flag afterwards.
                        _clientPipe.Connect();
                        LogHelper.Info("After pipe connect");
                    }
                }

                try
                {
                    // A still-open pipe is closed on exit only when CloseOnThreadExit is set.
                    // Errors here are ignored.
                    if (CloseOnThreadExit)
                    {
                        _clientPipe?.Close();
                    }
                }
                catch { }
            });
            _pipeThread.Start();
            return true;
        }
    }
}
