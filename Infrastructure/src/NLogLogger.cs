/*
 * Asynchronous logger. Callers on any thread enqueue a level, a target NLog logger and a message
 * into one static queue. A single long-running background task encrypts each message and writes it
 * at its level. The static constructor loads NLog.config from the application folder and may first
 * move existing debug log files into an archive subfolder. CreateLoggerInstance names each logger
 * after the calling type, and the first instance created starts the worker. Dispose completes the
 * shared queue, which ends logging for every instance, not only the one disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using NLog.Config;
using Utils;

namespace Infrastructure
{
    /// <summary>
    /// Wrapper around the NLog logger that writes encrypted messages
    /// </summary>
    public class NLogLogger : ICustomLogger, IDisposable
    {
        /// <summary>
        /// NLog target for this instance. Every queued message carries it, so the worker writes
        /// under the creating type's name.
        /// </summary>
        private Logger Logger;
        /// <summary>
        /// Set to the most recently created instance on each CreateLoggerInstance call.
        /// </summary>
        private static ICustomLogger CustomLogger;
        /// <summary>
        /// Background worker that drains LoggerCollection; it is created once and shared by all
        /// instances.
        /// </summary>
        private static Task EncryptRunner;
        private static readonly object _syncobj = new object();
        /// <summary>
        /// Queue shared by all instances. Producers add without waiting, and the worker consumes
        /// items in arrival order.
        /// </summary>
        static BlockingCollection<LoggerInfo> LoggerCollection = new BlockingCollection<LoggerInfo>();

        static NLogLogger()
        {
            // Loaded before any logger is created, so the targets and levels in NLog.config from
            // the application base directory apply to every instance.
            NLog.LogManager.Configuration = new XmlLoggingConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NLog.config"), true);
            string logFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SeldaNix\\SeldaNix Outlook Addin" + "\\Outlook_Log\\";
            // Any IO failure here, such as the log folder not existing yet, is swallowed so type
            // initialization still succeeds and logging keeps working.
            try
            {
                DirectoryInfo logFolder = new DirectoryInfo(logFolderPath);
                var firstSubfolder = logFolder.GetDirectories().FirstOrDefault();

                // Only the first subfolder is examined. If there is none, or its name lacks
                // 4.0_Logs, a 4.0_Logs folder is created and the loose DEBUG files are moved into
                // it.
                if (firstSubfolder == null || (firstSubfolder != null && !firstSubfolder.Name.Contains("4.0_Logs")))
                {
                    DirectoryInfo archiveFolder = Directory.CreateDirectory(logFolderPath + "4.0_Logs");
                    FileInfo[] files = logFolder.GetFiles().ToArray();

                    foreach (FileInfo File in files)
                    {
                        // The match is case-insensitive through ToUpper, so debug.log and
                        // Debug_1.txt both move; other files stay where they are.
                        if (File.Name.ToUpper().StartsWith("DEBUG"))
                        {
                            System.IO.File.Move(File.FullName, (archiveFolder.FullName + "\\" + File.Name));
                        }
                    }
                }
            }
            catch (Exception ex) { }
        }

        private NLogLogger(Type t)
        {
            Logger = LogManager.GetLogger(GenericToString(t));
            CheckLoggerQueue();
        }

        public static ICustomLogger CreateLoggerInstance()
        {
            // StackFrame(1) is the method that called this one, so the logger is named after the
            // requesting type. For example, the static field initializer in SecurePerimeterRestApi
            // yields Infrastructure.SecurePerimeterRestApi.
            CustomLogger = new NLogLogger(new StackFrame(1).GetMethod().DeclaringType);
            return CustomLogger;
        }

        /// <summary>
        /// Builds a readable full name and expands generic arguments recursively. For example,
        /// List&lt;int&gt; has Name List`1, so the `1 suffix is cut and the result is
        /// System.Collections.Generic.List&lt;System.Int32&gt;.
        /// </summary>
        private static string GenericToString(Type type)
        {
            var name = type.Namespace + "." + type.Name;
            var typeArguments = type.GetGenericArguments();
            if (typeArguments.Count() == 0) return name;

            name = name.Remove(name.LastIndexOf("`"));
            return name + "<" + string.Join(", ", typeArguments.Select(a => GenericToString(a))) + ">";
        }
        private void CheckLoggerQueue()
        {
            // Only the first instance starts the worker; later instances find it set and reuse it.
            if (EncryptRunner == null)
            {
                EncryptRunner = Task.Factory.StartNew(() =>
        {
            LogWithEncrypt();
        }, TaskCreationOptions.LongRunning);
            }
        }

        private void LogWithEncrypt()
        {
            // Runs until Dispose has called CompleteAdding and the queue is empty.
            while (LoggerCollection != null && !LoggerCollection.IsCompleted)
            {
                lock (_syncobj)
                {
                    Thread.Sleep(300);
                    if (LoggerCollection.Count > 0)
                    {
                        // GetConsumingEnumerable removes each item and waits for more. It ends
                        // only after CompleteAdding with an empty queue, so after the first
                        // message arrives the worker stays here until Dispose.
                        foreach (var logmsg in LoggerCollection.GetConsumingEnumerable())
                        {
                            // Each message is encrypted before NLog sees it. If encryption yields
                            // null or empty, the message is dropped.
                            string str = Encryption.Encrypt(logmsg.Message);
                            if (!string.IsNullOrEmpty(str) && !string.IsNullOrEmpty(logmsg.LogType.Name))
                            {
                                // NLog level names are Trace, Debug, Info, Warn, Error and Fatal.
                                // They are lowercased to pick the matching call, and any other
                                // name writes nothing.
                                switch (logmsg.LogType.Name.ToLower())
                                {
                                    case "info":
                                        {
                                            logmsg.Logger.Info(str);
                                            break;
                                        }
                                    case "error":
                                        {
                                            logmsg.Logger.Error(str);
                                            break;
                                        }
                                    case "debug":
                                        {
                                            logmsg.Logger.Debug(str);
                                            break;
                                        }
                                    case "fatal":
                                        {
                                            logmsg.Logger.Fatal(str);
                                            break;
                                        }
                                    case "warn":
                                        {
                                            logmsg.Logger.Warn(str);
                                            break;
                                        }
                                    case "trace":
                                        {
                                            logmsg.Logger.Trace(str);
                                            break;
                                        }

                                }
                            }
                        }
                    }
                    else
                    {
                        // Longer pause while nothing is queued, on top of the 300 ms above.
                        Thread.Sleep(5000);
                    }
                }
            }
        }

        /// <summary>
        /// Only enqueues; the write happens later on the worker thread. After Dispose, Add throws
        /// InvalidOperationException because the queue no longer accepts items.
        /// </summary>
        private void SetLoggerInfo(NLog.ILogger log, LogLevel level, string msg)
        {
            var LogInfo = new LoggerInfo();
            LogInfo.LogType = level;
            LogInfo.Logger = log;
            LogInfo.Message = msg;
            LoggerCollection.Add(LogInfo);
        }

        /// <summary>
        /// Completes the static queue shared by all instances. The worker then writes what is left
        /// and exits, and any failure here is ignored.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (LoggerCollection != null)
                {
                    LoggerCollection.CompleteAdding();
                }
            }
            catch (Exception ex)
            {
            }
        }
        public void Info(string msg)
        {
            SetLoggerInfo(Logger, NLog.LogLevel.Info, msg);
        }

        public void Debug(string msg)
        {
            SetLoggerInfo(Logger, NLog.LogLevel.Debug, msg);
        }

        public void Error(string msg, Exception ex)
        {
            // Joins the message, exception text and stack trace into one entry, for example "Save
            // failed , Access denied   at ...".
            SetLoggerInfo(Logger, NLog.LogLevel.Error, string.Format("{0} , {1} {2}", msg, ex.Message, ex.StackTrace));
        }



        public void Fatal(string msg)
        {
            SetLoggerInfo(Logger, NLog.LogLevel.Fatal, msg);
        }

        public void Trace(string msg)
        {
            SetLoggerInfo(Logger, NLog.LogLevel.Trace, msg);
        }

        public void Warn(string msg)
        {
            SetLoggerInfo(Logger, NLog.LogLevel.Warn, msg);
        }

        public void Error(string msg)
        {
            SetLoggerInfo(Logger, NLog.LogLevel.Error, msg);
        }
    }
}
