/*
 * Enumerates application error codes, each with a LocalizeMessage attribute holding Ukrainian and
 * English text, and some also with a LocalizeSolution attribute suggesting a remedy. Codes fall
 * into fixed numeric bands: 1 through 12 mirror common .NET exception types, 30000 through 30005
 * cover socket failures, and 99998 and 99999 are catch-all system errors. Because each number is
 * explicit, reordering or inserting members does not change any existing code.
 */
using System;
using System.Text.Json.Serialization;

namespace CommonClasses.SystemErrors
{
    public enum ErrorType
    {
        // .NET Exceptions
        [LocalizeMessage("ua='Аргумент не може бути null'", "en='Argument cannot be null'")]
        ArgumentNullException = 1,

        [LocalizeMessage("ua='Аргумент виходить за межі діапазону'", "en='Argument is out of range'")]
        ArgumentOutOfRangeException = 2,

        [LocalizeMessage("ua='Некоректний аргумент'", "en='Invalid argument'")]
        ArgumentException = 3,

        /// <summary>
        /// IOException is the first code that also has a LocalizeSolution; codes without one carry
        /// only a message.
        /// </summary>
        [LocalizeMessage("ua='Помилка вводу/виводу'", "en='Input/output error'")]
        [LocalizeSolution("ua='Перевірте доступність ресурсу'", "en='Check the resource availability'")]
        IOException = 4,

        /// <summary>
        /// JsonReaderException and JsonException have separate codes, so a reading failure can be
        /// told apart from other JSON errors.
        /// </summary>
        [LocalizeMessage("ua='Помилка JSON при читанні'", "en='JSON reading error'")]
        JsonReaderException = 5,

        [LocalizeMessage("ua='Загальна помилка JSON'", "en='General JSON error'")]
        JsonException = 6,

        [LocalizeMessage("ua='Операція не підтримується'", "en='Operation not supported'")]
        NotSupportedException = 7,

        [LocalizeMessage("ua='Об'єкт було видалено'", "en='Object has been disposed'")]
        ObjectDisposedException = 8,

        [LocalizeMessage("ua='Недопустима операція'", "en='Invalid operation'")]
        InvalidOperationException = 9,

        [LocalizeMessage("ua='Перевищено час очікування'", "en='Timeout exceeded'")]
        TimeoutException = 10,

        [LocalizeMessage("ua='Доступ заборонений'", "en='Access denied'")]
        [LocalizeSolution("ua='Перевірте права доступу'", "en='Check access permissions'")]
        UnauthorizedAccessException = 11,

        [LocalizeMessage("ua='Помилка COM-виклику'", "en='COM call error'")]
        [LocalizeSolution("ua='Перевірте налаштування COM'", "en='Check COM configuration'")]
        COMException = 12,

        // Socket Exceptions (SocketException + ошибка)

        [LocalizeMessage("ua='Помилка підключення'", "en='Connection error'")]
        [LocalizeSolution("ua='Перевірте з’єднання'", "en='Check the connection'")]
        SocketException_ConnectionRefused = 30000,

        /// <summary>
        /// The socket band counts up from 30000 with no gaps and ends at 30005.
        /// </summary>
        [LocalizeMessage("ua='Хост не знайдено'", "en='Host not found'")]
        [LocalizeSolution("ua='Перевірте ім’я хоста'", "en='Verify the host name'")]
        SocketException_HostNotFound = 30001,

        [LocalizeMessage("ua='Хост недоступний'", "en='Host unreachable'")]
        [LocalizeSolution("ua='Перевірте мережеві налаштування'", "en='Check network settings'")]
        SocketException_HostUnreachable = 30002,

        [LocalizeMessage("ua='Мережа недоступна'", "en='Network unreachable'")]
        [LocalizeSolution("ua='Перевірте налаштування мережі'", "en='Check network configuration'")]
        SocketException_NetworkUnreachable = 30003,

        /// <summary>
        /// This socket timeout has its own code, separate from TimeoutException at 10.
        /// </summary>
        [LocalizeMessage("ua='Час очікування вичерпано'", "en='Operation timed out'")]
        [LocalizeSolution("ua='Перевірте з’єднання'", "en='Verify connection and retry'")]
        SocketException_TimedOut = 30004,

        /// <summary>
        /// Its messages describe a general socket error, so it covers socket failures that fit none
        /// of the specific codes above.
        /// </summary>
        [LocalizeMessage("ua='Загальна помилка сокету'", "en='General socket error'")]
        [LocalizeSolution("ua='Перевірте мережеві налаштування та статус сервера'", "en='Check network settings and server status'")]
        SocketException_Exception = 30005,

        // System Errors
        [LocalizeMessage("ua='Помилка виконання'", "en='Execution error'")]
        [LocalizeSolution("ua='Зверніться до підтримки або перевірте журнал подій'", "en='Contact support or check event logs'")]
        ExecutionError = 99998,

        /// <summary>
        /// No member has the value 0, so a default ErrorType is not Unknown, and Unknown has to be
        /// assigned explicitly as 99999.
        /// </summary>
        [LocalizeMessage("ua='Невідома помилка'", "en='Unknown error'")]
        [LocalizeSolution("ua='Зверніться до підтримки або перевірте журнал подій'", "en='Contact support or check event logs'")]
        Unknown = 99999
    }

}
