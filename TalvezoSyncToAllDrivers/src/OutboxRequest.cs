/*
 * Describes an outbox run to a sink's Begin call: run, query id, endpoints, object, system and
 * JSON body.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Talvezo.SyncToAll.Drivers
{
    public sealed class OutboxRequest
    {
        public string Run;
        public int DataQueryId;
        public string From;
        public string To;
        public string Object;
        public string System;
        public JObject Body;
    }
}
