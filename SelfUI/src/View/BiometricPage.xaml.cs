/*
 * A page whose only work is binding to the shared MainViewModel.
 */
using System.Windows.Controls;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    public partial class BiometricPage : Page
    {
        public BiometricPage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }
    }
}
