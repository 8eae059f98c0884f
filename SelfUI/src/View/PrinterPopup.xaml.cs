/*
 * A message window that closes itself five seconds after it loads.
 */
using System.Windows;

namespace SelfUI.View
{
    public partial class PrinterPopup : Window
    {
        public PrinterPopup()
        {
            InitializeComponent();
            ErrorPopup.CloseAfter(this, 5);
        }
    }
}
