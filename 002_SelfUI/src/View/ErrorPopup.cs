using System.Windows;

namespace SelfUI.View
{
    // Code-only placeholder; the "Start and screens" issue replaces it with its XAML view.
    public class ErrorPopup : Window
    {
        public ErrorPopup(string message, int seconds)
        {
        }
    }
}
