/*
 * A sticker with an index; every set of IsSelected raises a change notice, so bound views can show
 * the selection.
 */
using SelfUI.Base;

namespace SelfUI.Models
{
    public class StickerModel : ViewModelBase
    {
        public int Index { get; set; }
        public string Sticker { get; set; }
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }
    }
}
