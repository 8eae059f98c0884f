using System.Collections.Generic;

namespace SelfUI.Models
{
    /// <summary>
    /// What one renderer of ImageHandler needs to build a preview or a print sheet.
    /// </summary>
    public class ImageProcessRequest
    {
        public MenuModel SelectedMenu { get; set; }
        public List<CapturedModel> Captureds { get; set; }
        public bool IsPreview { get; set; }
        public string OutputPath { get; set; }
        public string Text { get; set; }
        public GalleryModel GalleryModel { get; set; }
    }
}
