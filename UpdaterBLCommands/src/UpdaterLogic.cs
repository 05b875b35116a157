using System;
using System.Collections.Generic;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils;
using UpdaterBL.Commands;
using WELRAREX.CommandsLogic;

namespace UpdaterBL
{
    /// <summary>
    /// The updater's command listener: maps the server's upgrade action to UpgradeVersion.
    /// </summary>
    public class UpdaterLogic : CommandsListenerLogic
    {
        public IAppContext SyncSQLAppContext { get; set; }

        protected override List<IUpdateCommand> GetCommand(CommandData item)
        {
            var res = new List<IUpdateCommand>();

            try
            {
                switch (item.action)
                {
                    case "upgrade_version":
                        res.Add(new UpgradeVersion { CommandData = item });
                        break;
                }
            }
            catch (Exception e)
            {
                e.LogExceptionError("GetCommand");
            }

            return res;
        }
    }
}
