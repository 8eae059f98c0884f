/*
 * A menu's document name; the database read leaves ImagePath unset.
 */
namespace SelfUI.Models
{
    public class DocumentModel
    {
        public string Document { get; set; }
        public string ImagePath { get; set; }
    }
}
