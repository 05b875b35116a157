using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Talvezo.DotNet.Utils;

namespace Talvezo.DotNet.WinUtils.Pipes
{
    public class PipeEventArgs : EventArgs
    {
        public PipeEventArgs(string str)
        {
            String = str;
        }

        public string String { get; }
    }

    /// <summary>
    /// A pipe end that sends and receives strings. Each string goes as a 4-byte length and its
    /// UTF-8 bytes, so it arrives whole in byte mode too (Mono on Unix has no message mode).
    /// </summary>
    public abstract class BasicPipe
    {
        public event EventHandler<PipeEventArgs> DataReceived;
        public event EventHandler<EventArgs> PipeClosed;

        protected PipeStream pipeStream;
        protected Action<BasicPipe> asyncReaderStart;

        private readonly object _writeLock = new object();

        public bool IsConnected()
        {
            return pipeStream?.IsConnected ?? false;
        }

        public void WriteString(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str ?? string.Empty);
            lock (_writeLock)
            {
                pipeStream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                pipeStream.Write(bytes, 0, bytes.Length);
                pipeStream.Flush();
            }
        }

        public void Close()
        {
            pipeStream?.Dispose();
        }

        /// <summary>Reads strings until the other end closes, raising DataReceived for each and PipeClosed at the end.</summary>
        public void StartStringReaderAsync()
        {
            Task.Run(async () =>
            {
                try
                {
                    var header = new byte[4];
                    while (await ReadExactly(header))
                    {
                        var body = new byte[BitConverter.ToInt32(header, 0)];
                        if (!await ReadExactly(body))
                            break;
                        DataReceived?.Invoke(this, new PipeEventArgs(Encoding.UTF8.GetString(body)));
                    }
                }
                catch (Exception ex)
                {
                    ex.LogExceptionDebug("Pipe read ended");
                }
                PipeClosed?.Invoke(this, EventArgs.Empty);
            });
        }

        private async Task<bool> ReadExactly(byte[] buffer)
        {
            var read = 0;
            while (read < buffer.Length)
            {
                var n = await pipeStream.ReadAsync(buffer, read, buffer.Length - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }
    }
}
