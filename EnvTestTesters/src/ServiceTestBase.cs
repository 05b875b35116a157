/*
 * Runs a test as one request and reply over the service's named pipe. DoTestAsync connects to the
 * pipe named in the context. The connect event sends a request of SendNotifyMessage type, and the
 * data event keeps the first reply of ReplyNotifyMessage type in _result. After the client's wait
 * ends, AfterGotData turns _result into a result. ShouldClosePipe decides whether a reply ends the
 * exchange or a new request is sent five seconds later. Subclasses change the request type, the
 * extra payload, the close rule and how the reply is judged.
 */
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using static Talvezo.DotNet.Utils.Retry;
using Talvezo.DotNet.WinUtils.Pipes;
using SyncInterfaces.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EnvTest.Testers
{
    public abstract class ServiceTestBase : EnvTestBase
    {
        /// <summary>
        /// This is written from the pipe's data callback and read by AfterGotData after the wait.
        /// </summary>
        protected NotifyMessage _result;
        readonly PipeClient _pipeClient = new PipeClient();

		protected abstract NotifyMessageType SendNotifyMessage { get; }
        protected abstract NotifyMessageType ReplyNotifyMessage { get; }

		protected virtual EnvTestResult AfterGotData()
		{
			// There are three ways to fail here: no reply arrived, the reply has the wrong type,
			// or the service reported failure. A success carries the reply's Data as Info.
			if (_result == null || _result.MessageType != ReplyNotifyMessage || !_result.Success)
			{
				return EnvTestResult.NewFailResult(ResultMessage());
			}
			return EnvTestResult.NewSuccessResult(_result.Data);
		}

		protected virtual string ResultMessage()
		{
			// An empty error text also gives "Unknown error", so a failed result never has a blank
			// message.
			if (_result == null)
				return "Unknown error";

			if (_result.Success)
				return "";

			if (string.IsNullOrWhiteSpace(_result.ErrorMessage))
				return "Unknown error";
			return _result.ErrorMessage;
		}

		protected virtual string GetExtra()
		{
			return null;
		}
		
		public override async Task<EnvTestResult> DoTestAsync(CancellationToken ct)
        {
            Task<EnvTestResult> tsk = Task.Run(() => 
            {
                string strError = "";

                try
                {
                    LogHelper.Info("Start testing " + Name);
                    // The handlers are attached before Run, so the connect event that sends the
                    // request cannot be missed.
                    _pipeClient.OnData += PipeClient_OnData;
                    _pipeClient.OnAfterConnect += PipeClient_OnAfterConnect;

                    _pipeClient.Run(_context.PipeName);
                    _pipeClient.Wait(TimeoutMilli);
                    return AfterGotData();
                }
                catch (Exception ex)
                {
                    strError = ex.LogExceptionError("Error querying service");
					return EnvTestResult.NewFailResult(_context.ServiceName + " is not running. (" + strError + ")");
                }
            }, ct);

            // The outer delay uses the same TimeoutMilli as the pipe wait and caps the whole test
            // even if the task hangs. When the delay wins, the task is not stopped.
            if (await Task.WhenAny(tsk, Task.Delay(TimeoutMilli)) == tsk)
            {
                return tsk.Result;
            }
            return EnvTestResult.NewFailResult("Timeout"); 
        }

        private void PipeClient_OnAfterConnect(string json)
        {
            RequestData();
        }
        protected virtual void RequestData()
        {
            if (_pipeClient != null)
            {
                try
                {
                    LogHelper.Info("Pipe is initialized, requesting data");
                    // Each request gets a new GUID as its identifier. The extra payload is null
                    // unless a subclass overrides GetExtra.
                    _pipeClient.WriteString(JsonUtils.Serialize(NotifyMessage.Create(Guid.NewGuid().ToString(), SendNotifyMessage, GetExtra())));
                }
                catch (Exception ex)
                {
                    ex.LogExceptionError("Can't request data");
                }
            }
        }

        protected virtual bool ShouldClosePipe(NotifyMessage nm)
        {
            return true;
        }
        protected virtual void OnGotData(string json)
        {
            LogHelper.Debug("Got some data from client.");
            if (json != null)
            {
                try
                {
                    NotifyMessage nm = JsonUtils.Deserialize<NotifyMessage>(json);
                    // Messages of any other type, and JSON that deserializes to null, are ignored.
                    // They leave _result as it was and the pipe open.
                    if (nm != null && nm.MessageType == ReplyNotifyMessage)
                    {
                        _result = nm;
                        LogHelper.Info("got " + json);
                        if (ShouldClosePipe(nm))
						{
							_pipeClient.Stop();
						}
                        else
						{
							// Instead of closing, another request is sent about five seconds
							// later. Its reply comes back through this same method.
							DoWithDelay((b) =>
							{
								RequestData();
								return true;
							}, null, DateUtils.Seconds5);

						}
                    }
				}
                catch (Exception ex)
                {
                    ex.LogExceptionError("Error in DataReceived Pipe");
                }
            }
        }
        private void PipeClient_OnData(string json)
        {
            OnGotData(json);
        }
        
		public override void End()
		{
			try
			{
				base.End();
				// Stopping the pipe also stops a polling loop, and the errors are logged so that
				// ending all tests keeps going.
				_pipeClient?.Stop();
			}
			catch (Exception ex)
			{
				ex.LogExceptionError("Error end task");
			}
		}
	}
}
