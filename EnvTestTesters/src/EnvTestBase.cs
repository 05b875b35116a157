/*
 * Holds the state every tester shares: the app context given at Setup, the ended flag set by End,
 * the timeout, and the last result. The LastResult helpers give false or an empty string before
 * any result exists.
 */
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.Date;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using System.Threading;
using System.Threading.Tasks;

namespace EnvTest.Testers
{
    public abstract class EnvTestBase : IEnvTest
    {
        protected IAppContext _context;
        protected bool _ended;
        public abstract Task<EnvTestResult> DoTestAsync(CancellationToken ct);

        /// <summary>
        /// The default is one minute. Subclasses override this for slower checks.
        /// </summary>
        public virtual int TimeoutMilli { get; set; } = DateUtils.MillisecondsInMinute;
        public object ExtraParamToSend { get; set; }
        public EnvTestResult LastResult { get; set; }
        public string Name { get; set; }

        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool LastResultSuccess => LastResult?.Success ?? false;
        public string LastResultMessage => LastResult == null ? "" : LastResult.Info;
        public string LastResultRawData => LastResult == null ? "" : LastResult.RawData;

		public virtual bool Setup(IAppContext context)
        {
            _context = context;
            return true;
        }

        public virtual void End()
        {
            // Subclasses read this flag to stop repeating work once the manager has ended the
            // test.
            _ended = true;
        }
    }
}
