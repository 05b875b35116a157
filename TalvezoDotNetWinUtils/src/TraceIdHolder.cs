/*
 * Mutable holder for a trace id string whose ToString returns the id converted through
 * ToStringOrEmpty.
 */
using System.Collections.Concurrent;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Remoting.Messaging;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Microsoft.Extensions.Logging;

namespace Talvezo.DotNet.WinUtils
{
    public class TraceIdHolder
    {
        public string TraceId { get; set; }

        public override string ToString()
        {
            return TraceId.ToStringOrEmpty();
        }
    }
}
