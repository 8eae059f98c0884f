using System.Windows.Controls;

namespace SelfUI.View
{
    // Code-only placeholder; the "Payments" issue replaces it with its XAML view.
    public class PosPage : Page
    {
    }
}
