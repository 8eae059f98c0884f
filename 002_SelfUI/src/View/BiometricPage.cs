using System.Windows.Controls;

namespace SelfUI.View
{
    // Code-only placeholder; the "Start and screens" issue replaces it with its XAML view.
    public class BiometricPage : Page
    {
    }
}
