using System;
using System.Collections.Generic;
using System.Linq;
using EnvTest;
using SyncInterfaces.Interfaces;

namespace EnvTests.Tests
{
    /// <summary>One TestManager run, with what its events reported, in order.</summary>
    internal sealed class Run
    {
        public readonly TestManager Manager;
        public readonly List<string> Events = new List<string>();
        public IList<IEnvTest> Completed;

        public Run(IAppContext context, params string[] tests)
        {
            Manager = new TestManager { Context = context, TestsToRun = tests.ToList() };
            Manager.OnBeforeTest = t => Events.Add("before " + t.Name);
            Manager.OnTestResult = (t, e) => Events.Add("result " + t.Name);
            Manager.OnAllTestsCompleted = list => Completed = list;
            Manager.Init();
        }

        public IEnvTest this[string name] => Manager.Testers.Single(t => t.Name == name);

        /// <summary>Runs the tests and checks the events came in order: before and result for each, then all-completed.</summary>
        public Run Go()
        {
            Manager.DoTests().Wait();
            var names = Manager.Testers.Select(t => t.Name).ToList();
            if (!Events.SequenceEqual(names.SelectMany(n => new[] { "before " + n, "result " + n }))
                || Completed == null || !Completed.Select(t => t.Name).SequenceEqual(names))
                throw new InvalidOperationException("events out of order: " + string.Join(", ", Events));
            return this;
        }
    }
}
