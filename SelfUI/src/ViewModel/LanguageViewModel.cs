/*
 * One shared instance loads the translation table the first time Instance is read, and Translate
 * looks keys up under CurrentLanguage. If the file cannot be read or parsed, the error is logged
 * and the table stays empty. Every key then comes back unchanged. Changing CurrentLanguage raises
 * a change notice, so bound views can refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using SelfUI.Base;
using SelfUI.Handlers;

namespace SelfUI.ViewModel
{
    /// <summary>
    /// Texts of the screens in the current language, read from Resources/Languages/translations.json
    /// (language code → key → text).
    /// </summary>
    public class LanguageViewModel : ViewModelBase
    {
        /// <summary>
        /// Passing true makes the Lazy thread-safe, so two threads reading Instance at once still
        /// get one instance and one file read.
        /// </summary>
        private static readonly Lazy<LanguageViewModel> _instance = new Lazy<LanguageViewModel>(() => new LanguageViewModel(), true);
        public static LanguageViewModel Instance => _instance.Value;

        private readonly Dictionary<string, Dictionary<string, string>> translations = new Dictionary<string, Dictionary<string, string>>();

        private LanguageViewModel()
        {
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Languages", "translations.json");
                translations = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                LogHandler.Log("Language file could not be read: " + ex.Message);
            }
        }

        private string currentLanguage = "TR";
        public string CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                currentLanguage = value;
                OnPropertyChanged(nameof(CurrentLanguage));
            }
        }

        /// <summary>
        /// A key without a text in the current language comes back as it is.
        /// </summary>
        public string Translate(string key)
        {
            // For example, with CurrentLanguage "EN" and no "EN" table, or no "Menu" key in it,
            // Translate("Menu") gives back "Menu".
            if (translations.TryGetValue(CurrentLanguage ?? "", out var texts) && texts.TryGetValue(key, out var text))
                return text;
            return key;
        }
    }
}
