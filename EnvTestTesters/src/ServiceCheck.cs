/*
 * Checks that the local Windows service named in the app context is running. It queries the
 * service status directly instead of using the pipe. Repeated checks go through DoWithRetry, and
 * the whole attempt races a timer.
 */
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using static Talvezo.DotNet.Utils.Retry;
using SyncInterfaces.Models;
using System;
using static System.Environment;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace EnvTest.Testers
{
    public class ServiceCheck : EnvTestBase
    {
        public ServiceCheck()
        {
            Name = TestConstants.SERVICE_HEALTH_TEST;
            Description = "Checks if Talvezo Sync Service is running";
            DisplayName = "Local Service validation";
        }

		public override async Task<EnvTestResult> DoTestAsync(CancellationToken ct)
        {
			// strError is shared across attempts. Once an exception sets it, later plain failures
			// keep that text, because the default message is used only while it is blank.
			string strError = "";
			Task<EnvTestResult> tsk = Task.Run(() =>
			{
				if (!DoWithRetry(() =>
				{
					try
					{
						using (ServiceController sc = new ServiceController(_context.ServiceName))
						{
							// Any status other than Running, such as Stopped or StartPending,
							// counts as a failed attempt.
							if (sc.Status == ServiceControllerStatus.Running)
								return true;
						}
					}
					catch (Exception ex)
					{
						strError = ex.LogExceptionError("Error querying service status");
					}

					if (strError.IsNullOrWhiteSpace())
						strError = $"The service could not be started.{NewLine}Please check if the service is disabled or if you have permissions to run it.";

					return false;
				}, DateUtils.Seconds5, 5))
					return EnvTestResult.NewFailResult($"{_context.ServiceName} is not running. ({strError})");
				return EnvTestResult.NewSuccessResult($"Checked {_context.ServiceName}");
			});

			// If the timer wins, "Timeout" is returned and the background check is left to finish
			// on its own.
			if (await Task.WhenAny(tsk, Task.Delay(TimeoutMilli)) == tsk)
            {
                return tsk.Result;
            }
            return EnvTestResult.NewFailResult("Timeout"); 
        }
	}
}
