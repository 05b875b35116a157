/*
 * Event data that says whether a refresh is now needed and gives the reason.
 */
using System;

namespace AddinInterfaces.Models.Refresh
{
    public class ShouldRefreshChangedEventArgs : EventArgs
    {
        public bool ShouldRefresh { get; set; }

        public string RefreshReason { get; set; }
    }
}
