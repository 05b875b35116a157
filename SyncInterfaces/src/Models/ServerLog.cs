/*
 * One log entry for the server; its datetime is fixed as a Unix timestamp of the UTC time the
 * entry is constructed, not when it is sent, and cannot be changed.
 */
using Talvezo.DotNet.Utils.Date;
using System;

namespace SyncInterfaces.Models
{
    public class ServerLog
    {
        public string text { get; set; }
        public string action { get; set; }
        public string location { get; set; }
        public string file_name { get; set; }
        public int? query_id { get; set; }

        readonly long _datetime;
        public long datetime
        {
            get
            {
                return this._datetime;
            }
        }

        public ServerLog()
        {
            this._datetime = DateUtils.UnixTimestampLong(DateTime.UtcNow);
        }

    }
}
