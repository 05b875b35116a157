using System;
using System.IO;
using System.Windows.Forms;
using Talvezo.DotNet.Utils.Logging;
using WELRAREX;

namespace FileSyncAgent
{
    static class Program
    {
        /// <summary>
        /// The tray agent, started in the service's install folder: its context reads the service's
        /// settings file (Init returns false until a login saved one), then AgentForm runs.
        /// </summary>
        [STAThread]
        static void Main()
        {
            var context = new AgentConfiguration();
            // The folders screen maps the server's folders with AutoMapper.
            ContextBase.InitMappers();
            Directory.CreateDirectory(context.LogPath);
            LogHelper.InitLogger(context.ApplicationName, Path.Combine(context.LogPath, context.LogFileName), true);
            context.Init(null);
            Application.Run(new AgentForm { AppContext = context });
        }
    }
}
