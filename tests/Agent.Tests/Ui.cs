using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FileSync.Tests;
using FileSyncAgent;
using VelnoFen;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Agent.Tests
{
    /// <summary>
    /// One STA thread running a WinForms message loop for every test; the tests act on the forms
    /// through it. A form's private controls and handlers are reached by their names.
    /// </summary>
    internal static class Ui
    {
        private static Control _loop;

        static Ui()
        {
            // The loop's thread must not touch this class's statics while this constructor waits.
            var ready = new ManualResetEventSlim();
            Control loop = null;
            var thread = new Thread(() =>
            {
                loop = new Control();
                var handle = loop.Handle;
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            _loop = loop;
        }

        /// <summary>Runs on the loop and waits at most 30 s (a modal window left open would block it).</summary>
        public static T Do<T>(Func<T> f)
        {
            var call = _loop.BeginInvoke(f);
            if (!call.AsyncWaitHandle.WaitOne(30000))
                throw new TimeoutException("the UI thread is busy (a modal window?)");
            return (T)_loop.EndInvoke(call);
        }

        public static void Do(Action a) => Do(() => { a(); return true; });

        /// <summary>For what opens a modal window: queued, not waited for.</summary>
        public static void Post(Action a) => _loop.BeginInvoke(a);

        public static T Field<T>(object form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        public static void Call(object form, string name, params object[] args) =>
            form.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);

        public static T WaitForm<T>(Func<T, bool> match = null) where T : Form
        {
            T found = null;
            Temp.WaitUntil(() => (found = Do(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => match == null || match(f)))) != null);
            return found;
        }

        /// <summary>Answers the open message box (Mono's MessageBoxForm) with the button of that text and gives its message.</summary>
        public static string Answer(string button)
        {
            var box = WaitForm<Form>(f => f.GetType().Name == "MessageBoxForm");
            return Do(() =>
            {
                var text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
                return text;
            });
        }
    }

    /// <summary>The agent's context on the test service's folder and pipe.</summary>
    internal sealed class TestAgentContext : AgentConfiguration
    {
        private readonly ServiceContext _service;

        public TestAgentContext(ServiceContext service)
        {
            _service = service;
            Init(null);
        }

        public override string AppStoragePath => _service.AppStoragePath;
        public override string PipeName => _service.PipeName;
    }
}
