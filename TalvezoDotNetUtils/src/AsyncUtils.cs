using Talvezo.DotNet.Utils.Interface;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talvezo.DotNet.Utils
{
    public class AsyncUtils : IAsyncUtils
    {
        //https://stackoverflow.com/a/29237601    
        public async Task WhenAllWithMaxConcurrency(IEnumerable<Task> tasksPool, int maxConcurrency)
        {
            // Materialized once so the continuations and the Start calls see the same task
            // instances. Every task must be unstarted (cold), otherwise Start throws.
            var tasksList = tasksPool.ToList();
            using (var throttler = new SemaphoreSlim(maxConcurrency))
            {
                var postTaskTasks = new List<Task>();
                // Continuations are attached before any task starts, so each completion, faulted
                // or not, releases one slot.
                tasksList.ForEach(t => postTaskTasks.Add(t.ContinueWith(tsk => throttler.Release())));
                foreach (var task in tasksList)
                {
                    await throttler.WaitAsync(); // it will try to enter now int the semaphore if 2 thread already there it will wait until one is released 
                    task.Start();
                }
                // Awaits the continuations, not the tasks, so faults in the original tasks are not
                // rethrown here.
                await Task.WhenAll(postTaskTasks);
            }
        }
    }
}
