using System.ComponentModel;
using System.Windows;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    /// <summary>
    /// Every way on (a paper, Devam) and back (Vazgeç, which opens a fresh menu page) changes the
    /// page, and the popup closes when it does.
    /// </summary>
    public partial class AcceptMenuPopup : Window
    {
        public AcceptMenuPopup()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
            MainViewModel.Instance.PropertyChanged += ViewModel_PropertyChanged;
            Closed += (s, e) => MainViewModel.Instance.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainViewModel.CurrentPage))
                Close();
        }
    }
}
