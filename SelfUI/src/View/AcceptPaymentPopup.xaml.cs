/*
 * A message window that closes on its own five seconds after loading.
 */
using System.Windows;

namespace SelfUI.View
{
    public partial class AcceptPaymentPopup : Window
    {
        public AcceptPaymentPopup()
        {
            InitializeComponent();
            ErrorPopup.CloseAfter(this, 5);
        }
    }
}
