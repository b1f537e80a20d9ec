/*
 * Part of the stand-in for the game: the texts loaded from the lang files, by "domain:key".
 */
using System.Collections.Generic;

namespace Vintagestory.API.Config
{
    public static class Lang
    {
        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        /// <summary>
        /// A key without a domain is read in "game"; an unknown key gives the key itself.
        /// </summary>
        public static string Get(string key)
        {
            return texts.TryGetValue(key.Contains(':') ? key : "game:" + key, out string text) ? text : key;
        }

        /// <summary>
        /// Adds a lang file's entries; its keys take the given domain unless they name one.
        /// </summary>
        internal static void Load(string domain, IDictionary<string, string> entries)
        {
            foreach (KeyValuePair<string, string> entry in entries)
            {
                texts[entry.Key.Contains(':') ? entry.Key : domain + ":" + entry.Key] = entry.Value;
            }
        }
    }
}
