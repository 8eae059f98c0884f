using System;
using SelfUI.Base;

namespace SelfUI.ViewModel
{
    public class LanguageViewModel : ViewModelBase
    {
        private static readonly Lazy<LanguageViewModel> _instance = new Lazy<LanguageViewModel>(() => new LanguageViewModel(), true);
        public static LanguageViewModel Instance => _instance.Value;

        public string CurrentLanguage { get; set; } = "TR";

        public string Translate(string key) => throw new NotImplementedException("Start and screens");
    }
}
