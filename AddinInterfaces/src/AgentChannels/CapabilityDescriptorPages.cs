using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using AddinInterfaces.AgentChannels.Models;

namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// Splits a capability descriptor into cursor-paged responses so each Done envelope
    /// stays under the outbox cap (<see cref="OutboxGuard.MaxOutboxChars"/>, 32_000).
    /// Pure logic (no Excel).
    /// </summary>
    public static class CapabilityDescriptorPages
    {
        // Headroom left inside the cap for the Done envelope fields around the result
        // (requestId / commandId / fileName / sequence / stage) and page scalars.
        private const int EnvelopeMargin = 100;

        /// <summary>
        /// Serialized-char budget one page must stay under (cap minus a margin
        /// minus the empty-page overhead, so the probe isn't over-measured).
        /// </summary>
        public static int BudgetFor(string requestId, string fileName)
        {
            // The empty-object result and a sequence of int.MaxValue give the longest envelope
            // frame, so the budget is measured against the worst-case sequence digits.
            var emptyEnvelope = JsonConvert.SerializeObject(AgentCommandResponse.Done(
                requestId,
                "agent.list_commands",
                fileName,
                int.MaxValue,
                new { }));
            // Subtracting the "{}" length leaves only the frame overhead; e.g. a 300-char empty
            // envelope gives 32000 - 298 - 100 = 31602.
            return OutboxGuard.MaxOutboxChars - (emptyEnvelope.Length - "{}".Length) - EnvelopeMargin;
        }

        /// <summary>
        /// The result object to return for this request: the plain descriptor for a
        /// non-numeric cursor, else the page at that cursor (clamped), which carries its
        /// own cursor/nextCursor.
        /// </summary>
        public static object Respond(CapabilityDescriptor descriptor, string cursorRaw, int budget)
        {
            // A missing or non-numeric cursor returns the whole descriptor unpaged, so existing
            // callers that never send a cursor keep the old shape.
            if (!int.TryParse(cursorRaw, out var cursor))
            {
                return descriptor;
            }

            // The split is recomputed on every request, so cursors stay consistent only while the
            // descriptor and budget stay the same.
            var pages = Split(descriptor, budget);
            if (cursor < 0)
            {
                cursor = 0;
            }

            // Split always returns at least one page, so Count - 1 is never negative here.
            if (cursor >= pages.Count)
            {
                cursor = pages.Count - 1;
            }

            return pages[cursor];
        }

        /// <summary>
        /// Greedy in-order split so each page's serialized length is at most
        /// <paramref name="budget"/>. A command that alone exceeds the budget still gets its
        /// own page (pages only split between commands, never inside one).
        /// </summary>
        public static IReadOnlyList<CapabilityDescriptorPage> Split(CapabilityDescriptor descriptor, int budget)
        {
            // Starting with one empty page means an empty or null command list still yields a
            // single page with TotalPages 1.
            var pageCommands = new List<List<CapabilityCommand>> { new List<CapabilityCommand>() };
            foreach (var command in descriptor.Commands ?? new List<CapabilityCommand>())
            {
                var current = pageCommands[pageCommands.Count - 1];
                current.Add(command);
                // The Count > 1 check keeps a lone oversized command on its page instead of moving
                // it on and leaving an empty page behind.
                if (current.Count > 1 && Length(descriptor, current) > budget)
                {
                    current.RemoveAt(current.Count - 1);
                    pageCommands.Add(new List<CapabilityCommand> { command });
                }
            }

            var pages = new List<CapabilityDescriptorPage>();
            for (var index = 0; index < pageCommands.Count; index++)
            {
                pages.Add(Page(descriptor, pageCommands[index], index, pageCommands.Count));
            }

            return pages;
        }

        private static int Length(CapabilityDescriptor descriptor, List<CapabilityCommand> commands)
        {
            // Measuring with the largest cursor values makes the estimate an upper bound for any
            // real index.
            return JsonConvert.SerializeObject(Page(descriptor, commands, int.MaxValue - 1, int.MaxValue)).Length;
        }

        private static CapabilityDescriptorPage Page(CapabilityDescriptor descriptor, List<CapabilityCommand> commands, int index, int total)
        {
            return new CapabilityDescriptorPage
            {
                SchemaVersion = descriptor.SchemaVersion,
                AddinVersion = descriptor.AddinVersion,
                Commands = new List<CapabilityCommand>(commands),
                Cursor = index,
                NextCursor = index + 1 < total ? (int?)(index + 1) : null,
                TotalPages = total
            };
        }
    }
}
