/*
 * Pairs a language code with the path of an image.
 */
namespace SelfUI.Models
{
    public class LanguageModel
    {
        public string LanguageCode { get; set; }
        public string ImagePath { get; set; }
    }
}
