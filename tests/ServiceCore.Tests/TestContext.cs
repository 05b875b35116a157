using System;
using System.Collections.Generic;
using System.IO;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Logging;
using VelnoFen;

namespace ServiceCore.Tests
{
    /// <summary>
    /// The file sync service's context, kept in a fresh temp folder instead of the install folder.
    /// </summary>
    internal class TempServiceContext : ServiceContext, IDisposable
    {
        static TempServiceContext() => LogHelper.InitLogger("ServiceCore.Tests", Path.GetTempPath());

        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sc-" + Guid.NewGuid().ToString("N"))).FullName;

        public TempServiceContext(string dir = null)
        {
            if (dir != null) _dir = dir;
        }

        public override string AppStoragePath => _dir;

        public void Dispose()
        {
            ShutDown();
        }
    }

    /// <summary>
    /// Keeps what the service would have sent down the pipes.
    /// </summary>
    internal class SentMessages : INotifyAPI
    {
        public readonly List<(NotifyMessage Message, int PipeId)> Sent = new List<(NotifyMessage, int)>();

        public bool SendMessage(NotifyMessage nm, int pipeId = -1)
        {
            Sent.Add((nm, pipeId));
            return true;
        }
    }
}
