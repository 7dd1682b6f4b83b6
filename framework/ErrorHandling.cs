using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace BrariVan.Framework.ErrorHandling
{
    /// <summary>
    /// Identifies an error; each code is a static field carrying its <see cref="DefaultErrorMessageAttribute"/>.
    /// </summary>
    [Serializable]
    public class ErrorCode
    {
        private readonly string _code;

        public ErrorCode(string code)
        {
            _code = code;
        }

        [DefaultErrorMessage("The component could not be initialized.")]
        public static readonly ErrorCode ComponentInitializationError = new ErrorCode("Framework.001");

        /// <summary>
        /// The text of the [DefaultErrorMessage] on the static field that holds this code, or the code itself.
        /// </summary>
        internal string DefaultErrorMessage
        {
            get
            {
                for (Type type = GetType(); type != null; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                    {
                        // Codes are compared by their string, so a deserialized copy finds its field too.
                        ErrorCode code = field.GetValue(null) as ErrorCode;
                        if (code == null || code._code != _code) continue;
                        DefaultErrorMessageAttribute attribute = (DefaultErrorMessageAttribute)Attribute.GetCustomAttribute(field, typeof(DefaultErrorMessageAttribute));
                        if (attribute != null) return attribute.Message;
                    }
                }
                return _code;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DefaultErrorMessageAttribute : Attribute
    {
        public DefaultErrorMessageAttribute(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// Base of the component exceptions: the message is the code's default message with the parameters put into {0}, {1}.
    /// </summary>
    [Serializable]
    public class BaseException : Exception
    {
        public BaseException() { }

        public BaseException(ErrorCode code, params object[] parameters) : base(BuildMessage(code, parameters)) { }

        public BaseException(Exception wrappedException, ErrorCode code, params object[] parameters) : base(BuildMessage(code, parameters), wrappedException) { }

        public BaseException(Exception wrappedException) : base(wrappedException.Message, wrappedException) { }

        protected BaseException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        private static string BuildMessage(ErrorCode code, object[] parameters)
        {
            string message = code.DefaultErrorMessage;
            if (parameters == null || parameters.Length == 0) return message;
            return string.Format(message, parameters);
        }
    }

    public static class ErrorUtility
    {
        /// <summary>
        /// The message, type and stack trace of the exception and of each inner exception.
        /// </summary>
        public static string GetExceptionReport(Exception exception)
        {
            StringBuilder report = new StringBuilder();
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (current != exception) report.AppendLine("--- Inner exception ---");
                report.AppendLine("Message: " + current.Message);
                report.AppendLine("Type: " + current.GetType().FullName);
                report.AppendLine("Stack trace: " + current.StackTrace);
            }
            return report.ToString();
        }
    }
}
