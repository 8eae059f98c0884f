/*
 * A menu's country entry; the database read fills every field except ImagePath.
 */
namespace SelfUI.Models
{
    public class CountryModel
    {
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string DecupeCode { get; set; }
        public string ImagePath { get; set; }
    }
}
