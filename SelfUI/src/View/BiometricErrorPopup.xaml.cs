/*
 * A message window that closes itself five seconds after it loads.
 */
using System.Windows;

namespace SelfUI.View
{
    public partial class BiometricErrorPopup : Window
    {
        public BiometricErrorPopup()
        {
            InitializeComponent();
            ErrorPopup.CloseAfter(this, 5);
        }
    }
}
