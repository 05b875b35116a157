/*
 * Chooses which testers to run and runs them one after another, reporting through three callbacks.
 * Init must be called first: it creates the cancellation source and the Testers list that DoTests
 * and Cancel use. Each tester gets the shared token and Context, and its result is stored on it
 * before the caller is told. A handler of OnTestResult can stop the run after the current test,
 * and OnAllTestsCompleted then gets only the testers that actually ran.
 */
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SyncInterfaces.Interfaces;
using EnvTest.Testers;
using Talvezo.DotNet.Utils;

namespace EnvTest
{
    public class TestManager
    {
        private CancellationTokenSource _cts;

        public IAppContext Context { private get; set; }
        public IList<IEnvTest> Testers { get; private set; }
        public List<string> TestsToRun { private get; set; }
        public BeforeTest OnBeforeTest;
        public TestResult OnTestResult;
        public TestsCompleted OnAllTestsCompleted;

        public bool Init()
        {
            _cts = new CancellationTokenSource();
            Testers = new List<IEnvTest>();
            // Testers are found by reflection among the IEnvTest types in this assembly, so adding
            // a tester class needs no registration here.
            IList<IEnvTest> all = DynamicLoader.GetProviders<IEnvTest>(Assembly.GetExecutingAssembly());
            if (TestsToRun != null && TestsToRun.Count > 0)
            {
                // Testers are added in the order of TestsToRun. If a name is listed twice, the
                // same instance is added twice.
                foreach (string s in TestsToRun)
                {
                    // Names match without case; an unmatched name is skipped.
                    IEnvTest tester = all.FirstOrDefault(b => b.Name.CmpNoCase(s));
                    if (tester != null)
                        Testers.Add(tester);
                }
            }
            else
            {
                // With no filter every loaded tester runs, in whatever order the loader returned
                // them.
                Testers = all;

            }
            return true;
        }

        public bool EndTests()
        {
            foreach (IEnvTest tester in Testers)
            {
                tester.End();
            }
            return true;
        }
        public void Cancel()
        {
            try
            {
                // The token is cancelled before the testers are ended, so a test still awaiting
                // sees cancellation. Errors from either step are logged and not thrown.
                _cts.Cancel();
                EndTests();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("TestManager -> Cancel");
            }
        }

        public async Task<bool> DoTests()
        {
            List<IEnvTest> completedTest = new List<IEnvTest>();
            foreach (IEnvTest tester in Testers)
            {
                tester.Setup(Context);
                OnBeforeTest?.Invoke(tester);

                var result = await tester.DoTestAsync(_cts.Token);
                LogHelper.Info($"Task ended {tester.Name} result={result.Success}, info={result.Info}");
                tester.LastResult = result;

                // Cancel starts false, and only the OnTestResult handler can set it to stop the
                // run.
                TestCompletedArgs args = new TestCompletedArgs() { Cancel = false };
                OnTestResult?.Invoke(tester, args);

                // The tester is recorded before the cancel check, so the test that asked to stop
                // still appears in the completed list.
                completedTest.Add(tester);

                if (args.Cancel)
                {
                    LogHelper.Info($"Test requested cancel {tester.Name} result={result.Success}, info={result.Info}");
                    break;
                }
            }

            LogHelper.Info($"DoTests -> completed count={completedTest.Count}");
            // This runs whether the loop finished or broke early.
            OnAllTestsCompleted?.Invoke(completedTest);

            return true;
        }
    }
}
