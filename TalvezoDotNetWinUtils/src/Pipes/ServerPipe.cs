/*
 * Creates one instance of a named-pipe server and starts an asynchronous wait for a client
 * straight away. On Windows the pipe uses message mode with 2048-byte buffers and an access list.
 * Elsewhere it falls back to byte mode with default security. When a client connects,
 * PipeConnected completes the wait, raises Connected and then runs the reader-start callback.
 * maxCount caps how many server instances may share the same pipe name.
 */
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Talvezo.DotNet.WinUtils.Pipes
{
    public class ServerPipe : BasicPipe
    {
        protected NamedPipeServerStream serverPipeStream;
        protected string PipeName { get; set; }
        public int Idx { get; set; }

        public event EventHandler<EventArgs> Connected;
        
        public ServerPipe(string pipeName, int maxCount, Action<BasicPipe> asyncReaderStart)
        {
            this.asyncReaderStart = asyncReaderStart;
            PipeName = pipeName;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Mono on Unix has neither pipe security nor message mode.
                serverPipeStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, maxCount, PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous);
            }
            else
            {
                PipeSecurity ps = new();
                // Authenticated users may read and write. The current user is then added with full
                // control.
                ps.SetAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), 
                    PipeAccessRights.ReadWrite, AccessControlType.Allow));
                using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
                {
                    ps.AddAccessRule(new PipeAccessRule(currentIdentity.User,
                        PipeAccessRights.FullControl, AccessControlType.Allow));
                }

                serverPipeStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, maxCount, PipeTransmissionMode.Message,
                    PipeOptions.Asynchronous, 2048, 2048, ps);
            
            }

            pipeStream = serverPipeStream;

            // The wait begins in the constructor, so no separate start call is needed.
            serverPipeStream.BeginWaitForConnection(PipeConnected, null);
        }

        /// <summary>
        /// If the stream is disposed while waiting, EndWaitForConnection throws. The method then
        /// returns without raising Connected or starting the reader.
        /// </summary>
        protected void PipeConnected(IAsyncResult ar)
        {
            try
            {
                serverPipeStream.EndWaitForConnection(ar);
            }
            catch (ObjectDisposedException)
            {
                // Closed (service stop) before any client came.
                return;
            }
            Connected?.Invoke(this, EventArgs.Empty);
            asyncReaderStart?.Invoke(this);
        }
    }
}
