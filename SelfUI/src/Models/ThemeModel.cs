/*
 * A theme's preview, print and layer values with a list of live-view entries; IsSelected raises a
 * change notice on every set, even to the same value.
 */
using SelfUI.Base;
using System.Collections.Generic;

namespace SelfUI.Models
{
    public class ThemeModel : ViewModelBase
    {
        public int Index { get; set; }
        public string Preview { get; set; }
        public string Print { get; set; }
        public string Layer { get; set; }
        public List<string> LiveView { get; set; } = new List<string>();
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }
    }
}
