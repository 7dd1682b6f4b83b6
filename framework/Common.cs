/*
 * Shared helpers: string emptiness checks, a guard that throws ArgumentNullException for a null
 * value, a stopwatch wrapper that starts timing when it is constructed, and a serializable holder
 * for a web method's byte payload.
 */
using System;

namespace BrariVan.Utility.Common
{
    public static class ValueUtility
    {
        public static bool IsEmptyOrNullString(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotEmptyOrNullString(string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static void AssertNotNullObject(string name, object value)
        {
            if (value == null) throw new ArgumentNullException(name);
        }
    }

    /// <summary>
    /// Times a traced operation, from Log.TraceIn to Log.TraceOut.
    /// </summary>
    public class Stopwatch
    {
        /// <summary>
        /// StartNew runs the clock from the moment the wrapper is constructed; there is no way to
        /// stop or reset it.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch _stopwatch = System.Diagnostics.Stopwatch.StartNew();

        public long ElapsedMilliseconds
        {
            get { return _stopwatch.ElapsedMilliseconds; }
        }
    }

    /// <summary>
    /// The binary-serialized result of a web method.
    /// </summary>
    [Serializable]
    public class WebServicePayload
    {
        public byte[] Payload { get; set; }
    }
}
