/*
 * Exposes a single read-only string, Signature; implementers need supply only a getter.
 */
namespace SyncInterfaces.Interfaces {

    public interface ISchemaSignature {

        string Signature { get; }
    }
}
