/*
 * Runs one agent command request from a given origin as a task, passing intermediate responses to
 * a callback and observing a cancellation token.
 */
using AddinInterfaces.AgentChannels.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AddinInterfaces.AgentChannels
{
    public interface ICommandDispatcher
    {
        Task<AgentCommandResponse> Execute(
            AgentCommandRequest request,
            CommandOrigin origin,
            Action<AgentCommandResponse> progressCallback,
            CancellationToken ct);
    }
}
