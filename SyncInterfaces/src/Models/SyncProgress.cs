/*
 * Pairs one file's report with the total number of files in the run.
 */
namespace SyncInterfaces.Models
{
    public class SyncProgress
    {
        public FileReport File { get; set; }
        public int TotalFiles { get; set; }
    }
}
