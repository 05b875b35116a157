using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using EnvTest;
using FileSyncAgent;
using SyncInterfaces.Interfaces;

namespace CommonUI
{
    /// <summary>
    /// A screen that runs environment tests (020's TestManager) against the sync service. The tests
    /// run on a background task; the three callbacks are raised from it, in the run's order.
    /// </summary>
    public class FormWithTestsBase : Form
    {
        public AgentConfiguration AppContext { get; set; }

        protected void RunTests(List<string> tests)
        {
            var testManager = new TestManager
            {
                Context = AppContext,
                TestsToRun = tests,
                OnBeforeTest = OnBeforeTest,
                OnTestResult = OnTestResult,
                OnAllTestsCompleted = OnTestsCompleted
            };
            testManager.Init();
            Task.Run(() => testManager.DoTests());
        }

        protected virtual void OnBeforeTest(IEnvTest test)
        {
        }

        protected virtual void OnTestResult(IEnvTest test, TestCompletedArgs args)
        {
        }

        protected virtual void OnTestsCompleted(IList<IEnvTest> tests)
        {
        }
    }
}
