/*
 * Component extension methods that log to Unity's Debug log with the component as the context
 * object. Every public method forwards to Write, which formats the message, appends any exception
 * and picks the message, warning or error call from the severity. Each method is marked
 * StackTraceIgnore, and LogMethod uses that mark to skip these wrappers when it looks for its
 * caller.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UberLogger;
using UnityEngine;

namespace Assets.Scripts.Extensions
{
    public static class LoggingExtensions
    {
        #region Log

        /// <summary>
        /// Formats the message with args as string.Format does and logs it at Message severity.
        /// </summary>
        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void Log(this Component component, string message, params object[] args)
        {
            Write(component, LogSeverity.Message, message, null, args);
        }
        
        /// <summary>
        /// Logs the name of the nearest calling method that is not marked StackTraceIgnore.
        /// LogMethod is marked itself, so it skips its own frame. If every frame is marked, First
        /// throws.
        /// </summary>
        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogMethod(this Component component)
        {
            // The first frame that is not a logging wrapper's is the caller's.
            var caller = new System.Diagnostics.StackTrace().GetFrames()
                .Select(frame => frame.GetMethod())
                .First(method => method != null && !method.IsDefined(typeof(StackTraceIgnoreAttribute), false));
            // Only the bare method name is logged, without its type, and the null args mean no
            // formatting is attempted.
            Write(component, LogSeverity.Message, caller.Name, null, null);
        }

        /// <summary>
        /// Uses the same Message severity as Log, because Write has no separate debug level.
        /// </summary>
        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogDebug(this Component component, string message, params object[] args)
        {
            Write(component, LogSeverity.Message, message, null, args);
        }

        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogWarn(this Component component, string message, params object[] args)
        {
            Write(component, LogSeverity.Warning, message, null, args);
        }

        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogError(this Component component, string message, params object[] args)
        {
            Write(component, LogSeverity.Error, message, null, args);
        }

        /// <summary>
        /// When the first extra argument is an Exception, the call binds to this overload rather
        /// than the params one, so the exception is appended instead of being formatted into a
        /// placeholder.
        /// </summary>
        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void Log(this Component component, string message, Exception e, params object[] args)
        {
            Write(component, LogSeverity.Message, message, e, args);
        }

        /// <summary>
        /// Lets the caller choose the severity at run time. In this overload the severity comes
        /// before the exception.
        /// </summary>
        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void Log(
            this Component component,
            string message,
            LogSeverity severity,
            Exception e,
            params object[] args)
        {
            Write(component, severity, message, e, args);
        }

        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogDebug(this Component component, string message, Exception e, params object[] args)
        {
            Write(component, LogSeverity.Message, message, e, args);
        }

        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogWarn(this Component component, string message, Exception e, params object[] args)
        {
            Write(component, LogSeverity.Warning, message, e, args);
        }

        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogError(this Component component, string message, Exception e, params object[] args)
        {
            Write(component, LogSeverity.Error, message, e, args);
        }

        /// <summary>
        /// Formats the message with its arguments (it stands as it is without any, or when its
        /// placeholders do not fit them), adds the exception, and hands it to the engine's log at
        /// the severity given.
        /// </summary>
        [StackTraceIgnore]
        private static void Write(Component component, LogSeverity severity, string message, Exception e, object[] args)
        {
            // Formatting runs only when arguments are given, so a message with literal braces and
            // no args is logged unchanged.
            if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(message, args);
                }
                catch (FormatException)
                {
                    // The placeholders do not fit the arguments: the message stands as it is.
                }
            }

            if (e != null)
            {
                // E.g. "Load failed" with an IOException becomes "Load failed
                // System.IO.IOException: ..." followed by the exception's message and stack trace.
                message += " " + e;
            }

            switch (severity)
            {
                case LogSeverity.Warning:
                    Debug.LogWarning(message, component);
                    break;
                case LogSeverity.Error:
                    Debug.LogError(message, component);
                    break;
                // Message, and any severity other than Warning or Error, goes to Debug.Log.
                default:
                    Debug.Log(message, component);
                    break;
            }
        }

        #endregion
    }
}
