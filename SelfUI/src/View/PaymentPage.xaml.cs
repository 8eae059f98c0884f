/*
 * Payment page whose bindings read from the shared MainViewModel singleton.
 */
using System.Windows.Controls;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    public partial class PaymentPage : Page
    {
        public PaymentPage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }
    }
}
