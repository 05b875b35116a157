/*
 * Wraps an asynchronous, two-way named-pipe client stream. Connect waits for the server to accept,
 * then raises PipeConnected and runs the reader-start callback on this pipe.
 */
using System;
using System.IO.Pipes;

namespace Talvezo.DotNet.WinUtils.Pipes
{
    public class ClientPipe : BasicPipe
    {
        protected NamedPipeClientStream clientPipeStream;
        public event EventHandler<EventArgs> PipeConnected;

        public ClientPipe(string serverName, string pipeName, Action<BasicPipe> asyncReaderStart)
        {
            this.asyncReaderStart = asyncReaderStart;
            clientPipeStream = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            pipeStream = clientPipeStream;
        }

        public void Connect()
        {
            clientPipeStream?.Connect();
            PipeConnected?.Invoke(this, EventArgs.Empty);
            // Reading starts only after the PipeConnected handlers have run, and never if no
            // callback was given.
            asyncReaderStart?.Invoke(this);
        }
    }
}
