/*
 * Writes timestamped, colored log lines to the system console and maps log levels to and from
 * three-letter tags. Log saves the current foreground color, lets GetLogTypeStr set a level color
 * as a side effect, writes the line and then restores the color. A direct caller of GetLogTypeStr
 * is left with the changed color.
 */
using System;

namespace CommonClasses.Logger
{
    public static class Console
    {
        public static string GetLogTypeStr(LogType logType)
        {
            string logTypeStr = string.Empty;
            switch (logType)
            {
                case LogType.Info:
                    System.Console.ForegroundColor = ConsoleColor.Gray;
                    logTypeStr = "INF";
                    break;
                case LogType.Debug:
                    System.Console.ForegroundColor = ConsoleColor.Gray;
                    logTypeStr = "DBG";
                    break;
                case LogType.Warning:
                    System.Console.ForegroundColor = ConsoleColor.Yellow;
                    logTypeStr = "WRN";
                    break;
                case LogType.Error:
                    System.Console.ForegroundColor = ConsoleColor.Red;
                    logTypeStr = "ERR";
                    break;
                case LogType.Fatal:
                    System.Console.ForegroundColor = ConsoleColor.Red;
                    logTypeStr = "FTL";
                    break;
                // Unlisted levels keep the current color and get a three-space tag so the columns
                // stay aligned.
                default:
                    logTypeStr = "   ";
                    break;
            }
            return logTypeStr;
        }

        public static LogType GetLogType(string strType)
        {
            LogType logType = LogType.Info;
            switch (strType)
            {
                case "INF":
                    logType = LogType.Info;
                    break;
                case "DBG":
                    logType = LogType.Debug;
                    break;
                case "WRN":
                    logType = LogType.Warning;
                    break;
                case "ERR":
                    logType = LogType.Error;
                    break;
                case "FTL":
                    logType = LogType.Fatal;
                    break;
                // Unknown tags, lowercase tags such as "inf", and null all fall back to Info.
                default:
                    break;
            }
            return logType;
        }
        public static void Log(string message, LogType logType = LogType.Info)
        {
            var defaultForeColor = System.Console.ForegroundColor;
            string logTypeStr = GetLogTypeStr(logType);
            // Lines take the form local time in 24-hour format | [WRN] | message.
            System.Console.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} | [{1}] | {2}", DateTime.Now, logTypeStr, message));
            // Restoring the saved color keeps the level color from carrying over into later
            // console output.
            System.Console.ForegroundColor = defaultForeColor;
        }

    }

}
