using System;
using JetBrains.Annotations;
using UberLogger;
using UnityEngine;

namespace Assets.Scripts.Extensions
{
    public static class LoggingExtensions
    {
        #region Log

        /// <summary>
        /// StackTraceIgnore keeps these wrapper frames out of UberLogger stack traces, so entries
        /// point at the caller. StringFormatMethod lets JetBrains tools check message against args
        /// as a format string.
        /// </summary>
        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void Log(this Component component, string message, params object[] args)
        {
        }
        
        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogMethod(this Component component)
        {
        }

        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogDebug(this Component component, string message, params object[] args)
        {
        }

        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogWarn(this Component component, string message, params object[] args)
        {
        }

        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogError(this Component component, string message, params object[] args)
        {
        }

        /// <summary>
        /// The Exception comes before args so that params cannot absorb it.
        /// </summary>
        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void Log(this Component component, string message, Exception e, params object[] args)
        {
        }

        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void Log(
            this Component component,
            string message,
            LogSeverity severity,
            Exception e,
            params object[] args)
        {
        }

        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogDebug(this Component component, string message, Exception e, params object[] args)
        {
        }

        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogWarn(this Component component, string message, Exception e, params object[] args)
        {
        }

        [StackTraceIgnore]
        [StringFormatMethod("message")]
        public static void LogError(this Component component, string message, Exception e, params object[] args)
        {
        }

        #endregion
    }
}
