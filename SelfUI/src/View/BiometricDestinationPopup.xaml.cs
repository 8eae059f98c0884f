/*
 * A popup bound to the shared MainViewModel; clicking an item stores that item's CountryModel as
 * Destination, then closes the popup.
 */
using System.Windows;
using SelfUI.Models;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    public partial class BiometricDestinationPopup : Window
    {
        public BiometricDestinationPopup()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.Destination = (CountryModel)((FrameworkElement)sender).DataContext;
            Close();
        }
    }
}
