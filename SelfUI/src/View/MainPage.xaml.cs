using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    /// <summary>
    /// The shell: shows CurrentPage, counts RemainTime down once a second while it is enabled,
    /// warns at 10 s and returns to a fresh menu at 0. The transparent top-left corner opens
    /// SettingsPopup.
    /// </summary>
    public partial class MainPage : Window
    {
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private RemainTimePopup remainTimePopup;

        public MainPage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
            MainViewModel.Instance.PropertyChanged += ViewModel_PropertyChanged;
            timer.Tick += Timer_Tick;
            timer.Start();
            try
            {
                MainViewModel.Instance.CurrentPage = new MenuPage();
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in MainPage: " + ex.Message);
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(MainViewModel.CurrentPage))
                return;
            MainViewModel vm = MainViewModel.Instance;
            frame.Navigate(vm.CurrentPage);
            // Queued, so the code that changed the page finishes before the popup blocks.
            if (vm.CurrentPage is MenuPage && vm.Device?.Group == GROUP_TYPES.CARIBOU)
                Dispatcher.BeginInvoke(new Action(() => new CaribouCampainPopup().ShowDialog()));
        }

        /// <summary>
        /// Pages are shown once, so no back history is kept.
        /// </summary>
        private void Frame_Navigated(object sender, NavigationEventArgs e)
        {
            frame.RemoveBackEntry();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            MainViewModel vm = MainViewModel.Instance;
            if (!vm.IsRemainTimeEnable)
                return;
            vm.RemainTime--;
            if (vm.RemainTime == 10)
            {
                remainTimePopup = new RemainTimePopup { Owner = this };
                remainTimePopup.Show();
            }
            else if (vm.RemainTime <= 0)
            {
                if (remainTimePopup != null && remainTimePopup.IsVisible)
                    remainTimePopup.Close();
                // As SettingsPopup's menu button: the devices stop, then a fresh menu opens. A
                // failure to stop (no open session) does not keep the menu from opening.
                try
                {
                    vm.StopDevices();
                }
                catch (Exception ex)
                {
                    LogHandler.Log("An error occurred in StopDevices: " + ex.Message);
                }
                try
                {
                    vm.CurrentPage = new MenuPage();
                }
                catch (Exception ex)
                {
                    LogHandler.Log("An error occurred in MainPage: " + ex.Message);
                }
            }
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            new SettingsPopup { Owner = this }.ShowDialog();
        }
    }
}
