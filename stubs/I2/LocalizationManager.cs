// Stand-in for the I2 Localization plug-in: the language sources are one plain CSV in Resources
// ("I2Languages": a header row "Key,<language>,...", then one row per term). The current language
// starts as the device language when the terms have it, else the first one.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace I2.Loc
{
    public class LanguageSourceData
    {
        internal List<string> languages = new List<string>();
        internal Dictionary<string, string[]> terms = new Dictionary<string, string[]>();
    }

    public static class LocalizationManager
    {
        private static string current;

        public static List<LanguageSourceData> Sources = new List<LanguageSourceData>();

        public static string CurrentLanguage
        {
            get
            {
                if (current == null)
                {
                    List<string> all = GetAllLanguages(true);
                    // A ChineseSimplified or ChineseTraditional phone follows the Chinese terms.
                    string device = Application.systemLanguage.ToString().Replace("Simplified", string.Empty).Replace("Traditional", string.Empty);
                    current = all.Contains(device) ? device : (all.Count > 0 ? all[0] : string.Empty);
                }
                return current;
            }
            set { current = value; }
        }

        public static bool UpdateSources()
        {
            if (Sources.Count > 0)
            {
                return true;
            }
            TextAsset csv = Resources.Load<TextAsset>("I2Languages");
            if (csv == null)
            {
                return false;
            }
            LanguageSourceData source = new LanguageSourceData();
            string[] lines = csv.text.Replace("\r", "").Split('\n');
            source.languages.AddRange(lines[0].Split(',').Skip(1));
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Length == 0)
                {
                    continue;
                }
                string[] cells = lines[i].Split(',');
                source.terms[cells[0]] = cells.Skip(1).ToArray();
            }
            Sources.Add(source);
            return true;
        }

        public static bool HasLanguage(string language) { return GetAllLanguages(true).Contains(language); }

        /// <summary>
        /// skipDisabled is ignored here, because the CSV has no way to mark a language disabled, so
        /// every language of every source is listed once. I2 leaves disabled languages out when it
        /// is true.
        /// </summary>
        public static List<string> GetAllLanguages(bool skipDisabled = true)
        {
            UpdateSources();
            List<string> all = new List<string>();
            foreach (LanguageSourceData source in Sources)
            {
                foreach (string language in source.languages)
                {
                    if (!all.Contains(language))
                    {
                        all.Add(language);
                    }
                }
            }
            return all;
        }

        /// <summary>The term in the current language; null when there is none.</summary>
        public static string GetTranslation(string term)
        {
            UpdateSources();
            foreach (LanguageSourceData source in Sources)
            {
                int index = source.languages.IndexOf(CurrentLanguage);
                if (index >= 0 && source.terms.TryGetValue(term, out string[] values) && index < values.Length && values[index].Length > 0)
                {
                    return values[index];
                }
            }
            return null;
        }
    }
}
