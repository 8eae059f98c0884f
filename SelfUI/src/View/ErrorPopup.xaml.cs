using System;
using System.Windows;
using System.Windows.Threading;

namespace SelfUI.View
{
    public partial class ErrorPopup : Window
    {
        public ErrorPopup(string message, int seconds)
        {
            InitializeComponent();
            text.Text = message;
            CloseAfter(this, seconds);
        }

        /// <summary>
        /// Closes the window the given seconds after it loads, as CaribouCampainPopup does. The
        /// message popups share it.
        /// </summary>
        internal static void CloseAfter(Window window, int seconds)
        {
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            timer.Tick += (s, e) => window.Close();
            window.Loaded += (s, e) => timer.Start();
            window.Closed += (s, e) => timer.Stop();
        }
    }
}
