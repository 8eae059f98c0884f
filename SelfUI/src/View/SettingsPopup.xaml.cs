/*
 * Admin PIN popup: digit buttons append to a password box and the delete button trims its last
 * character. Each of the three action buttons compares the entry with the AdminPin app setting. On
 * a match the button either stops the devices and switches the shared view model to the menu page,
 * ends the process, or starts a forced AutoUpdater check; on a mismatch it just closes the popup.
 * A 15-second DispatcherTimer created on load closes the window if it is left idle, and unload
 * stops it.
 */
using AutoUpdaterDotNET;
using SelfUI.Handlers;
using SelfUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SelfUI.View
{
    /// <summary>
    /// SettingsPopup.xaml etkileşim mantığı
    /// </summary>
    public partial class SettingsPopup
    {
        private DispatcherTimer Timer { get; set; }
        /// <summary>
        /// This is read from the app config on each access, not cached. A missing key yields null,
        /// which the password box's string never equals, so every PIN check then fails.
        /// </summary>
        private static string AdminPin => System.Configuration.ConfigurationManager.AppSettings["AdminPin"];
        /// <summary>
        /// Static so it survives across popup instances, because AutoUpdater.CheckForUpdateEvent is
        /// static too and would otherwise gain one more handler on every press.
        /// </summary>
        private static bool manualUpdateHandlerAdded;
   
        public SettingsPopup()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(15)
            };
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (password.Password == AdminPin)
            {
                // Devices are stopped before the page swap, and the popup closes only after the
                // new page is set.
                MainViewModel.Instance.StopDevices();
                MainViewModel.Instance.CurrentPage = new MenuPage();
   
                Close();
            }
            else
            {
                Close();
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The guard keeps Remove from getting index -1 when the entry is empty.
            if (password.Password.Length > 0)
                password.Password = password.Password.Remove(password.Password.Length - 1);
        }

        private void NumberButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Senders that are not buttons are ignored; otherwise the button's Content text, e.g.
            // "7", is appended, so the PIN is built from whatever the buttons display.
            if (button != null)
                password.Password += button.Content.ToString();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            if (password.Password == AdminPin)
            {
                // Exit code 0 ends the whole process at once, without closing this window first.
                Environment.Exit(0);
            }
            else
            {
                Close();
            }
        }

private void Button_Click_4(object sender, RoutedEventArgs e)
{
    try
    {
        if (password.Password != AdminPin)
        {
            Close();
            return;
        }

        // With Synchronous, Mandatory and ForcedDownload set, the check goes on to download
        // without asking. ReportErrors off keeps AutoUpdater's own error dialogs away, and the
        // handler below logs args.Error instead.
        AutoUpdater.Synchronous = true;
        AutoUpdater.Mandatory = true;

        // Sürüm kontrol penceresi açılmasın
        AutoUpdater.UpdateMode = Mode.ForcedDownload;

        AutoUpdater.ReportErrors = false;
        AutoUpdater.RunUpdateAsAdmin = true;
        AutoUpdater.OpenDownloadPage = true;

        // The handler is added on the first press only, so each check runs it once.
        if (!manualUpdateHandlerAdded) AutoUpdater.CheckForUpdateEvent += args =>
        {
            if (args.Error == null)
            {
                if (args.IsUpdateAvailable)
                {
                    // Yeni sürüm var, otomatik indirip uygulayacak
                    LogHandler.Log($"Manual Update: New Version: {args.CurrentVersion} - Current Version: {args.InstalledVersion}");

                
                    if (AutoUpdater.DownloadUpdate(args))
                    {
                        LogHandler.Log("Manual update downloaded successfully.");
                        // KillProcess runs before Exit. If DownloadUpdate returns false, neither
                        // runs and the app keeps going.
                        ServerHandler.KillProcess();
                        Environment.Exit(0);
                    }
                }
                else
                {
                    LogHandler.Log("No update available on manual check.");
                }
            }
            else
            {
                LogHandler.Log($"Manual update check error: {args.Error.Message}");
            }
        };
        manualUpdateHandlerAdded = true;

        // XML update URL
        AutoUpdater.Start("https://updates.example/update/selfui/version.xml");
    }
    catch (Exception ex)
    {
        // Only the message is logged; the popup is not closed here, so it stays open until the
        // 15-second timer closes it.
        LogHandler.Log("Exception during manual update check: " + ex.Message);
    }
}

    }


 
}
