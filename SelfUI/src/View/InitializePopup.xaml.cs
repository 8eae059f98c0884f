/*
 * Runs startup hardware initialization off the UI thread while this window is shown, then replaces
 * the window with the main page. Window_Loaded hands LoadDatabase to a thread-pool task.
 * LoadDatabase loads the device record, refreshes it when online and prepares templates. It then
 * calls the validator, POS, light, printer and camera initializers in that fixed order. Every step
 * reads the shared MainViewModel.Instance, and updates to bound view-model state go back through
 * Dispatcher.Invoke. Failures are logged rather than rethrown, so the main page opens whether or
 * not initialization succeeded.
 */
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.ViewModel;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SelfUI.View
{
    public partial class InitializePopup : Window
    {
        public InitializePopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pencere yüklendiğinde tetiklenir. Ekipman başlatma işlemleri arka
        /// planda tamamlandıktan sonra MainPage'i açar ve bu pencereyi kapatır.
        /// </summary>
        [Handlers.LogAspect]
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Başlatma işlemleri arka plan thread'inde çalışır; UI bloke olmaz.
            await Task.Run(() => LoadDatabase());

            // This runs back on the UI thread because the await resumes on the WPF synchronization
            // context. LoadDatabase catches its own exceptions, so this line is reached even when
            // initialization fails.
            new MainPage().Show();
            Close();
        }

        /// <summary>
        /// Cihaz verisini yükler, ardından bağlı ekipmanları sırayla başlatır.
        /// </summary>
        private void LoadDatabase()
        {
            try
            {
                // The device must be loaded first because every initializer below reads
                // MainViewModel.Instance.Device; if this call throws, the outer catch skips all of
                // them.
                MainViewModel.Instance.Device = DatabaseHandler.GetDevice();

                bool connected = false;
                // Connectivity and sync failures are contained here, so initialization continues
                // with the device loaded above.
                try
                {
                    connected = DatabaseHandler.CheckInternet();
                    if (connected)
                    {
                        LogHandler.Log("Internet connection detected. Saving tables data as JSON.");
                        DatabaseHandler.SaveTablesDataAsJson(MainViewModel.Instance.Device.Id);
                        // Reloads the device after the JSON save so later steps use the refreshed
                        // record; if the save throws, the earlier record stays in place.
                        MainViewModel.Instance.Device = DatabaseHandler.GetDevice();
                        LogHandler.Log("Device data updated from database.");
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.Log($"An error occurred while checking internet or saving data: {ex.Message}");
                }

                LogHandler.Log("Template initialization started.");
                TemplateHandler.InitializeDevice(MainViewModel.Instance.Device);
                LogHandler.Log("Template initialization completed.");

                // Each initializer wraps its device calls in its own try/catch, so one failing
                // device does not stop the next. The lookups before those blocks are not covered,
                // and an exception there ends the sequence through the outer catch.
                InitializeValidator();
                InitializePos();
                InitializeLight();
                InitializePrinter();
                InitializeCamera();
            }
            catch (Exception ex)
            {
                LogHandler.Log($"Unexpected error during initialization: {ex.Message}", true);
            }
        }

        /// <summary>
        /// Nakit ödeme tanımlıysa nakit validatörünü başlatır.
        /// </summary>
        private void InitializeValidator()
        {
            LogHandler.Log("Validator initialization started.");
            // The cash validator is started only when at least one menu offers a CASH payment;
            // with no menus, Any returns false and the validator is skipped.
            bool isValidatorAvailable = MainViewModel.Instance.Device.Menus
                .Any(m => m.Payments.Any(p => p.Type == PAYMENT_TYPES.CASH));
            if (isValidatorAvailable)
            {
                try
                {
                    Manager.ValidatorHandlers.ValidatorHandler.Init();
                    // Init runs before the Validator property is used here, and the Stacked
                    // handler is attached before Search is called.
                    Manager.ValidatorHandlers.ValidatorHandler.Validator.Stacked +=
                        MainViewModel.Instance.OnStacked;
                    var validatorResult = Manager.ValidatorHandlers.ValidatorHandler.Search();
                    // Search reports failure through its result instead of an exception, so a
                    // validator that is not found is logged as an error and initialization
                    // continues.
                    if (!validatorResult.Success)
                    {
                        LogHandler.Log($"Validator Error: {validatorResult.Message}", true);
                    }
                    else
                    {
                        LogHandler.Log("Validator initialization completed successfully.");
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.Log($"Validator initialization failed: {ex.Message}", true);
                }
            }
        }

        /// <summary>
        /// POS ödemesi tanımlıysa POS cihazını başlatır.
        /// </summary>
        private void InitializePos()
        {
            LogHandler.Log("POS initialization started.");
            bool isPosAvailable = MainViewModel.Instance.Device.Menus
                .Any(m => m.Payments.Any(p => p.Type == PAYMENT_TYPES.POS));
            if (isPosAvailable)
            {
                try
                {
                    Manager.HuginHandlers.HuginHandler.Init();
                    // All four POS events are routed to MainViewModel handlers before connecting,
                    // so connection, payment, error and end-of-day notifications reach the view
                    // model.
                    Manager.HuginHandlers.HuginHandler.Connected += MainViewModel.Instance.Connected;
                    Manager.HuginHandlers.HuginHandler.PaymentHandler += MainViewModel.Instance.PaymentHandler;
                    Manager.HuginHandlers.HuginHandler.ExceptionHandler += MainViewModel.Instance.ExceptionHandler;
                    Manager.HuginHandlers.HuginHandler.EndOfDayCompleted += MainViewModel.Instance.EndOfDayCompleted;

                    var cts = new System.Threading.CancellationTokenSource();
                    // The connection runs as a task that is not awaited, so LoadDatabase moves on
                    // to the light, and the main page can open before the POS has connected; the
                    // outcome is only logged in the continuation.
                    Task.Run(() => Manager.HuginHandlers.HuginHandler.ConnectAsync(cts.Token))
                        .ContinueWith(task =>
                        {
                            if (task.Exception != null)
                            {
                                // task.Exception is an AggregateException, so the connection
                                // error's message is taken from its inner exception.
                                LogHandler.Log($"POS bağlantı hatası: {task.Exception.InnerException?.Message}", true);
                            }
                            else
                            {
                                LogHandler.Log("POS initialization completed successfully.");
                            }
                        });
                }
                catch (Exception ex)
                {
                    LogHandler.Log($"POS initialization failed: {ex.Message}", true);
                }
            }
        }

        /// <summary>
        /// Işık tipine göre (Arduino veya Raspberry Pi) sinyal ışığını başlatır.
        /// </summary>
        private void InitializeLight()
        {
            LogHandler.Log("Light initialization started.");
            var lightModel = MainViewModel.Instance.Device.Light;

            try
            {
                // Only the ARDUINO and RASPI types are handled; any other light type leaves the
                // light untouched and logs nothing beyond the start message.
                if (lightModel.Type == LIGHT_TYPES.ARDUINO)
                {
                    var portResult = Manager.ArduinoHandlers.ArduinoHandler.Search();
                    if (portResult.Success)
                    {
                        var hexResult = Manager.ArduinoHandlers.ArduinoHandler.LoadHex();
                        if (hexResult.Success)
                        {
                            // Blocks this background thread for 3000 ms after the hex load, before
                            // flashing; this also holds back the printer and camera steps and the
                            // opening of the main page.
                            Task.Delay(3000).Wait();
                            // FlashLight is invoked through the Dispatcher because LoadDatabase
                            // runs on a thread-pool thread.
                            Dispatcher.Invoke(() => { MainViewModel.Instance.FlashLight(); });
                            LogHandler.Log("Arduino light initialized successfully.");
                        }
                        else
                        {
                            LogHandler.Log($"Arduino Hex Error: {hexResult.Message}", true);
                        }
                    }
                    else
                    {
                        LogHandler.Log($"Arduino Port Error: {portResult.Message}", true);
                    }
                }

                if (lightModel.Type == LIGHT_TYPES.RASPI)
                {
                    Dispatcher.Invoke(() => { MainViewModel.Instance.FlashLight(); });
                    LogHandler.Log("Raspberry Pi light initialized successfully.");
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log($"Light initialization failed: {ex.Message}", true);
            }
        }

        /// <summary>
        /// Fotoğraf yazıcısını (Kodak / DNP) kontrol eder ve kalan kağıt sayısını günceller.
        /// </summary>
        private void InitializePrinter()
        {
            LogHandler.Log("Printer initialization started.");
            var printerModel = MainViewModel.Instance.Device.Printer;
            try
            {
                // Only KODAK and DNP printers are checked; for any other type, the remaining paper
                // count stays as loaded.
                switch (printerModel.Type)
                {
                    case PRINTER_TYPES.KODAK:
                        var kodakResult = Manager.KodakHandlers.KodakHandler.Check();
                        if (!kodakResult.Success)
                        {
                            LogHandler.Log($"Kodak Error: {kodakResult.Message}", true);
                        }
                        else
                        {
                            // The paper count is written to the view model and saved to the
                            // database inside one UI-thread call, so the bound value and the
                            // stored value change together.
                            Dispatcher.Invoke(() =>
                            {
                                MainViewModel.Instance.Device.RemainPaper = kodakResult.Count;
                                DatabaseHandler.UpdatePaper(MainViewModel.Instance.Device, kodakResult.Count);
                            });
                            LogHandler.Log("Kodak printer initialized successfully.");
                        }
                        break;
                    case PRINTER_TYPES.DNP:
                        var dnpResult = Manager.DnpHandlers.DnpHandler.Check();
                        if (!dnpResult.Success)
                        {
                            LogHandler.Log($"DNP Error: {dnpResult.Message}", true);
                        }
                        else
                        {
                            Dispatcher.Invoke(() =>
                            {
                                MainViewModel.Instance.Device.RemainPaper = dnpResult.Count;
                                DatabaseHandler.UpdatePaper(MainViewModel.Instance.Device, dnpResult.Count);
                            });
                            LogHandler.Log("DNP printer initialized successfully.");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log($"Printer initialization failed: {ex.Message}", true);
            }
        }

        /// <summary>
        /// Kamera oturumunu başlatır ve cihaz ayarlarını uygular.
        /// </summary>
        private void InitializeCamera()
        {
            LogHandler.Log("Camera session initialization started.");
            try
            {
                // The session is opened on the background thread, and the settings are applied and
                // the session closed on the UI thread; if it does not open, nothing more is
                // logged.
                bool isOpen = MainViewModel.Instance.OpenSession();
                if (isOpen)
                {
                    Dispatcher.Invoke(() =>
                    {
                        MainViewModel.Instance.Settings();
                        MainViewModel.Instance.CloseSession();
                    });
                    LogHandler.Log("Camera session initialized successfully.");
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log($"Camera session initialization failed: {ex.Message}", true);
            }
        }
    }
}
