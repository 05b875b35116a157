using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace AddinLibrary.Tests
{
    /// <summary>
    /// One of the add-in host's interfaces handed to the library: the named members answer as given,
    /// every other member returns its type's default (the host's large interfaces, of which a job
    /// touches a few members).
    /// </summary>
    public class HandedIn<T> : DispatchProxy where T : class
    {
        private Dictionary<string, Func<object[], object>> _answers;

        public static T With(params (string member, Func<object[], object> answer)[] answers)
        {
            var proxy = Create<T, HandedIn<T>>();
            ((HandedIn<T>)(object)proxy)._answers = answers.ToDictionary(a => a.member, a => a.answer);
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (_answers.TryGetValue(method.Name, out var answer))
                return answer(args);
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }

    /// <summary>The Excel UI thread of the host, here the calling thread: posted work runs at once.</summary>
    public class InlineSta : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => d(state);
    }
}
