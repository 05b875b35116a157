using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Interface for processing AI queries (Generate Data, Get Data, Autofill) before submitting a workbook.
    /// </summary>
    public interface IAIQueryProcessor
    {
        /// <summary>
        /// Processes all pending AI queries (Generate Data, Get Data, Autofill) for the workbook.
        /// </summary>
        /// <param name="context">The call context containing workbook information</param>
        /// <returns>A task that completes when all queries have been processed</returns>
        Task ProcessAIQueriesAsync(ICallContext context);

        /// <summary>
        /// Clears all pending AI queries for the workbook.
        /// </summary>
        /// <param name="context">The call context containing workbook information</param>
        void ClearAIQueries(ICallContext context);

        /// <summary>
        /// Gets the count of pending AI queries for the workbook.
        /// </summary>
        /// <param name="context">The call context containing workbook information</param>
        /// <returns>The number of pending AI queries</returns>
        int GetAIQueryCount(ICallContext context);

        /// <summary>
        /// Forces the AI recalc pipeline to bypass cache on the next refresh cycle.
        /// </summary>
        /// <returns>True if the add-in needs recalc; false if everything is already cached.</returns>
        bool ForceAIRecalc(ICallContext context);
    }
}
