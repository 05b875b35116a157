/*
 * Runs the sync work as a Windows service. DoStart clears the cache, starts pipes, stops the start
 * timer, and initializes the context with the given settings and then the service component. It
 * returns false if a step fails or throws, and logs the exception. UpdateConfig stops the
 * component and reruns DoStart only when the new settings differ from the current ones.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using SyncInterfaces.Interfaces;

using SyncInterfaces.Models;
using WELRAREX;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;

namespace LormeVio
{
	public class DRFileSyncService : DRBaseService
	{
		private readonly Mutex _startingMutex = new Mutex(false);
		private IContainer components = null;

		public DRFileSyncService()
		{
			InitializeComponent();
		}


		public override bool DoStart(ConfigSettings configSettings)
		{
			// Holds the mutex for the whole start, so concurrent starts run one at a time; the
			// finally block releases it on every return path.
			_startingMutex.WaitOne();
			base.CleanCache();
			LogHelper.Info($"{AppContext.ServiceName} DoStart");

			try
			{
				StartPipes();
				StopStartTimer();
				if (!AppContext.Init(configSettings))
				{
					LogHelper.Warn("OnStart->AppContext.Init() failed.");
					return false;
				}
				if (!ServiceComponent.Init())
				{
					LogHelper.Warn("OnStart->ServiceComponent.Init() failed.");

					return false;
				}

				return true;
			}
			catch (Exception ex)
			{
				ex.LogExceptionError("OnStart->Exception");
			}
			finally
			{
				_startingMutex.ReleaseMutex();
			}
			return false;
		}

		

		public override bool UpdateConfig(ConfigSettings configSettings)
		{
			LogHelper.Info($"{AppContext.ServiceName} UpdateConfig");
			// Settings equal to the current ones by == cause no restart and return false.
			if (configSettings == AppContext.ConfigSettings)
				return false;

			// Stops the running component before DoStart initializes it again.
			ServiceComponent?.Stop();
			return DoStart(configSettings);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
			ServiceName = "DRFileSyncService";
		}
	}
}
