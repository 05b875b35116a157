/*
 * Flags that tune how a call handles data errors, table filters and data payloads.
 */
namespace AddinInterfaces.Models
{
    public class CallContextParams
    {
        public bool ManageDataErrors { get; set; }
        public bool UseDateTagAsTableFilter { get; set; }
        public bool SaveDataPayload { get; set; }
    }
}
