/*
 * Lets KeepRawJsonConverter store the compact JSON text a model was read from.
 */
namespace SyncToAllServiceCommon.Models
{
    public interface IKeepsRawJson
    {
        string RawJson { get; set; }
    }
}
