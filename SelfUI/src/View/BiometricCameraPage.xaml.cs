/*
 * A page bound to the shared MainViewModel, with no logic of its own.
 */
using System.Windows.Controls;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    public partial class BiometricCameraPage : Page
    {
        public BiometricCameraPage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }
    }
}
