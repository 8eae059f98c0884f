using System.Windows;

namespace SelfUI.View
{
    /// <summary>
    /// Shown on its own thread while the pass photo is processed; GeneratePreview closes it.
    /// </summary>
    public partial class BiometricWaitingPopup : Window
    {
        public BiometricWaitingPopup()
        {
            InitializeComponent();
        }
    }
}
