/*
 * Shows a popup that closes itself five seconds after loading, using a timer started on Loaded and
 * stopped on Unloaded.
 */
using System.Windows;
using System.Windows.Threading;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for CaribouCampainPopup.xaml
    /// </summary>
    public partial class CaribouCampainPopup : Window
    {
        private DispatcherTimer Timer { get; set; }
        public CaribouCampainPopup()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer();
            Timer.Interval = System.TimeSpan.FromSeconds(5);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
        }
        private void Timer_Tick(object sender, System.EventArgs e)
        {
            // The first tick closes the window, so the timer fires only once.
            Close();
        }
    }
}
