/*
 * Declares a timed summary with start, stop and cancel, plus a nullable total time.
 */
namespace AddinInterfaces.Interfaces
{
    public interface IPerformanceSummary
    {
        double? TotalTime { get; set; }

        void Start();
        void Stop();
        void Cancel();
    }
}
