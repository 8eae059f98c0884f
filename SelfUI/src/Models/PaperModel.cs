/*
 * A paper count with its current and default price.
 */
namespace SelfUI.Models
{
    public class PaperModel
    {
        public int Count { get; set; }
        public double Price { get; set; }
        public double DefaultPrice { get; set; }
    }
}
