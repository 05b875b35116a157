/*
 * Declares a factory that returns the named-range handler for a type parameter T.
 */
namespace AddinInterfaces.Interfaces
{
    public interface INameRangesHandlerFactory
    {
        INameRangesHandler<T> GetNameRangeByType<T>();
    }
}
