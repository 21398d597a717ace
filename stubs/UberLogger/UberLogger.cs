// Stand-in for the UberLogger logging package: the two types that src/UberLogger and the logging
// extensions name. src/ holds the rest of its interfaces.
using System;

namespace UberLogger
{
    /// <summary>
    /// Marks a method whose frame a stack trace leaves out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class StackTraceIgnoreAttribute : Attribute {}

    /// <summary>
    /// One log entry, as handed to each ILogger.
    /// </summary>
    public sealed class LogInfo
    {
        public UnityEngine.Object Source;
        public string Channel;
        public LogSeverity Severity;
        public string Message;
    }
}
