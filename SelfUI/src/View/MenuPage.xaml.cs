/*
 * Shows the menu page bound to the shared view model, and after 15 seconds without a menu-page
 * click returns it to the first page and to TR.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    public partial class MenuPage : Page
    {
        private DispatcherTimer Timer { get; set; }

        public MenuPage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        private void Grid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Selects the first PASSPHOTO menu; if none exists, null is passed to SelectMenu.
            MainViewModel.Instance.SelectMenu(
                MainViewModel.Instance.Device.Menus.FirstOrDefault(f => f.Type == Enums.MENU_TYPES.PASSPHOTO)
            );
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // A new timer is created on every load and stopped on unload, so ticks only run while
            // the page is shown.
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(15);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Ticks are 15 s apart, so a reset lands 15–30 s after the last click: a click 10 s
            // before a tick gives 5 s, then 20 s at the next tick.
            if ((DateTime.Now - MainViewModel.Instance.MenuPageLastClick).TotalSeconds >= 15 && MainViewModel.Instance.Device.CurrentMenuPageIndex != 0)
                MainViewModel.Instance.Device.CurrentMenuPageIndex = 0;

            if ((DateTime.Now - MainViewModel.Instance.MenuPageLastClick).TotalSeconds >= 15 && LanguageViewModel.Instance.CurrentLanguage != "TR")
                LanguageViewModel.Instance.CurrentLanguage = "TR";
        }
    }
}
