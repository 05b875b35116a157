/*
 * Separates reporting a finished calculation into a publisher that raises it and a subscriber that
 * exposes the event, both passing a DrFunctionCallStatus.
 */
namespace AddinInterfaces.Interfaces.FunctionStatusUpdate
{
    public delegate void DrFunctionAfterCalculateDelegate(DrFunctionCallStatus statusData);

    public interface IDrFunctionEventsPublisher
    {
        // Raise the event
        void RaiseDrFunctionCalledAfterCalculation(DrFunctionCallStatus statusData);
    }

    public interface IDrFunctionEventsSubscriber
    {
        // Define the event for completion
        event DrFunctionAfterCalculateDelegate AfterCalculate;
    }
}
