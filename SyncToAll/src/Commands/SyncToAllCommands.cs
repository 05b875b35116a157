/*
 * Maps each command item received by the listener base class to a command object, chosen by the
 * item's action string. Each recognised action gets a new command that holds the service
 * controller and the original CommandData. Any other action produces an empty list.
 */
using System;
using System.Collections.Generic;
using WELRAREX.CommandsLogic;
using Talvezo.DotNet.Utils;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;

namespace SyncToAll.Commands
{
    public class SyncToAllCommands : CommandsListenerLogic
    {
        protected IServiceController _serviceController;

        public SyncToAllCommands(IServiceController serviceController)
        {
            _serviceController = serviceController;
        }

        protected override List<IUpdateCommand> GetCommand(CommandData item)
        {
            var res = new List<IUpdateCommand>();

            try
            {
                // Exact, case-sensitive string match; an action not listed falls through and
                // leaves the list empty.
                switch (item.action)
                {
                    case "sync_now_query_for_integration":
                        res.Add(new SyncNowCommand(_serviceController) { CommandData = item });
                        break;
                    case "test_connection_for_integration":
                        res.Add(new TestConnectionCommand(_serviceController) { CommandData = item });
                        break;
                }
            }
            catch (Exception e)
            {
                // An exception while building a command is logged, and whatever the list holds so
                // far is still returned.
                e.LogExceptionError("GetCommand");
            }

            return res;
        }
    }
}
