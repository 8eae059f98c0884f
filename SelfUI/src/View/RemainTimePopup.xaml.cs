/*
 * Shows a popup bound to the shared MainViewModel that closes itself after 15 seconds if left
 * alone. A click plays the click sound, sets the view model's RemainTime back to 60 and closes at
 * once. Window_Loaded creates the timer that Window_Unloaded stops.
 */
using System;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Utilities;
using SelfUI.ViewModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;


namespace SelfUI.View
{
    public partial class RemainTimePopup
    {
        private DispatcherTimer Timer { get; set; }

        public RemainTimePopup()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        [LogAspect]
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Player.Play(SOUND_TYPE.CLICK);

            // The new value is written before Close, so the view model already holds 60 when the
            // window goes away.
            MainViewModel.Instance.RemainTime = 60;
            Close();
        }
        [LogAspect]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A new timer is made on each load, and its first Tick closes the window, so 15
            // seconds is how long the popup stays up without a click.
            Timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(15)
            };
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }
        [LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            Close();
        }
        [LogAspect]
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Timer is only assigned in Window_Loaded, so this relies on Loaded having run;
            // stopping it keeps a later Tick from calling Close on a window that has already gone.
            Timer.Stop();
        }

  
    }
}
