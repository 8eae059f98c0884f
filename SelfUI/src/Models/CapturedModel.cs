/*
 * A captured photo's path with selection flags; only IsSelected raises change notification, so
 * bound views update only when it toggles.
 */
using SelfUI.Base;

namespace SelfUI.Models
{
    public class CapturedModel : ViewModelBase
    {
        public string Path { get; set; }
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }
        public bool IsPreview { get; set; }
    }
}
