/*
 * Service component whose Init, Start and Stop each return true and do nothing else, so none of
 * them can report a failure.
 */
using SyncInterfaces.Interfaces;

namespace SQLSyncBL
{
    public class SQLSyncBL : IServiceComponent
    {
        public IAppContext AppContext { get; set; }
        public bool Init()
        {
            return true;
        }
        public bool Start()
        {
            return true;
        }
        public bool Stop()
        {
            return true;
        }
    }
}
