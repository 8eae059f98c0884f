using System;
using System.Windows;
using SelfUI.Handlers;
using SelfUI.View;

namespace SelfUI
{
    /// <summary>
    /// Prepares the local biometric server (firewall rules, model files, process), then opens
    /// InitializePopup, which loads the device and opens MainPage. A failed server step is logged
    /// and the kiosk starts without it.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Try(ServerHandler.PolicyControl, nameof(ServerHandler.PolicyControl));
            Try(ServerHandler.CheckOnnx, nameof(ServerHandler.CheckOnnx));
            Try(ServerHandler.RunProcess, nameof(ServerHandler.RunProcess));
            new InitializePopup().Show();
        }

        private static void Try(Action step, string name)
        {
            try
            {
                step();
            }
            catch (Exception ex)
            {
                LogHandler.Log($"{name} failed: {ex.Message}");
            }
        }
    }
}
