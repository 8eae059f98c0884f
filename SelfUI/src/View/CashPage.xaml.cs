/*
 * Runs the cash payment page. On load it plays the cash sound, connects the validator and starts a
 * five-second timer that reveals the back button. If the connection reports failure, the message
 * is logged and shown in an error popup, and the page then switches to the menu page. Leaving the
 * page stops the timer and disconnects the validator.
 */
using Manager.ValidatorHandlers;
using SelfUI.Handlers;
using SelfUI.Utilities;
using SelfUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SelfUI.Enums;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for CashPage.xaml
    /// </summary>
    public partial class CashPage : Page
    {
        private DispatcherTimer Timer { get; set; }
        public CashPage()
        {
            InitializeComponent();
            this.DataContext = MainViewModel.Instance;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The back button stays hidden until the first tick, so the user cannot leave during
            // the first five seconds.
            backButton.Visibility = Visibility.Hidden;

            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(5);
            Timer.Tick += Timer_Tick;
            Timer.Start();

            try
            {
                Player.Play(SOUND_TYPE.CASH, "TR");
                ValidatorResult validatorResult = ValidatorHandler.Connect();
                if (!validatorResult.Success)
                {
                    // Log Error
                    LogHandler.Log(validatorResult.Message ?? "", true);

                    // Show Error Popup
                    MainViewModel.Instance.BlurRadius = 10;
                    MainViewModel.Instance.IsRemainTimeEnable = false;

                    // The popup is modal, so the blur and the remaining-time flag are restored
                    // only after it returns, and before the switch to the menu page.
                    ErrorPopup validatorResultPopUp = new ErrorPopup(validatorResult.Message, 5);
                    validatorResultPopUp.ShowDialog();

                    MainViewModel.Instance.BlurRadius = 0;
                    MainViewModel.Instance.IsRemainTimeEnable = true;

                    // Redirect to Menu Page
                    MainViewModel.Instance.CurrentPage = new MenuPage();
                }
            }
            catch (Exception ex)
            {
                // Log Critic Error
                LogHandler.Log("An error occurred in StartValidator: " + ex.Message, false);
            }
        }

        [LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first makes it fire once, so the button is revealed only once.
            Timer.Stop();
            backButton.Visibility = Visibility.Visible;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();

            // Close coinchecker and connection
            try
            {
                // Disconnect runs even when Connect failed on load; any exception it throws is
                // logged, not rethrown.
                Manager.ValidatorHandlers.ValidatorHandler.Disconnect();
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in StopValidator: " + ex.Message, false);
            }
        }
    }
}
