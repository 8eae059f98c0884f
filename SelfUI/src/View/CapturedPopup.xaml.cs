/*
 * Shows a captured photo in a modal window that closes itself after a 120-second countdown, and
 * lets the user either retake or print. Retake asks the shared view model to rebuild the preview
 * and then closes. Print builds the print image through the view model and saves it. It then draws
 * the image onto a white canvas enlarged by the printer margins and saves that as a JPEG. Next it
 * checks paper through the handler matching the device's printer type, records the paper count,
 * closes the session and sends the print job. All state lives in the MainViewModel singleton, and
 * the print path always ends by closing the window, whether it succeeds or throws.
 */
using Manager.DnpHandlers;
using Manager.KodakHandlers;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Utilities;
using SelfUI.ViewModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for CapturedPopup.xaml
    /// </summary>
    public partial class CapturedPopup : Window
    {
        /// <summary>
        /// Seconds left before the popup closes itself; set to 120 in the constructor and lowered
        /// by one on each timer tick.
        /// </summary>
        public int RemainTime = 0;
        private DispatcherTimer Timer { get; set;}
        public CapturedPopup()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against the shared view model singleton, so anything
            // this window shows or changes is seen by every other page using it.
            this.DataContext = MainViewModel.Instance;
            this.RemainTime = 120;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The timer is created on load, not in the constructor, and Window_Unloaded stops this
            // same instance, so Loaded must run before Unloaded.
            Timer = new DispatcherTimer();
            Timer.Interval = System.TimeSpan.FromSeconds(1);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
        }
        private void Timer_Tick(object sender, System.EventArgs e)
        {
            // Example: starting at 120, the 120th tick brings the value to 0 and closes the
            // window; every earlier tick pushes the new value into the RemainTimer control.
            this.RemainTime--;
            if (RemainTime <= 0)
                Close();
            else
                RemainTimer.Value = RemainTime;
        }

        /// <summary>
        /// Retake path: the preview is regenerated and the live-view prompt is reset to the
        /// translated TakePhoto text before closing, so the camera page is ready for another shot.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Player.Play(SOUND_TYPE.CLICK, "TR");
            MainViewModel.Instance.GeneratePreview();
            MainViewModel.Instance.LiveViewInfoText = LanguageViewModel.Instance.Translate("TakePhoto");
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Player.Play(SOUND_TYPE.PRINT, "TR");
                // For the passport-photo menu GeneratePrint is skipped, so whatever print image
                // the view model already holds is used as it is.
                if (MainViewModel.Instance.Menu.Type != MENU_TYPES.PASSPHOTO)
                    MainViewModel.Instance.GeneratePrint();

                // When no print image exists, nothing is saved or printed, and only the Close in
                // the finally block runs.
                if (MainViewModel.Instance.OrginalPrintImage != null)
                {
                    // The unshifted image is saved to its own path first; the margin-shifted copy
                    // is built and saved separately below.
                    MainViewModel.Instance.OrginalPrintImage.Save(MainViewModel.Instance.OrginalPrintImagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                    int MarginX = MainViewModel.Instance.Device.Printer.MarginX;
                    int MarginY = MainViewModel.Instance.Device.Printer.MarginY;

                    // The canvas grows by both margins so the shifted image is not cropped; e.g. a
                    // 1200x1800 image with MarginX 20 and MarginY 10 gives a 1220x1810 bitmap.
                    using (System.Drawing.Bitmap shiftedBitmap = new System.Drawing.Bitmap(MainViewModel.Instance.OrginalPrintImage.Width + MarginX, MainViewModel.Instance.OrginalPrintImage.Height + MarginY))
                    {
                        // Stamps 300 DPI on the canvas so the saved JPEG carries that resolution
                        // in its metadata.
                        shiftedBitmap.SetResolution(300.0f, 300.0f);

                        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(shiftedBitmap))
                        {
                            // Clear the background
                            g.Clear(System.Drawing.Color.White);

                            // The first case offsets the image by both margins; the second offsets
                            // only by MarginX, leaving MarginY as extra white space along the
                            // bottom. Any other printer type leaves the canvas plain white.
                            switch (MainViewModel.Instance.Device.Printer.Type)
                            {
                                case Enums.PRINTER_TYPES.DNP:
                                    // Draw the original image shifted by (MarginX, MarginY)
                                    g.DrawImage(MainViewModel.Instance.OrginalPrintImage, new System.Drawing.Rectangle(MarginX, MarginY, MainViewModel.Instance.OrginalPrintImage.Width, MainViewModel.Instance.OrginalPrintImage.Height));
                                    break;
                                case Enums.PRINTER_TYPES.KODAK:
                                    g.DrawImage(MainViewModel.Instance.OrginalPrintImage, new System.Drawing.Rectangle(MarginX, 0, MainViewModel.Instance.OrginalPrintImage.Width, MainViewModel.Instance.OrginalPrintImage.Height));
                                    break;
                            }
                        }

                        // Searches the installed GDI+ encoders for the JPEG one; if several match
                        // the last one wins, and if none matches, the plain Save overload in the
                        // else branch is used instead.
                        System.Drawing.Imaging.ImageCodecInfo jpegEncoder = null;
                        System.Drawing.Imaging.ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                        foreach (System.Drawing.Imaging.ImageCodecInfo encoder in encoders)
                        {
                            if (encoder.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
                                jpegEncoder = encoder;
                        }

                        if (jpegEncoder != null)
                        {
                            // Create an Encoder with the quality parameter
                            System.Drawing.Imaging.Encoder qualityEncoder = System.Drawing.Imaging.Encoder.Quality;

                            // Create an EncoderParameters object with the quality parameter
                            System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);

                            // Set the quality parameter (range from 0 to 100)
                            System.Drawing.Imaging.EncoderParameter qualityParam = new System.Drawing.Imaging.EncoderParameter(qualityEncoder, 100L); // 100 for max quality
                            // A quality of 100 asks the JPEG encoder for its highest quality, that
                            // is, the least compression.
                            encoderParams.Param[0] = qualityParam;
                            // Rotation happens after drawing, so in the second printer case the
                            // saved file is the shifted canvas turned 90 degrees clockwise, with
                            // width and height swapped.
                            if (MainViewModel.Instance.Device.Printer.Type == Enums.PRINTER_TYPES.KODAK) shiftedBitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                            shiftedBitmap.Save(MainViewModel.Instance.ShiftedPrintImagePath, jpegEncoder, encoderParams);
                        }
                        else
                        {
                            // Same rotation as the encoder path, so both save paths give the same
                            // orientation.
                            if (MainViewModel.Instance.Device.Printer.Type == Enums.PRINTER_TYPES.KODAK) shiftedBitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                            shiftedBitmap.Save(MainViewModel.Instance.ShiftedPrintImagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }

                    // isCut is passed to the handler's Print call; menu types in neither list
                    // below keep the default false.
                    bool isCut = false;
                    switch (MainViewModel.Instance.Menu.Type)
                    {
                        case MENU_TYPES.POLACARD:
                        case MENU_TYPES.CINEDATE:
                        case MENU_TYPES.POSTCARD:
                        case MENU_TYPES.PASSPHOTO:
                        case MENU_TYPES.MAGAZINE:
                        case MENU_TYPES.OSCAR:
                        case MENU_TYPES.PHOTODATE:
                        case MENU_TYPES.MOMO:
                        case MENU_TYPES.MINECRAFT:
                        case MENU_TYPES.CARIBOU_STYLE:
                        case MENU_TYPES.MAGIC_MOTHER:
                        case MENU_TYPES.BURGER_KING:
                        case MENU_TYPES.LIKE_US:
                        case MENU_TYPES.LEGO:
                        case MENU_TYPES.F1:
                        case MENU_TYPES.SUPERMAN:
                        case MENU_TYPES.FOURCUT:
                        case MENU_TYPES.HEIDI:
                            isCut = false;
                            break;
                        case MENU_TYPES.PHOTOROLL:
                        case MENU_TYPES.RETROFILM:
                        case MENU_TYPES.LOVECARD:
                        case MENU_TYPES.BOOKMARK:
                        case MENU_TYPES.CHILDREN:
                            // These layouts ask the printer to cut the sheet.
                            isCut = true;
                            break;
                    }

                    switch (MainViewModel.Instance.Device.Printer.Type)
                    {
                        case Enums.PRINTER_TYPES.DNP:
                            // Check returns success plus a paper count. A zero count on success is
                            // retried, and a failed recheck stops the retries with the last count
                            // kept.
                            DnpResult checkResult = DnpHandler.Check();
                            if (checkResult.Success)
                            {
                                int count = checkResult.Count;
                                int retryAttempts = 0;
                                // Example: counts 0, 0, 5 stop after two rechecks with count 5;
                                // four zeros in a row end with count 0 after three rechecks.
                                while (count == 0 && retryAttempts < 3)
                                {
                                    retryAttempts++;
                                    DnpResult recheckResult = DnpHandler.Check();
                                    if (recheckResult.Success)
                                        count = recheckResult.Count;
                                    else
                                        break;
                                }

                                // A zero count is never written, so the stored paper figure keeps
                                // its last positive value.
                                if (count > 0)
                                {
                                    MainViewModel.Instance.Device.RemainPaper = count;
                                    DatabaseHandler.UpdatePaper(MainViewModel.Instance.Device, count);
                                }
                                // The live view is hidden and the session closed before printing,
                                // so the session ends even when Print then fails.
                                MainViewModel.Instance.LiveViewVisiable = Visibility.Hidden;
                                MainViewModel.Instance.CloseSession();

                                // Starts from the view model's print count. Each of the two
                                // conditions below can add one copy: one for a barcode matching
                                // either fixed value on one device group, one for a single menu
                                // type on another group. E.g. 2 becomes 3.
                                int printCount = MainViewModel.Instance.PrintCount;
                                if (MainViewModel.Instance.Barcode != null && (MainViewModel.Instance.Barcode.Barcode == "0000" || MainViewModel.Instance.Barcode.Barcode == "*****") && MainViewModel.Instance.Device.Group == Enums.GROUP_TYPES.CARIBOU)
                                    printCount = printCount + 1;
                                if (MainViewModel.Instance.Device.Group == GROUP_TYPES.VELVALIN && MainViewModel.Instance.Menu.Type == MENU_TYPES.CINEDATE)
                                    printCount++;

                                // If the print fails, the error is logged and shown, and the page
                                // moves on as after a print, since the session is already closed.
                                DnpResult printResult = DnpHandler.Print(MainViewModel.Instance.ShiftedPrintImagePath, printCount, isCut);
                                if (printResult.Success)
                                {
                                    // Blurs the background and disables the remaining-time flag
                                    // while the modal printer popup is open; UploadImageAsync is
                                    // called without being awaited, so the upload can run while
                                    // the popup shows.
                                    MainViewModel.Instance.BlurRadius = 10;
                                    MainViewModel.Instance.IsRemainTimeEnable = false;
                                    MainViewModel.Instance.UploadImageAsync();

                                    PrinterPopup printerPopup = new PrinterPopup();
                                    printerPopup.ShowDialog();

                                    MainViewModel.Instance.NextCameraPage();
                                }
                                else
                                {
                                    LogHandler.Log("Dnp Printer Hata: " + printResult.Message, true);
                                    new ErrorPopup(printResult.Message, 60).ShowDialog();
                                    MainViewModel.Instance.NextCameraPage();
                                }
                            }
                            else
                            {
                                // On a failed check nothing is printed and the session stays open.
                                // The error popup is shown with 60 passed to it, then the blur and
                                // the remaining-time flag are restored so the user can try again.
                                MainViewModel.Instance.BlurRadius = 10;
                                MainViewModel.Instance.IsRemainTimeEnable = false;
                                LogHandler.Log("Dnp Printer Hata: " + checkResult.Message, true);

                                ErrorPopup DnpResultPopUp = new ErrorPopup(checkResult.Message, 60);
                                DnpResultPopUp.ShowDialog();

                                MainViewModel.Instance.BlurRadius = 0;
                                MainViewModel.Instance.IsRemainTimeEnable = true;
                            }
                            break;
                        case Enums.PRINTER_TYPES.KODAK:
                            // Repeats the first printer case step for step with the other handler:
                            // retry on a zero count, store the paper count, close the session,
                            // adjust the copies, print, then show the printer popup or the error.
                            KodakResult kodakCheckResult = KodakHandler.Check();
                            if (kodakCheckResult.Success)
                            {
                                int count = kodakCheckResult.Count;
                                int retryAttempts = 0;
                                while (count == 0 && retryAttempts < 3)
                                {
                                    retryAttempts++;
                                    KodakResult recheckResult = KodakHandler.Check();
                                    if (recheckResult.Success)
                                        count = recheckResult.Count;
                                    else
                                        break;
                                }
                                if (count > 0)
                                {
                                    MainViewModel.Instance.Device.RemainPaper = count;
                                    DatabaseHandler.UpdatePaper(MainViewModel.Instance.Device, count);
                                }
                                MainViewModel.Instance.LiveViewVisiable = Visibility.Hidden;
                                MainViewModel.Instance.CloseSession();

                                int printCount = MainViewModel.Instance.PrintCount;
                                if (MainViewModel.Instance.Barcode != null && (MainViewModel.Instance.Barcode.Barcode == "0000" || MainViewModel.Instance.Barcode.Barcode == "*****") && MainViewModel.Instance.Device.Group == Enums.GROUP_TYPES.CARIBOU)
                                    printCount = printCount + 1;
                                if (MainViewModel.Instance.Device.Group == GROUP_TYPES.VELVALIN && MainViewModel.Instance.Menu.Type == MENU_TYPES.CINEDATE)
                                    printCount++;

                                KodakResult printResult = KodakHandler.Print(MainViewModel.Instance.ShiftedPrintImagePath, printCount, isCut);
                                if (printResult.Success)
                                {
                                    MainViewModel.Instance.BlurRadius = 10;
                                    MainViewModel.Instance.IsRemainTimeEnable = false;
                                    MainViewModel.Instance.UploadImageAsync();

                                    PrinterPopup printerPopup = new PrinterPopup();
                                    printerPopup.ShowDialog();

                                    MainViewModel.Instance.NextCameraPage();
                                }
                                else
                                {
                                    LogHandler.Log("Kodak Printer Hata: " + printResult.Message, true);
                                    new ErrorPopup(printResult.Message, 60).ShowDialog();
                                    MainViewModel.Instance.NextCameraPage();
                                }
                            }
                            else
                            {
                                MainViewModel.Instance.BlurRadius = 10;
                                MainViewModel.Instance.IsRemainTimeEnable = false;
                                LogHandler.Log("Kodak Printer Hata: " + kodakCheckResult.Message, true);

                                ErrorPopup KodakResultPopUp = new ErrorPopup(kodakCheckResult.Message, 60);
                                KodakResultPopUp.ShowDialog();

                                MainViewModel.Instance.BlurRadius = 0;
                                MainViewModel.Instance.IsRemainTimeEnable = true;
                            }
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged with false as the second argument, while printer errors
                // pass true, and no popup is shown for them.
                LogHandler.Log("An error occurred during the print process: " + ex.Message, false);
            }
            finally
            {
                // Runs on every path, so the popup closes after printing, after an error popup, or
                // after an exception.
                Close();
            }
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the left mouse button over the image resets the view model's Brightness to
            // 0.
            MainViewModel.Instance.Brightness = 0;
        }

    }
}
