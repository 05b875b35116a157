/*
 * Wraps log4net behind static methods that share one cached logger. InitLogger must run first: it
 * sets the LogPath global property, optionally reads XML configuration, and stores the logger, and
 * later calls return that stored logger whatever arguments they pass. The level methods check that
 * the logger exists, throwing if it does not, then forward the message. The remaining methods work
 * on the log4net repository directly: retargeting a file appender, setting levels, adding
 * appenders, building a size-rolling file appender and shutting down.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Talvezo.DotNet.Utils.Logging
{
    public class LogHelper
    {
        /// <summary>
        /// Set once by InitLogger and never reset here, so the first logName passed wins for the
        /// rest of the process.
        /// </summary>
        private static ILog _log;

        public static ILog InitLogger(string logName, string path, bool readConfig = false)
        {
            if (_log == null)
            {
                // Set before Configure so the value is already in place while configuration is
                // being read.
                log4net.GlobalContext.Properties["LogPath"] = path;
                if (readConfig)
                {
                    // Configure with no arguments reads the application's configuration file.
                    XmlConfigurator.Configure();
                }
                _log = LogManager.GetLogger(logName);
            }

            return _log;
        }

        public static void ChangeFileName(string appenderName, string newFileName)
        {
            if (string.IsNullOrWhiteSpace(appenderName) || string.IsNullOrWhiteSpace(newFileName))
            {
                throw new Exception("Null/Empty appender or newFileName");
            }

            // Names are compared after lowercasing both sides; a match that is not a FileAppender
            // becomes null through the as cast and raises the same not-found exception.
            var appender = LogManager.GetRepository().GetAppenders()
                .FirstOrDefault(ap => ap.Name.ToLower() == appenderName.ToLower()) as FileAppender;

            if (appender == null)
            {
                throw new Exception($"Appender not found {appenderName}");
            }
            
            appender.File = newFileName;
            // Changing File alone does not reopen anything; ActivateOptions makes the appender
            // start writing to the new path.
            appender.ActivateOptions();
        }

        public static ILog GetLogger()
        {
            return _log;
        }

        /// <summary>
        /// Shared guard for the level methods; it throws when InitLogger has not run.
        /// </summary>
        private static void VerifyLogger()
        {
            if (_log == null)
            {
                throw new Exception("_log is null - you forgot to call LogHelper.InitLogger(). Bad you!");
            }
        }

        /// <summary>
        /// Sets the root level of the repository that owns the cached logger, which applies to
        /// every logger that has no level of its own; the cast expects a Hierarchy repository.
        /// </summary>
        public static void SetRootLevel(Level level)
        {
            VerifyLogger();
            if (_log == null)
            {
                return;
            }
            ((Hierarchy) _log.Logger.Repository).Root.Level = level;
        }

        public static void Debug(string message)
        {
            VerifyLogger();
            _log?.Debug(message);
        }

        /// <summary>
        /// string.Format throws FormatException when the format refers to more arguments than prms
        /// holds.
        /// </summary>
        public static void Debug(string format, params object[] prms)
        {
            VerifyLogger();
            var message = string.Format(format, prms);
            _log?.Debug(message);
        }

        /// <summary>
        /// Returns false instead of throwing when InitLogger has not run, unlike the logging
        /// methods.
        /// </summary>
        public static bool IsDebugEnabled => _log?.IsDebugEnabled ?? false;

        public static void Info(string message)
        {
            VerifyLogger();
            _log?.Info(message);
        }

        public static void Info(string format, params object[] prms)
        {
            VerifyLogger();
            var message = string.Format(format, prms);
            _log?.Info(message);
        }

        public static bool IsInfoEnabled => _log?.IsInfoEnabled ?? false;

        public static void Warn(string message)
        {
            VerifyLogger();
            _log?.Warn(message);
        }

        public static void Warn(string format, params object[] prms)
        {
            VerifyLogger();
            var message = string.Format(format, prms);
            _log?.Warn(message);
        }

        public static bool IsWarnEnabled => _log?.IsWarnEnabled ?? false;

        public static void Error(string message)
        {
            VerifyLogger();
            _log?.Error(message);
        }

        public static void Error(string format, params object[] prms)
        {
            VerifyLogger();
            var message = string.Format(format, prms);
            _log?.Error(message);
        }

        public static bool IsErrorEnabled => _log?.IsErrorEnabled ?? false;

        public static void Fatal(string message)
        {
            VerifyLogger();
            _log?.Fatal(message);
        }

        public static void Fatal(string format, params object[] prms)
        {
            VerifyLogger();
            _log?.Fatal(string.Format(format, prms));
        }

        /// <summary>
        /// Acts on any named logger, not only the cached one; levelName is looked up in the
        /// hierarchy's LevelMap, e.g. "DEBUG".
        /// </summary>
        public static void SetLevel(string loggerName, string levelName)
        {
            var log = (Logger) LogManager.GetLogger(loggerName).Logger;

            log.Level = log.Hierarchy.LevelMap[levelName];
        }

        /// <summary>
        /// The appender is attached to the root logger, so it receives events from every logger
        /// that passes them up.
        /// </summary>
        public static void AddAppender(string loggerName, IAppender appender)
        {
            var log = (Hierarchy) LogManager.GetRepository();

            log.Root.AddAppender(appender);
        }

        /// <summary>
        /// Builds a UTF-8 appender that rolls by size at 10MB and keeps up to 10 backups, with UTC
        /// timestamps. Its Name is always "RollingFileAppender", which is the name ChangeFileName
        /// must be given to find it.
        /// </summary>
        public static IAppender CreateFileAppender(string name, string fileName)
        {
            var appender = new RollingFileAppender();
            appender.Name = "RollingFileAppender";
            appender.File = fileName;
            appender.StaticLogFileName = true;
            appender.AppendToFile = true;
            appender.RollingStyle = RollingFileAppender.RollingMode.Size;
            appender.MaxSizeRollBackups = 10;
            appender.MaximumFileSize = "10MB";
            // With the extension preserved, a backup of app.log gets its number before the
            // extension, e.g. app.1.log.
            appender.PreserveLogFileNameExtension = true;
            appender.Encoding = Encoding.UTF8;

            var layout = new PatternLayout
            {
                ConversionPattern = "%utcdate [%logger] [%thread] - %-5level - %message%newline"
            };

            appender.Layout = layout;

            // The layout is activated before the appender so its pattern is ready when the
            // appender starts.
            layout.ActivateOptions();

            appender.ActivateOptions();
            // Adds the appender to the root logger and marks the repository as configured.
            BasicConfigurator.Configure(LogManager.GetRepository(), appender);
            return appender;
        }

        public static void ShutDown()
        {
            // Closes the appenders of all repositories; the cached logger stays set.
            LogManager.Shutdown();
        }
    }
}
