// Small working replacement for the I2 Localization plug-in: the game's terms in English, read from
// the terms file that ships with the game (Terms.txt: a term, a tab, its text, a line each).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static Dictionary<string, string> terms;

        /// <summary>
        /// The term's text, or null for a term the file does not hold.
        /// </summary>
        public static string GetTermTranslation(string term)
        {
            if (terms == null)
                terms = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Terms.txt"))
                    .Where(line => line.Contains('\t'))
                    .Select(line => line.Split('\t', 2))
                    .ToDictionary(p => p[0], p => p[1]);
            return terms.TryGetValue(term, out var text) ? text : null;
        }
    }
}
