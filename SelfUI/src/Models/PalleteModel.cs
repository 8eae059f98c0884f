/*
 * A selectable pair of background and foreground values with an index; every set of IsSelected
 * raises a change notice so bound views update.
 */
using SelfUI.Base;

namespace SelfUI.Models
{
    public class PalleteModel : ViewModelBase
    {
        public int Index { get; set; }
        public string Background { get; set; }
        public string Foreground { get; set; }
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }
    }
}
