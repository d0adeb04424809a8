/*
 * Turns enum values into an integer code and into display text. The display text comes from a
 * Description attribute, or is the member name when there is none.
 */
using CommonClasses.Devices.POSTerminal.Statuses;
using CommonClasses.Localization;
using Serilog;
using System;
using System.ComponentModel;
using System.Reflection;

namespace CommonClasses.ClassesExtension
{
    public static class EnumExtensions
    {
        public static int Code(this Enum value)
        {
            // Conversion failures are logged as fatal and reported as -1 rather than thrown.
            try
            {
                return Convert.ToInt32(value);
            }
            catch (Exception e)
            {
                Serilog.Log.Fatal(e.Message);
            }
            return -1;

        }
        public static string GetDescription(this Enum value)
        {
            var attribute = value.GetType()
                .GetField(value.ToString())
                .GetCustomAttribute<DescriptionAttribute>();

            // A member with no Description attribute shows its own name, so a member Ready gives
            // "Ready".
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
