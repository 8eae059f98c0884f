using Newtonsoft.Json;
using SelfUI.Base;
using SelfUI.Enums;
using System.Collections.Generic;
using System.Linq;

namespace SelfUI.Models
{
    /// <summary>
    /// One kiosk with its menus, languages and equipment, as loaded by DatabaseHandler.GetDevice().
    /// </summary>
    public class DeviceModel : ViewModelBase
    {
        public int Id { get; set; }
        public string DeviceName { get; set; }
        public GROUP_TYPES Group { get; set; }
        public List<MenuModel> Menus { get; set; } = new List<MenuModel>();
        public List<LanguageModel> Languages { get; set; } = new List<LanguageModel>();
        public LanguageModel Language { get; set; }
        private int _currentMenuPageIndex;
        public int CurrentMenuPageIndex
        {
            get => _currentMenuPageIndex;
            set { _currentMenuPageIndex = value; OnPropertyChanged(nameof(CurrentMenuPageIndex)); OnPropertyChanged(nameof(CurrentMenus)); }
        }
        /// <summary>
        /// The tiles of the current menu page. A page ends at a forward navigation tile and the
        /// last page runs to the end, so a device without one has a single page.
        /// </summary>
        [JsonIgnore]
        public List<MenuModel> CurrentMenus
        {
            get
            {
                var pages = new List<List<MenuModel>> { new List<MenuModel>() };
                foreach (MenuModel menu in Menus)
                {
                    pages[pages.Count - 1].Add(menu);
                    if (menu.IsNavigation && menu.IsFoward)
                        pages.Add(new List<MenuModel>());
                }
                return pages.ElementAtOrDefault(CurrentMenuPageIndex) ?? new List<MenuModel>();
            }
        }
        public int RemainPaper { get; set; }
        public CameraModel Camera { get; set; }
        public LightModel Light { get; set; }
        public PrinterModel Printer { get; set; }
    }
}
