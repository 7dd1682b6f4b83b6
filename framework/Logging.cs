/*
 * Sends log output to System.Diagnostics.Trace. Errors and warnings are written at any switch
 * level, prefixed with a category name. The TraceIn/TraceOut pair writes only when
 * IsDebugLoggingEnabled is true, and TraceIn returns the Stopwatch that the caller hands back to
 * TraceOut.
 */
using System;
using System.Diagnostics;
using BrariVan.Framework.ErrorHandling;

namespace BrariVan.Utility.Common.Logging
{
    public class LoggingCategory
    {
        public LoggingCategory(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Writes through System.Diagnostics.Trace; the "BrariVan" trace switch set to Verbose enables debug logging.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// TraceSwitch takes its level from the application's configuration under the name
        /// "BrariVan"; with no entry it stays Off, so debug lines are suppressed.
        /// </summary>
        private static readonly TraceSwitch LogSwitch = new TraceSwitch("BrariVan", "BrariVan logging");

        public static bool IsDebugLoggingEnabled
        {
            get { return LogSwitch.TraceVerbose; }
        }

        /// <summary>
        /// Writes whatever the switch level; TraceIn and TraceOut check IsDebugLoggingEnabled
        /// first, so they build no message at lower levels.
        /// </summary>
        public static void Debug(string message)
        {
            Trace.WriteLine(message, "Debug");
        }

        public static void Error(string message)
        {
            Trace.TraceError(message);
        }

        public static void Error(LoggingCategory category, Exception exception)
        {
            Trace.TraceError(category.Name + ": " + ErrorUtility.GetExceptionReport(exception));
        }

        public static void Warn(LoggingCategory category, string message)
        {
            Trace.TraceWarning(category.Name + ": " + message);
        }

        public static Stopwatch TraceIn(LoggingCategory category)
        {
            if (IsDebugLoggingEnabled) Debug(category.Name + ": in");
            return new Stopwatch();
        }

        public static void TraceOut(LoggingCategory category, Stopwatch stopwatch)
        {
            if (IsDebugLoggingEnabled) Debug(category.Name + ": out after " + stopwatch.ElapsedMilliseconds + " ms");
        }
    }
}
