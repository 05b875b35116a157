/*
 * Keys a sync request by UploadToFileBoxId and makes it due once a set NextSyncTime is no later
 * than UTC now.
 */
using SyncInterfaces.Models;
using System;

namespace SQLSyncBL
{
    public class SqlItem : SyncItemRequest
    {
        public override string GetKey()
        {
            return UploadToFileBoxId.ToString();
        }

        public override bool IsTimeForItem()
        {
            return NextSyncTime != null && NextSyncTime <= DateTime.UtcNow;
        }

    }

}
