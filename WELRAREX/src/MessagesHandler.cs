/*
 * Receives JSON text from numbered pipes, turns it into a NotifyMessage and dispatches it by
 * MessageType. Managed files, login, logout, file add/remove, user data, app close and test cancel
 * are handled inline. Every other type goes to a MessageHandlerBase registered by Init, which must
 * run after Context and FileWatcherProvider are set because it passes both to each handler.
 * Replies built by ReplyGeneric go back through Context.NotifyAPI to the requesting pipe with the
 * request Id. Logins are applied one at a time under a mutex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using WELRAREX.MessageHandlers;
using LormeVio.Models;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;

namespace WELRAREX
{
    public class MessagesHandler : IMessageHandler
    {
        public IAppContext Context { get; set; }
        public IFileWatcherProvider FileWatcherProvider { get; set; }
        public event AfterMessage AfterMessageHandler;
        /// <summary>
        /// Held while DoGetLogin parses and applies settings, so concurrent login messages apply
        /// their configuration one after another.
        /// </summary>
        private readonly Mutex _loginMessageSync = new Mutex();

        /// <summary>
        /// Maps a message type to its plugin handler. Init fills it, and a later handler with the
        /// same type replaces an earlier one.
        /// </summary>
        private readonly Dictionary<NotifyMessageType, MessageHandlerBase> _handlers =
            new Dictionary<NotifyMessageType, MessageHandlerBase>();

        /// <summary>
        /// Uses the NotifyAPI overload without a pipe index, unlike ReplyGeneric, which targets the
        /// requesting pipe.
        /// </summary>
        public bool SendMessage(NotifyMessage nm)
        {
            return Context.NotifyAPI.SendMessage(nm);
        }

        public void Init()
        {
            // Each discovered handler gets the Context and FileWatcherProvider references current
            // at this moment, so reassigning those properties after Init does not reach the
            // handlers.
            IEnumerable<MessageHandlerBase> allContainers = DynamicLoader.GetProviders<MessageHandlerBase>(Assembly
                .GetExecutingAssembly());
            foreach (MessageHandlerBase handler in allContainers)
            {
                handler.AppContext = Context;
                handler.FileWatcherProvider = FileWatcherProvider;
                _handlers[handler.NotifyMessageType] = handler;
            }
        }

        /// <summary>
        /// Returns false only for blank input or JSON that deserializes to null. Otherwise the
        /// result is true, even when parsing or handling throws, because the catch only logs and
        /// then falls through to the final return.
        /// </summary>
        public bool OnMessage(string str, int pipeIndex)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return false;
            }

            try
            {
                NotifyMessage msg = JsonUtils.Deserialize<NotifyMessage>(str);
                if (msg == null)
                {
                    LogHelper.Warn($"Got some data from client, but invalid JSON. Pipe {pipeIndex}");
                    return false;
                }

                LogHelper.Debug($"Got some data from client {msg.MessageType}. Pipe {pipeIndex}");

                // Built-in cases are matched before the plugin dictionary, so a plugin registered
                // for one of these types, or for CancelTests, is never called.
                switch (msg.MessageType)
                {
                    case NotifyMessageType.GetManagedFiles:
                        DoGetManagedFiles(NotifyMessageType.ReplyManagedFiles, msg.Id, pipeIndex);
                        break;
                    case NotifyMessageType.ReplyLogin:
                        DoGetLogin(msg, pipeIndex);
                        break;
                    case NotifyMessageType.Logout:
                        DoLogoutAndReply(msg, pipeIndex);
                        break;
                    case NotifyMessageType.AddFiles:
                        FileAddedRemoved(msg, NotifyMessageType.AddFileConfirmation);
                        break;
                    case NotifyMessageType.RemoveFiles:
                        FileAddedRemoved(msg, NotifyMessageType.RemoveFileConfirmation);
                        break;
                    case NotifyMessageType.GetUserData:
                        DoReplyUserData(msg, pipeIndex);
                        break;
                    // Logs out and then asks the service to close. Any failure is swallowed
                    // without logging, and no reply is sent.
                    case NotifyMessageType.CloseApp:
                        try
                        {
                            DoLogout();
                            Context.ServiceControlAPI.CloseApp();
                        }
                        catch
                        {
                        }

                        break;
                    default:
                        if (msg.MessageType == NotifyMessageType.CancelTests)
                        {
                            DoCancelTests(msg.Id, pipeIndex);
                        }
                        else
                        {
                            MessageHandlerBase handler;
                            // A type with no registered handler, or a null entry, is dropped
                            // without any reply.
                            if (_handlers.TryGetValue(msg.MessageType, out handler) && handler != null)
                            {
                                handler.DoHandle(msg.Data, msg.Id, pipeIndex);
                            }
                        }

                        break;
                }

                // Raised after dispatch of every parsed message, including unhandled types. An
                // exception from a subscriber ends up in the catch below and is only logged.
                if (AfterMessageHandler != null)
                {
                    AfterMessageHandler(msg);
                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "Error in DataReceived Pipe err=" + str);
            }

            return true;
        }

        /// <summary>
        /// Both AddFiles and RemoveFiles delete each listed path from FilesDao; replyType only
        /// chooses which confirmation is sent.
        /// </summary>
        private void FileAddedRemoved(NotifyMessage msg , NotifyMessageType replyType)
        {
            try
            {
                List<FileConnectDisconnect> files =
                    JsonUtils.Deserialize<List<FileConnectDisconnect>>(msg.Data);

                // A failed delete is logged and the loop continues, so the confirmation still
                // reports Success = true. A null list from Deserialize throws here and reaches the
                // outer catch, so no confirmation is sent.
                foreach (FileConnectDisconnect file in files)
                {
                    LogHelper.Info($"File {file.file}, message {msg.MessageType}");
                    try
                    {
                        Context.FilesDao.Delete(file.file);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("Error UpdatingDB in FileAddedRemoved " + ex.Message);
                    }
                }

                // Sent through the overload without a pipe index and without the request Id. Each
                // entry maps file to FilePath and guid to FolderId.
                Context.NotifyAPI.SendMessage(new NotifyMessage()
                {
                    MessageType = replyType,
                    Success = true,
                    Data = JsonUtils.Serialize(files.Select(b => new FileState() {FilePath = b.file , FolderId = b.guid}).ToList())
                });
            }
            catch (Exception ex)
            {
                LogHelper.Error("Error in FileAddedRemoved " + ex.Message);
            }

            
        }

        private void DoLogout()
        {
            try
            {
                LogHelper.Info("Got new logout message");
                // Logout is done by passing a null configuration. Errors are logged and not
                // rethrown, so callers cannot tell that it failed.
                Context.ServiceControlAPI.UpdateConfig(null);
            }
            catch (Exception ex)
            {
                LogHelper.Error("Error in DoLogout " + ex.Message);
            }
        }

        private void DoLogoutAndReply(NotifyMessage msg, int pipeId)
        {
            DoLogout();
            // Replies with success and empty data whatever the logout outcome, because DoLogout
            // swallows its own errors.
            ReplyGeneric("", NotifyMessageType.ReplyLogout, msg.Id, true, pipeId);
        }

        private void DoReplyUserData(NotifyMessage msg, int pipeId)
        {
            bool success = true;
            string errorMessage = "";
            string data = "";
            try
            {
                // Only AccountType is copied into a fresh ConfigSettings, so other fields keep
                // what a new instance holds. With no current settings, that fresh instance is
                // serialized as it is.
                ConfigSettings settings = new ConfigSettings();
                if (Context.ConfigSettings != null)
                {
                    settings.AccountType = Context.ConfigSettings.AccountType;
                }
                data = JsonUtils.Serialize(settings);
                LogHelper.Info($"DoReplyUserData for pipe {pipeId}");
            }
            catch (Exception ex)
            {
                LogHelper.Error("Error in DoReplyUserData " + ex.Message);
                success = false;
                errorMessage = ex.Message;
            }

            ReplyGeneric(data, NotifyMessageType.ReplyUserData, msg.Id, success, pipeId, errorMessage);
        }

        private void DoGetLogin(NotifyMessage msg, int pipeId)
        {
            bool success = true;
            string errorMessage = "";
            try
            {
                LogHelper.Info("DoGetLogin->try to perform the login.");
                // Acquired inside the try, so the finally releases it whether parsing or
                // UpdateConfig fails. The reply is sent only after the release.
                _loginMessageSync.WaitOne();
                ConfigSettings settings = JsonUtils.Deserialize<ConfigSettings>(msg.Data);
                LogHelper.Info("Got new login message");
                // Proxy use is forced off whatever the client sent. If msg.Data deserializes to
                // null, this line throws and the client receives a failed ReplyLogin carrying the
                // exception message.
                settings.UseProxy = false;
                settings.BypassProxy = false;
                Context.ServiceControlAPI.UpdateConfig(settings);
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "Error in DoGetLogin");
                success = false;
                errorMessage = ex.Message;
            }
            finally
            {
                _loginMessageSync.ReleaseMutex();
            }

            ReplyGeneric("", NotifyMessageType.ReplyLogin, msg.Id, success, pipeId, errorMessage);
        }

        /// <summary>
        /// The reply reuses the request Id so the client can match it to its request. errorMsg
        /// stays null on success paths that omit it.
        /// </summary>
        private void ReplyGeneric(string data, NotifyMessageType replyMessage, string Id, bool success, int pipeId,
            string errorMsg = null)
        {
            LogHelper.Debug($"ReplyGeneric {replyMessage}");

            NotifyMessage nm = NotifyMessage.Create(Id, replyMessage, data);
            nm.Update(success, errorMsg);

            Context.NotifyAPI.SendMessage(nm, pipeId);
        }

        private void DoGetManagedFiles(NotifyMessageType replyMessage, string Id, int pipeId)
        {
            LogHelper.Debug($"DoSyncDoGetManagedFilesReport {replyMessage}");
            string data = "";
            // Without a FileWatcherProvider the reply is a failure with empty data instead of an
            // exception.
            bool success = FileWatcherProvider != null;
            if (success)
            {
                // Copies the values into a list while holding the collection's lock, so
                // serialization works on a snapshot relative to other code locking the same
                // object.
                lock (FileWatcherProvider.ManagedFiles)
                {
                    data = JsonUtils.Serialize(FileWatcherProvider.ManagedFiles.Values.ToList());
                }

                LogHelper.Info($"DoGetManagedFiles for pipe {pipeId}");
            }

            ReplyGeneric(data, replyMessage, Id, success, pipeId);
        }

        private void DoCancelTests(string Id, int pipeId)
        {
            try
            {
                LogHelper.Info($"DoCancelTests");
                // A null FileWatcherProvider throws here and is only logged. No reply is sent in
                // either case.
                FileWatcherProvider.CancelRunningTests();
                LogHelper.Info($"DoCancelTests-after");
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "DoCancelTests");
            }
        }
    }
}
