// Stand-in for I2 Localization's LocalizationManager (namespace I2.Loc), written for this project
// from its callers in src/. Terms come from a CSV language file (header "Key,English,French,...").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// Looks terms up in the language data. The data is read on first use from I2Languages.csv next
    /// to the assembly (AppContext.BaseDirectory) when that file exists, or given by the host through
    /// LoadLanguageFile / LoadLanguageData. The start language is the first language of the data
    /// ("English" while there is none).
    /// </summary>
    public static class LocalizationManager
    {
        public const string DefaultFileName = "I2Languages.csv";

        public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

        private static List<string> languages = new List<string>();
        private static Dictionary<string, string[]> terms = new Dictionary<string, string[]>(StringComparer.Ordinal);
        private static bool loaded;
        private static string currentLanguage;

        static LocalizationManager()
        {
            Host.ResetHooks += () =>
            {
                ParamManagers.Clear();
                currentLanguage = null;
            };
        }

        /// <summary>
        /// The language terms are shown in. Setting a language the data does not hold is ignored; a
        /// name matches ignoring case, or by its part before " (" ("Portuguese" for "Portuguese (Brazil)").
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                EnsureLoaded();
                return currentLanguage ??= languages.Count > 0 ? languages[0] : "English";
            }
            set
            {
                EnsureLoaded();
                string supported = SupportedLanguage(value);
                if (supported != null) currentLanguage = supported;
            }
        }

        /// <summary>
        /// The term's text in the current language, or null for an unknown term. An empty cell falls
        /// back to the first language that has text. `{[PARAM]}` tokens are filled only when
        /// applyParameters is true (LocalizedString does so).
        /// </summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false)
        {
            EnsureLoaded();
            if (string.IsNullOrEmpty(Term) || !terms.TryGetValue(Term, out string[] row)) return null;

            int index = languages.IndexOf(CurrentLanguage);
            string text = index >= 0 && index < row.Length ? row[index] : null;
            if (string.IsNullOrEmpty(text)) text = row.FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? "";

            if (applyParameters) text = ApplyParams(text);
            return text;
        }

        /// <summary>Host call: replaces the language data with a CSV text.</summary>
        public static void LoadLanguageData(string csvText)
        {
            var rows = ParseCsv(csvText ?? "");
            languages = new List<string>();
            terms = new Dictionary<string, string[]>(StringComparer.Ordinal);
            loaded = true;
            if (rows.Count == 0) return;

            // Column 0 is the key; columns such as Type/Desc are not languages.
            List<string> header = rows[0];
            var languageColumns = new List<int>();
            for (int c = 1; c < header.Count; c++)
            {
                string name = header[c].Trim();
                if (name.Length == 0 || name == "Type" || name == "Desc" || name == "Description") continue;
                int code = name.IndexOf(" [", StringComparison.Ordinal);
                if (code > 0 && name.EndsWith("]")) name = name.Substring(0, code);
                languages.Add(name);
                languageColumns.Add(c);
            }

            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
                terms[row[0]] = languageColumns.Select(c => c < row.Count ? row[c] : "").ToArray();
            }

            if (currentLanguage != null && !languages.Contains(currentLanguage)) currentLanguage = null;
        }

        /// <summary>Host call: loads the language data from a CSV file.</summary>
        public static void LoadLanguageFile(string path)
        {
            LoadLanguageData(File.ReadAllText(path, Encoding.UTF8));
        }

        private static void EnsureLoaded()
        {
            if (loaded) return;
            loaded = true;
            string path = Path.Combine(AppContext.BaseDirectory, DefaultFileName);
            if (File.Exists(path)) LoadLanguageFile(path);
        }

        private static string SupportedLanguage(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string exact = languages.FirstOrDefault(l => string.Equals(l, name, StringComparison.OrdinalIgnoreCase));
            if (exact != null) return exact;
            return languages.FirstOrDefault(l =>
            {
                int paren = l.IndexOf(" (", StringComparison.Ordinal);
                return paren > 0 && string.Equals(l.Substring(0, paren), name, StringComparison.OrdinalIgnoreCase);
            });
        }

        /// <summary>
        /// Replaces each `{[NAME]}` with the first non-null value from the registered parameter
        /// managers, in order; a token no manager knows stays as it is.
        /// </summary>
        internal static string ApplyParams(string text)
        {
            if (string.IsNullOrEmpty(text) || !text.Contains("{[")) return text;
            var result = new StringBuilder();
            int pos = 0;
            while (pos < text.Length)
            {
                int open = text.IndexOf("{[", pos, StringComparison.Ordinal);
                int close = open < 0 ? -1 : text.IndexOf("]}", open + 2, StringComparison.Ordinal);
                if (close < 0)
                {
                    result.Append(text, pos, text.Length - pos);
                    break;
                }
                result.Append(text, pos, open - pos);
                string name = text.Substring(open + 2, close - open - 2);
                string value = ParameterValue(name);
                result.Append(value ?? text.Substring(open, close + 2 - open));
                pos = close + 2;
            }
            return result.ToString();
        }

        private static string ParameterValue(string name)
        {
            foreach (ILocalizationParamsManager manager in ParamManagers.ToArray())
            {
                string value = manager.GetParameterValue(name);
                if (value != null) return value;
            }
            return null;
        }

        /// <summary>RFC 4180 CSV: quoted fields may hold commas, doubled quotes and line breaks.</summary>
        private static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            bool any = false;
            int i = 0;
            if (text.Length > 0 && text[0] == '\uFEFF') i = 1;
            for (; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i++;
                        }
                        else quoted = false;
                    }
                    else field.Append(c);
                    continue;
                }
                switch (c)
                {
                    case '"':
                        quoted = true;
                        any = true;
                        break;
                    case ',':
                        row.Add(field.ToString());
                        field.Clear();
                        any = true;
                        break;
                    case '\r':
                        break;
                    case '\n':
                        if (any || field.Length > 0) row.Add(field.ToString());
                        if (row.Count > 0) rows.Add(row);
                        row = new List<string>();
                        field.Clear();
                        any = false;
                        break;
                    default:
                        field.Append(c);
                        any = true;
                        break;
                }
            }
            if (any || field.Length > 0) row.Add(field.ToString());
            if (row.Count > 0) rows.Add(row);
            return rows;
        }
    }
}
