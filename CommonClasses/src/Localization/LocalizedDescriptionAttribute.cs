/*
 * Lets an enum field carry one description pair per language through repeated attributes. The
 * extension methods pick the pair whose language matches the request, defaulting to English. When
 * no attribute matches, Description falls back to the enum name and DescriptionAdditional falls
 * back to an empty string.
 */
using System;
using System.Linq;

namespace CommonClasses.Localization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class LocalizedDescriptionAttribute : Attribute
    {
        public Language Language { get; }
        public string Description { get; }

        public string DescriptionAdditional { get; }

        public LocalizedDescriptionAttribute(Language language, string description, string descriptionAdditional)
        {
            Language = language;
            Description = description;
            DescriptionAdditional = descriptionAdditional;
        }
    }

    public static class EnumLocalizationExtensions
    {
        /// <summary>
        /// If several attributes share a language, the first one reflection returns wins. A value
        /// with no named field, such as an undefined number, makes GetField return null, and the
        /// chain then throws.
        /// </summary>
        public static string Description(this Enum value, Language lang = Language.En)
        {
            var attributes = value.GetType()
                                  .GetField(value.ToString())
                                  .GetCustomAttributes(typeof(LocalizedDescriptionAttribute), false)
                                  .Cast<LocalizedDescriptionAttribute>();

            var match = attributes.FirstOrDefault(a => a.Language == lang);
            return match?.Description ?? value.ToString();
        }

        /// <summary>
        /// Uses the same lookup as Description, but an unmatched language yields an empty string
        /// instead of the enum name.
        /// </summary>
        public static string DescriptionAdditional(this Enum value, Language lang = Language.En)
        {
            var attributes = value.GetType()
                                  .GetField(value.ToString())
                                  .GetCustomAttributes(typeof(LocalizedDescriptionAttribute), false)
                                  .Cast<LocalizedDescriptionAttribute>();

            var match = attributes.FirstOrDefault(a => a.Language == lang);
            return match?.DescriptionAdditional ?? string.Empty;
        }
    }
}
