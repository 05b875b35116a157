/*
 * Bundles an incoming global filter, a stored filter and the FilterInstructions value that goes
 * with them.
 */
namespace Talvezo.DotNet.Models.Filters
{
    public class GlobalFilterInstructionsModel
    {
        public GeneralFilter GlobalFilter { get; set; }
        public FilterStorage.FiltersStorageValues ExistingFilter { get; set; }
        public FilterInstructions Instruction { get; set; }
    }
}
