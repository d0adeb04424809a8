using System;
using System.Collections.Generic;

namespace CommonClasses.SystemErrors
{
    /// <summary>
    /// Holds one text per language, each given as "code='text'" (ua, en). The text runs to the last
    /// quote, so it may hold quotes of its own.
    /// </summary>
    public abstract class LocalizeTextAttribute : Attribute
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        protected LocalizeTextAttribute(string[] texts)
        {
            foreach (string text in texts)
            {
                int start = text.IndexOf("='");
                int end = text.LastIndexOf('\'');

                if (start > 0 && end > start + 1)
                    this.texts[text.Substring(0, start).Trim().ToLowerInvariant()] = text.Substring(start + 2, end - start - 2);
            }
        }

        /// <summary>
        /// Text in the language asked for, else the English one, else null.
        /// </summary>
        public string Text(Language lang = Language.En)
        {
            string code = lang == Language.Uk ? "ua" : "en";

            if (texts.TryGetValue(code, out string text) || texts.TryGetValue("en", out text))
                return text;

            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizeMessageAttribute : LocalizeTextAttribute
    {
        public LocalizeMessageAttribute(params string[] texts) : base(texts) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizeSolutionAttribute : LocalizeTextAttribute
    {
        public LocalizeSolutionAttribute(params string[] texts) : base(texts) { }
    }
}
