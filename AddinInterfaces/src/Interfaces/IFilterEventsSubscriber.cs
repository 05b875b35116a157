/*
 * Declares the filter events a listener can subscribe to. FilterAdded and FilterRemoved share the
 * FilterAddedRemoved delegate type.
 */
namespace AddinInterfaces.Interfaces
{
    public interface IFilterEventsSubscriber
    {
        event FilterDisplayNameChanged FilterDisplayNameChanged;
        event FilterRibbonRemoved FilterRibbonRemoved;
        event FilterRibbonAdded FilterRibbonAdded;
        event FilterValuesChanged FilterValuesChanged;
        event FilterCustomOrderChanged FilterCustomOrderChanged;
        event FilterAddedRemoved FilterAdded;
        event FilterAddedRemoved FilterRemoved;
    }
}
