using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talvezo.DotNet.Utils.Interface
{
    public interface IAsyncUtils
    {
        Task WhenAllWithMaxConcurrency(IEnumerable<Task> tasksPool, int maxConcurrency);
    }
}
