using CommonClasses.SystemErrors;
using System;
using System.Net.Sockets;
using System.Reflection;

namespace CommonClasses.ClassesExtension
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Finds the ErrorType named after the exception's type or, failing that, after the nearest
        /// base type; a SocketException maps by its socket error to "SocketException_" + error, else
        /// SocketException_Exception. Anything else is Unknown.
        /// </summary>
        public static ErrorAdditionalData AdditionalData(this Exception exception, Language lang = Language.En)
        {
            ErrorType errorType = ErrorType.Unknown;

            if (exception is SocketException socketException)
            {
                if (!Enum.TryParse("SocketException_" + socketException.SocketErrorCode, out errorType))
                    errorType = ErrorType.SocketException_Exception;
            }
            else
            {
                for (Type type = exception.GetType(); type != null; type = type.BaseType)
                {
                    if (Enum.IsDefined(typeof(ErrorType), type.Name))
                    {
                        errorType = (ErrorType)Enum.Parse(typeof(ErrorType), type.Name);
                        break;
                    }
                }
            }

            FieldInfo field = typeof(ErrorType).GetField(errorType.ToString());

            return new ErrorAdditionalData
            {
                ErrorCode = (int)errorType,
                ErrorMessage = field.GetCustomAttribute<LocalizeMessageAttribute>()?.Text(lang) ?? errorType.ToString(),
                ErrorDescription = field.GetCustomAttribute<LocalizeSolutionAttribute>()?.Text(lang) ?? string.Empty
            };
        }
    }
}
