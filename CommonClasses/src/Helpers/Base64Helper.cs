/*
 * Converts text to UTF-8 Base64 and back. Decoding gives null for null or empty input and throws
 * FormatException on invalid Base64.
 */
using System;
using System.Text;

namespace CommonClasses.Helpers
{
    public class Base64Helper
    {

        public static string StringToBase64(string data)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
        }


        public static string Base64ToString(string base64Data)
        {
            if (string.IsNullOrEmpty(base64Data))
            {
                return null;
            }

            return Encoding.UTF8.GetString(Convert.FromBase64String(base64Data));
        }
    }
}
