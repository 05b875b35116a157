/*
 * Declares publishing of an untyped shape object and metadata object to a storage path, returning
 * whether it succeeded.
 */
using System.Threading.Tasks;
using AddinInterfaces.Models;

namespace AddinInterfaces.Interfaces
{
    public interface IPublishGenericObject
    {
        Task<bool> HandlePublish(ICallContext context, object shapeObj, object metaObj, string storagePath,
            ControlObjects controlObjects);
    }
}
