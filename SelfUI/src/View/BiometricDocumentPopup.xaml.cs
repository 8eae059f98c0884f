/*
 * A popup bound to the shared MainViewModel; clicking an item stores that item's DocumentModel as
 * Document, then closes the popup.
 */
using System.Windows;
using SelfUI.Models;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    public partial class BiometricDocumentPopup : Window
    {
        public BiometricDocumentPopup()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.Document = (DocumentModel)((FrameworkElement)sender).DataContext;
            Close();
        }
    }
}
