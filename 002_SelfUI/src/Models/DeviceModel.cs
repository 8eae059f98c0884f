using SelfUI.Enums;
using System.Collections.Generic;

namespace SelfUI.Models
{
    /// <summary>
    /// One kiosk with its menus, languages and equipment, as loaded by DatabaseHandler.GetDevice().
    /// </summary>
    public class DeviceModel
    {
        public int Id { get; set; }
        public string DeviceName { get; set; }
        public GROUP_TYPES Group { get; set; }
        public List<MenuModel> Menus { get; set; } = new List<MenuModel>();
        public List<LanguageModel> Languages { get; set; } = new List<LanguageModel>();
        public LanguageModel Language { get; set; }
        public int CurrentMenuPageIndex { get; set; }
        public int RemainPaper { get; set; }
        public CameraModel Camera { get; set; }
        public LightModel Light { get; set; }
        public PrinterModel Printer { get; set; }
    }
}
