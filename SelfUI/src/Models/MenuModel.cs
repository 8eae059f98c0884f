/*
 * One menu entry: its name, type, image and flags, the live-view size, and the papers, payments,
 * countries, documents, palettes, themes and stickers it offers.
 */
using SelfUI.Enums;
using System.Collections.Generic;

namespace SelfUI.Models
{
    public class MenuModel
    {
        public string Name { get; set; }
        public MENU_TYPES Type { get; set; }
        public string ImagePath { get; set; }
        public bool Discount { get; set; }
        public bool IsNavigation { get; set; }
        public bool IsFoward { get; set; }
        public int LiveViewHeight { get; set; }
        public int LiveViewWidth { get; set; }
        /// <summary>
        /// Each list starts empty, not null, so a menu built without one can still be iterated.
        /// </summary>
        public List<PaperModel> Papers { get; set; } = new List<PaperModel>();
        public List<PaymentModel> Payments { get; set; } = new List<PaymentModel>();
        public List<CountryModel> Countries { get; set; } = new List<CountryModel>();
        public List<DocumentModel> Documents { get; set; } = new List<DocumentModel>();
        public List<PalleteModel> Pallets { get; set; } = new List<PalleteModel>();
        public List<ThemeModel> Themes { get; set; } = new List<ThemeModel>();
        public List<StickerModel> Stickers { get; set; } = new List<StickerModel>();
    }
}
