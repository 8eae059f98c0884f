using QRCoder;
using SelfUI.Handlers;
using SelfUI.ViewModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for QRPage.xaml
    /// </summary>
    public partial class QRPage : Page
    {
        private DispatcherTimer Timer { get; set; }
        private bool _checking;

        public QRPage()
        {
            InitializeComponent();
            this.DataContext = MainViewModel.Instance;
        }

        /// <summary>
        /// Creates a payment for the remaining amount, shows its QR and checks it every three
        /// seconds; once paid, Devam (NextQRPage) runs. If it cannot be created, the error shows for 5 and the menu page replaces this
        /// one.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            QRPaymentResult result = await QRPaymentHandler.CreateAsync(MainViewModel.Instance.Remain);
            // The customer may have left the page while the payment was being created.
            if (!IsLoaded)
                return;
            try
            {
                if (!result.Success)
                {
                    LogHandler.Log(result.Message ?? "", true);

                    MainViewModel.Instance.BlurRadius = 10;
                    MainViewModel.Instance.IsRemainTimeEnable = false;
                    ErrorPopup errorPopup = new ErrorPopup(result.Message, 5);
                    errorPopup.ShowDialog();
                    MainViewModel.Instance.BlurRadius = 0;
                    MainViewModel.Instance.IsRemainTimeEnable = true;

                    MainViewModel.Instance.CurrentPage = new MenuPage();
                    return;
                }

                MainViewModel.Instance.PaparaPaymentId = result.Id;
                qrImage.Source = ToBitmapSource(result.QRContent);

                Timer = new DispatcherTimer();
                Timer.Interval = TimeSpan.FromSeconds(3);
                Timer.Tick += Timer_Tick;
                Timer.Start();
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in StartQRPayment: " + ex.Message, false);
            }
        }

        /// <summary>
        /// A failed check is only logged and the next tick tries again. A stopped timer means the
        /// page has moved on, so NextQRPage is called once.
        /// </summary>
        private async void Timer_Tick(object sender, EventArgs e)
        {
            if (_checking)
                return;
            _checking = true;
            QRPaymentResult result = await QRPaymentHandler.CheckAsync(MainViewModel.Instance.PaparaPaymentId);
            _checking = false;

            if (!result.Success)
                LogHandler.Log(result.Message ?? "", false);
            else if (result.IsPaid && Timer.IsEnabled)
            {
                Timer.Stop();
                // Paid: the page goes on through its Devam button, which stays off until then.
                nextButton.IsEnabled = true;
                nextButton.Command.Execute(null);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer?.Stop();
        }

        private static BitmapSource ToBitmapSource(string text)
        {
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
            using (var stream = new MemoryStream(new PngByteQRCode(data).GetGraphic(20)))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
