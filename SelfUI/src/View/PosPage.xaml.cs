using Manager.HuginHandlers;
using SelfUI.Handlers;
using SelfUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for PosPage.xaml
    /// </summary>
    public partial class PosPage : Page
    {
        private bool _saleStarted;

        public PosPage()
        {
            InitializeComponent();
            this.DataContext = MainViewModel.Instance;
        }

        /// <summary>
        /// Starts the card sale for Price - Discount once. The outcome arrives through
        /// HuginHandler.PaymentHandler in MainViewModel.PaymentHandler.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_saleStarted)
                return;
            _saleStarted = true;

            try
            {
                double amount = MainViewModel.Instance.Paper.Price - MainViewModel.Instance.Discount;
                HuginHandler.SaleAsync(amount);
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in StartSale: " + ex.Message, false);
            }
        }
    }
}
