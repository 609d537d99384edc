using System;
using System.Collections.Generic;
using System.IO;

namespace GalneRa.Recover.Classes
{
    /// <summary>
    /// Gives the form's texts in the language the page chose. The texts of a language are read
    /// from Languages\{language}.txt beside the program, one "key=text" a line; a key the file
    /// lacks, or a language without a file, gives the default text.
    /// </summary>
    public class TranslateHandler
    {
        /// <summary>
        /// The page sends its language as this enum's number.
        /// </summary>
        public enum GBLanguage
        {
            English = 0,
            Danish = 1
        }

        public delegate void LanguageChangedHandler();
        public event LanguageChangedHandler LanguageChanged;

        private static TranslateHandler instance;
        private static object lockObject = new object();
        private Dictionary<string, string> texts = new Dictionary<string, string>();

        private TranslateHandler() { }

        public static TranslateHandler Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new TranslateHandler();
                        DebugLog.Log("New instance", "TranslateHandler.Instance");
                    }
                    return instance;
                }
            }
        }

        public GBLanguage Language { get; private set; }

        public void setLang(GBLanguage language)
        {
            Dictionary<string, string> newTexts = new Dictionary<string, string>();
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages", language + ".txt");
            try
            {
                if (File.Exists(filePath))
                {
                    foreach (string line in File.ReadAllLines(filePath))
                    {
                        int separator = line.IndexOf('=');
                        if (separator > 0)
                        {
                            newTexts[line.Substring(0, separator)] = line.Substring(separator + 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.Instance.Log(ex, "TranslateHandler.setLang");
            }
            texts = newTexts;
            Language = language;

            if (LanguageChanged != null)
            {
                LanguageChanged();
            }
        }

        public string Translate(string key, string defaultText, string dataPrefix = "", string dataSuffix = "")
        {
            string text;
            if (texts.TryGetValue(dataPrefix + key + dataSuffix, out text))
            {
                return text;
            }
            return defaultText;
        }
    }
}
