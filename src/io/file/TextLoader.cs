/*
 * Reads the language list and one language's text table from key/value files under
 * resource\language, and reports read failures through ErrorWriter instead of throwing.
 * SetUpLanguageList fills two parallel lists, so index i of LanguageKeyList and LanguageNameList
 * describe the same language. Refresh loads the table for one key, and GetText must come after it.
 */
using System;
using System.Collections.Generic;
using Scorerol.io.file.common;
using Scorerol.util;

namespace Scorerol.io.file
{
    public class TextLoader
    {
        const string LANGUAGE_RESOURCE = "\\resource\\language\\";
        const string META_FILE_NAME = "LANGUAGE_META.txt";
        public static List<string> LanguageKeyList;
        public static List<string> LanguageNameList;
        private static Dictionary<string, string> textDictionary;

        public static void SetUpLanguageList()
        {
            LanguageKeyList = new List<string>();
            LanguageNameList = new List<string>();
            // Starting empty means a failed read still leaves two empty, usable lists.
            Dictionary<string, string> meta = new Dictionary<string, string>();
            try
            {
                meta = FileReader.ReadSettingFile(LANGUAGE_RESOURCE + META_FILE_NAME);
            }
            catch (Exception)
            {
                ErrorWriter.Write("Failed to open language meta file. Please reinstall \"resource\\language\\LANGUAGE_META.txt\"");
            }
            ICollection<string> keys = meta.Keys;
            foreach (string key in keys)
            {
                LanguageKeyList.Add(key);
                LanguageNameList.Add(meta[key]);
            }
        }

        public static string GetText(string key)
        {
            return textDictionary[key];
        }

        public static void Refresh(string languageKey)
        {
            // Reset first so a failed read leaves an empty table rather than the previous
            // language's text; GetText then throws KeyNotFoundException for any key.
            textDictionary = new Dictionary<string, string>();
            try
            {
                textDictionary = FileReader.ReadSettingFile(LANGUAGE_RESOURCE + languageKey + ".txt");
            }
            catch (Exception)
            {
                ErrorWriter.Write("Failed to open language file [" + languageKey + "]. Please reinstall \"resource\\language\" folder.");
            }
        }
    }
}
