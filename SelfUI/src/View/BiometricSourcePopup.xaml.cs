/*
 * A popup bound to the shared MainViewModel; clicking an item stores that item's CountryModel as
 * Source, then closes the popup.
 */
using System.Windows;
using SelfUI.Models;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    public partial class BiometricSourcePopup : Window
    {
        public BiometricSourcePopup()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.Source = (CountryModel)((FrameworkElement)sender).DataContext;
            Close();
        }
    }
}
