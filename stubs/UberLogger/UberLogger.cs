// Stand-in for the UberLogger library (UberLogger, global UberDebug): passes each log line with its call stack to the registered loggers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace UberLogger
{
    public enum LogSeverity
    {
        Message,
        Warning,
        Error
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class StackTraceIgnore : Attribute
    {
    }

    public interface ILogger
    {
        void Log(LogInfo logInfo);
    }

    public class LogInfo
    {
        public readonly LogSeverity Severity;
        public readonly string Message;
        public readonly List<LogStackFrame> Callstack;

        internal LogInfo(LogSeverity severity, string message, List<LogStackFrame> callstack)
        {
            Severity = severity;
            Message = message;
            Callstack = callstack;
        }
    }

    public class LogStackFrame
    {
        // An engine stack line: "Class:Method(Args) (at File:Line)".
        private static readonly Regex UnityFrame = new Regex(@"^\s*(.*?):(.*?)\((.*?)\)");
        private readonly string formattedMethodName;

        public LogStackFrame(string unityStackFrame)
        {
            Match match = UnityFrame.Match(unityStackFrame ?? string.Empty);
            formattedMethodName = match.Success
                ? string.Format("{0}.{1}({2})", match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value)
                : (unityStackFrame ?? string.Empty).Trim();
        }

        internal LogStackFrame(MethodBase method)
        {
            string parameters = string.Join(",", method.GetParameters().Select(p => p.ParameterType.Name));
            formattedMethodName = string.Format("{0}.{1}({2})", method.DeclaringType != null ? method.DeclaringType.FullName : string.Empty, method.Name, parameters);
        }

        public string GetFormattedMethodName()
        {
            return formattedMethodName;
        }
    }

    /// <summary>
    /// Only UberDebug calls reach the loggers here. UberLogger also takes Unity's own log messages
    /// through Application.logMessageReceivedThreaded, which this stub does not hook, so Debug.Log
    /// lines never reach a logger.
    /// </summary>
    public static class Logger
    {
        private const int MaxMessagesToKeep = 1000;
        private static readonly List<ILogger> loggers = new List<ILogger>();
        private static readonly List<LogInfo> recentMessages = new List<LogInfo>();

        // An engine reset is a new launch: the loggers and messages of the last one go.
        static Logger()
        {
            UnityEngine.Engine.Resetting += () =>
            {
                lock (loggers)
                {
                    loggers.Clear();
                    recentMessages.Clear();
                }
            };
        }

        public static string UnityInternalNewLine => "\n";

        public static void AddLogger(ILogger logger, bool populateWithExistingMessages = true)
        {
            lock (loggers)
            {
                if (populateWithExistingMessages)
                {
                    foreach (LogInfo message in recentMessages)
                    {
                        logger.Log(message);
                    }
                }
                loggers.Add(logger);
            }
        }

        // The caller's frames, leaving out the logger's own and those marked [StackTraceIgnore].
        public static bool GetCallstack(ref List<LogStackFrame> callstack)
        {
            callstack.Clear();
            foreach (StackFrame frame in new StackTrace().GetFrames())
            {
                MethodBase method = frame.GetMethod();
                if (method == null || method.DeclaringType == null || method.IsDefined(typeof(StackTraceIgnore), true)
                    || method.DeclaringType.Namespace == typeof(Logger).Namespace || method.DeclaringType == typeof(UberDebug))
                {
                    continue;
                }
                callstack.Add(new LogStackFrame(method));
            }
            return callstack.Count > 0;
        }

        internal static void Log(LogSeverity severity, object message, object[] par)
        {
            string text = message != null ? message.ToString() : "null";
            if (par != null && par.Length > 0)
            {
                text = string.Format(text, par);
            }
            List<LogStackFrame> callstack = new List<LogStackFrame>();
            GetCallstack(ref callstack);
            LogInfo logInfo = new LogInfo(severity, text, callstack);
            lock (loggers)
            {
                recentMessages.Add(logInfo);
                if (recentMessages.Count > MaxMessagesToKeep)
                {
                    recentMessages.RemoveAt(0);
                }
                foreach (ILogger logger in loggers)
                {
                    logger.Log(logInfo);
                }
            }
        }
    }

    // Writes each line (and, if asked, its call stack) to a file in the persistent data folder.
    public class LoggerFile : ILogger
    {
        private readonly string path;
        private readonly bool includeCallStacks;

        public LoggerFile(string filename = "output_log.txt", bool includeCallStacks = true)
        {
            path = Path.Combine(UnityEngine.Application.persistentDataPath ?? string.Empty, filename);
            this.includeCallStacks = includeCallStacks;
            File.WriteAllText(path, string.Empty);
        }

        public void Log(LogInfo logInfo)
        {
            StringBuilder line = new StringBuilder(logInfo.Message).Append('\n');
            if (includeCallStacks)
            {
                foreach (LogStackFrame frame in logInfo.Callstack)
                {
                    line.Append("  ").Append(frame.GetFormattedMethodName()).Append('\n');
                }
            }
            File.AppendAllText(path, line.ToString());
        }

        public string GetAll()
        {
            return File.ReadAllText(path);
        }

        public byte[] GetAllBytes()
        {
            return File.ReadAllBytes(path);
        }
    }
}

public static class UberDebug
{
    [UberLogger.StackTraceIgnore]
    public static void Log(string message, params object[] par)
    {
        UberLogger.Logger.Log(UberLogger.LogSeverity.Message, message, par);
    }

    [UberLogger.StackTraceIgnore]
    public static void LogWarning(object message, params object[] par)
    {
        UberLogger.Logger.Log(UberLogger.LogSeverity.Warning, message, par);
    }

    [UberLogger.StackTraceIgnore]
    public static void LogError(object message, params object[] par)
    {
        UberLogger.Logger.Log(UberLogger.LogSeverity.Error, message, par);
    }
}
