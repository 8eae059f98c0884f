/*
 * Modal confirmation dialog for cancelling a payment, bound to the shared view model. After
 * loading it shows a warning with yes and no buttons and starts a 15-second timer. Pressing yes,
 * or the timer firing first, hides the buttons, shows a canceling message and sets DialogResult to
 * true after 5 seconds. Pressing no returns false at once.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for CancelPaymentPopup.xaml
    /// </summary>
    public partial class CancelPaymentPopup
    {
        /// <summary>
        /// Created in Window_Loaded and stopped on yes or on unload.
        /// </summary>
        private DispatcherTimer Timer { get; set; }
        private Enums.PAYMENT_TYPES Payment { get; set; }

        public CancelPaymentPopup(Enums.PAYMENT_TYPES payment)
        {
            InitializeComponent();
            DataContext = ViewModel.MainViewModel.Instance;
            Payment = payment;
        }

        /// <summary>
        /// Stopping the timer first keeps it from starting a second delayed close while this one is
        /// pending.
        /// </summary>
        [Handlers.LogAspect]
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Utilities.Player.Play(Enums.SOUND_TYPE.CLICK, "TR");
            Timer.Stop();

            infoText.Text = ViewModel.LanguageViewModel.Instance.Translate("CancelingProcess");
            yesButton.Visibility = Visibility.Hidden;
            noButton.Visibility = Visibility.Hidden;

            // The 5-second wait runs on a pool thread so the dialog stays responsive. DialogResult
            // is set back on the dispatcher, because WPF window members must be used on the UI
            // thread.
            Task.Run(() =>
            {
                Task.Delay(5000).Wait();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DialogResult = true;
                    Close();
                }));
            });
        }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it, so no explicit Close
        /// is needed here.
        /// </summary>
        [Handlers.LogAspect]
        private void Border_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            Utilities.Player.Play(Enums.SOUND_TYPE.CLICK, "TR");
            DialogResult = false;
        }

        /// <summary>
        /// The dialog starts in its warning state here instead of in the constructor, and the
        /// auto-cancel countdown starts only once the window has loaded.
        /// </summary>
        [Handlers.LogAspect]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            infoText.Text = ViewModel.LanguageViewModel.Instance.Translate("CancelWarning");
            yesButton.Visibility = Visibility.Visible;
            noButton.Visibility = Visibility.Visible;

            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(15);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        /// <summary>
        /// Same outcome as pressing yes. The timer is not stopped here, but with a 15-second
        /// interval it cannot tick again before the 5-second close.
        /// </summary>
        [Handlers.LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            infoText.Text = ViewModel.LanguageViewModel.Instance.Translate("CancelingProcess");
            yesButton.Visibility = Visibility.Hidden;
            noButton.Visibility = Visibility.Hidden;

            Task.Run(() =>
            {
                Task.Delay(5000).Wait();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DialogResult = true;
                    Close();
                }));
            });
        }

        /// <summary>
        /// Stops the countdown when the window unloads, whether it closed through yes, no or the
        /// timer.
        /// </summary>
        [Handlers.LogAspect]
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
        }
    }
}
