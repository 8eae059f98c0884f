/*
 * Builds the print file for the current session, sends it to the selected printer and moves the
 * kiosk to the next camera page. Most of the state lives on the MainViewModel singleton, which
 * this page reads and writes directly: the print image and its paths, the printer device, the
 * menu, the barcode and the overlay flags. Button_Click first saves the original image, then a
 * margin-shifted copy at 300 dpi that is rotated for Kodak. It then refreshes the paper count,
 * closes the session and prints. Separately, the view model's preview event shows the preview
 * image and plays a storyboard taken from the page resources.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Animation;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for CameraPage.xaml
    /// </summary>
    public partial class CameraPage
    {
        /// <summary>
        /// Looked up once in the constructor under the key PreviewAnimationStoryboard; it stays
        /// null when the resource is missing.
        /// </summary>
        private Storyboard previewStoryboard;
        
        /// <summary>
        /// Binds the page to the shared view model singleton and subscribes to its preview request.
        /// InitializeComponent must run first, because the storyboard is read from the resources it
        /// loads.
        /// </summary>
        public CameraPage()
        {
            InitializeComponent();
            DataContext = ViewModel.MainViewModel.Instance;
            // The handler is attached to a singleton that outlives the page and is never detached
            // here, so each CameraPage that is created adds another subscriber.
            ViewModel.MainViewModel.Instance.PreviewAnimationRequested += OnPreviewAnimationRequested;
            
            // Storyboard'u XAML'dan al
            previewStoryboard = (Storyboard)Resources["PreviewAnimationStoryboard"];
            // The Resources indexer returns null for a missing key and the cast passes null
            // through, so the Completed handler is only hooked when the storyboard exists.
            if (previewStoryboard != null)
            {
                previewStoryboard.Completed += Storyboard_Completed;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the raising thread until the preview is made visible and the
        /// storyboard has started. Begin is skipped when no storyboard was found.
        /// </summary>
        private void OnPreviewAnimationRequested()
        {
            // UI thread'inde çalıştır
            Dispatcher.Invoke(() =>
            {
                // Preview IMAGE'ını göster
                ViewModel.MainViewModel.Instance.PreviewAnimationVisibility = Visibility.Visible;
            
                // Preview animasyonunu başlat
                previewStoryboard?.Begin();
            });
        }

        /// <summary>
        /// Raised before the button's NextCameraPageCommand: the session is closed first, as the
        /// idle timeout does, so the next customer's OpenSession starts clean.
        /// </summary>
        private void Leave_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from StopDevices is logged rather than rethrown, so a device failure
            // does not stop the page from being left.
            try
            {
                ViewModel.MainViewModel.Instance.StopDevices();
            }
            catch (Exception ex)
            {
                Handlers.LogHandler.Log("An error occurred in StopDevices: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the preview visibility to Visible again once the storyboard ends, so the preview
        /// image stays shown after the animation.
        /// </summary>
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            ViewModel.MainViewModel.Instance.PreviewAnimationVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Marking the event handled stops WPF from moving the window when a touch pan goes past
        /// the end of scrollable content.
        /// </summary>
        protected override void OnManipulationBoundaryFeedback(System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Print pipeline: prepare the image, write the original and shifted JPEGs, choose cut
        /// mode, check paper, close the session and print. Check and print results are shown in a
        /// modal popup while the background is blurred and the idle timer is paused.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Utilities.Player.Play(Enums.SOUND_TYPE.PRINT, "TR");

                // Pass photos skip GeneratePrint, so they rely on an OrginalPrintImage that is
                // already set on the view model.
                if (ViewModel.MainViewModel.Instance.Menu.Type != Enums.MENU_TYPES.PASSPHOTO)
                    ViewModel.MainViewModel.Instance.GeneratePrint();

                // When there is no image, the method returns silently: no file is written, no
                // popup is shown and the session stays open.
                if (ViewModel.MainViewModel.Instance.OrginalPrintImage == null) return;
                // The unshifted image is written first to its own path, so it is kept separately
                // from the printer-specific copy.
                ViewModel.MainViewModel.Instance.OrginalPrintImage.Save(ViewModel.MainViewModel.Instance.OrginalPrintImagePath, System.Drawing.Imaging.ImageFormat.Jpeg);

                int marginX = ViewModel.MainViewModel.Instance.Device.Printer.MarginX;
                int marginY = ViewModel.MainViewModel.Instance.Device.Printer.MarginY;
                // The canvas is the image plus both margins. With a 1200x1800 image, MarginX 20
                // and MarginY 30, the canvas is 1220x1830.
                using (Bitmap newImage = new Bitmap(ViewModel.MainViewModel.Instance.OrginalPrintImage.Width + marginX, ViewModel.MainViewModel.Instance.OrginalPrintImage.Height + marginY))
                {
                    // This only sets dpi metadata on the bitmap; its pixel dimensions stay as
                    // computed above.
                    newImage.SetResolution(300, 300);
                    using (Graphics g = Graphics.FromImage(newImage))
                    {
                        g.Clear(Color.White);
                        // DNP places the image at (marginX, marginY), leaving white strips on the
                        // left and top. Kodak places it at (marginX, 0), leaving white on the left
                        // and at the bottom. Any other printer type gets a blank white page.
                        switch (ViewModel.MainViewModel.Instance.Device.Printer.Type)
                        {
                            case Enums.PRINTER_TYPES.DNP:
                                g.DrawImage(ViewModel.MainViewModel.Instance.OrginalPrintImage, new Rectangle(marginX, marginY, ViewModel.MainViewModel.Instance.OrginalPrintImage.Width, ViewModel.MainViewModel.Instance.OrginalPrintImage.Height));
                                break;
                            case Enums.PRINTER_TYPES.KODAK:
                                g.DrawImage(ViewModel.MainViewModel.Instance.OrginalPrintImage, new Rectangle(marginX, 0, ViewModel.MainViewModel.Instance.OrginalPrintImage.Width, ViewModel.MainViewModel.Instance.OrginalPrintImage.Height));
                                break;
                        }
                    }

                    // When several encoders match, the loop keeps the last JPEG encoder it finds.
                    // The else branch below saves with the default JPEG settings when none is
                    // found.
                    System.Drawing.Imaging.ImageCodecInfo jpegEncoder = null;
                    System.Drawing.Imaging.ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                    foreach (System.Drawing.Imaging.ImageCodecInfo encoder in encoders)
                    {
                        if (encoder.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
                            jpegEncoder = encoder;
                    }

                    // Quality 100 is the highest JPEG quality setting, passed as a long because
                    // the Quality parameter expects one.
                    if (jpegEncoder != null)
                    {
                        System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
                        System.Drawing.Imaging.EncoderParameters encoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
                        System.Drawing.Imaging.EncoderParameter encoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 100L);
                        encoderParameters.Param[0] = encoderParameter;

                        // The rotation comes after drawing, so the Kodak margins turn with the
                        // image. Both save branches apply it the same way.
                        if (ViewModel.MainViewModel.Instance.Device.Printer.Type == Enums.PRINTER_TYPES.KODAK)
                            newImage.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                        
                        newImage.Save(ViewModel.MainViewModel.Instance.ShiftedPrintImagePath, jpegEncoder, encoderParameters);
                    }
                    else
                    {
                        if (ViewModel.MainViewModel.Instance.Device.Printer.Type == Enums.PRINTER_TYPES.KODAK)
                            newImage.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);

                        newImage.Save(ViewModel.MainViewModel.Instance.ShiftedPrintImagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }

                // Menu types that are not listed keep the default false, so only the five types in
                // the second group print with the cut option.
                bool isCut = false;
                switch (ViewModel.MainViewModel.Instance.Menu.Type)
                {
                    case Enums.MENU_TYPES.POLACARD:
                    case Enums.MENU_TYPES.CINEDATE:
                    case Enums.MENU_TYPES.POSTCARD:
                    case Enums.MENU_TYPES.PASSPHOTO:
                    case Enums.MENU_TYPES.MAGAZINE:
                    case Enums.MENU_TYPES.OSCAR:
                    case Enums.MENU_TYPES.PHOTODATE:
                    case Enums.MENU_TYPES.MOMO:
                    case Enums.MENU_TYPES.MINECRAFT:
                    case Enums.MENU_TYPES.CARIBOU_STYLE:
                    case Enums.MENU_TYPES.MAGIC_MOTHER:
                    case Enums.MENU_TYPES.BURGER_KING:
                    case Enums.MENU_TYPES.LIKE_US:
                    case Enums.MENU_TYPES.LEGO:
                    case Enums.MENU_TYPES.F1:
                    case Enums.MENU_TYPES.SUPERMAN:
                    case Enums.MENU_TYPES.FOURCUT:
                    case Enums.MENU_TYPES.HEIDI:
                        isCut = false;
                        break;
                    case Enums.MENU_TYPES.PHOTOROLL:
                    case Enums.MENU_TYPES.RETROFILM:
                    case Enums.MENU_TYPES.LOVECARD:
                    case Enums.MENU_TYPES.BOOKMARK:
                    case Enums.MENU_TYPES.CHILDREN:
                        isCut = true;
                        break;
                }

                switch (ViewModel.MainViewModel.Instance.Device.Printer.Type)
                {
                    case Enums.PRINTER_TYPES.DNP:
                        // A failed check does not abort the method. It falls to the else branch,
                        // which shows the error but leaves the session open and the page
                        // unchanged.
                        Manager.DnpHandlers.DnpResult dp = Manager.DnpHandlers.DnpHandler.Check();
                        if (dp.Success)
                        {
                            int printCount = dp.Count;
                            int retryAttempts = 0;
                            // A reported count of 0 is rechecked up to 3 more times, stopping
                            // early on a failed recheck. For example, counts 0, 0, 5 give
                            // printCount 5 after two retries.
                            while (printCount == 0 && retryAttempts < 3)
                            {
                                retryAttempts++;
                                Manager.DnpHandlers.DnpResult recheck = Manager.DnpHandlers.DnpHandler.Check();
                                if (recheck.Success) printCount = recheck.Count;
                                else break;
                            }

                            // When every check still reports 0, the stored paper count is not
                            // updated.
                            if (printCount > 0)
                            {
                                ViewModel.MainViewModel.Instance.Device.RemainPaper = printCount;
                                Handlers.DatabaseHandler.UpdatePaper(ViewModel.MainViewModel.Instance.Device, printCount);
                            }

                            // The live view is hidden and the session is closed before printing,
                            // so both print outcomes below advance the page without reopening the
                            // session.
                            ViewModel.MainViewModel.Instance.LiveViewVisiable = Visibility.Hidden;
                            ViewModel.MainViewModel.Instance.CloseSession();

                            // The copy count starts from PrintCount and each matching rule adds
                            // one. For example, PrintCount 2 with a CARIBOU device and barcode
                            // "0000" gives 3 copies.
                            int copies = ViewModel.MainViewModel.Instance.PrintCount;
                            if (ViewModel.MainViewModel.Instance.Barcode != null && (ViewModel.MainViewModel.Instance.Barcode.Barcode == "0000" || ViewModel.MainViewModel.Instance.Barcode.Barcode == "*****") && ViewModel.MainViewModel.Instance.Device.Group == Enums.GROUP_TYPES.CARIBOU)
                                copies += 1;
                            if (ViewModel.MainViewModel.Instance.Device.Group == Enums.GROUP_TYPES.VELVALIN && ViewModel.MainViewModel.Instance.Menu.Type == Enums.MENU_TYPES.CINEDATE)
                                copies += 1;

                            // The printer receives the shifted and possibly rotated file, not the
                            // original.
                            Manager.DnpHandlers.DnpResult pr = Manager.DnpHandlers.DnpHandler.Print(ViewModel.MainViewModel.Instance.ShiftedPrintImagePath, copies, isCut);
                            // Only a successful print uploads and shows the printer popup; a
                            // failed one shows the error popup. Both advance the page, since the
                            // session is already closed.
                            if (pr.Success)
                            {
                                // The blur radius is raised and the idle timer disabled for as
                                // long as the modal PrinterPopup is open, then both are restored
                                // before the page advances.
                                ViewModel.MainViewModel.Instance.BlurRadius = 10;
                                ViewModel.MainViewModel.Instance.IsRemainTimeEnable = false;
                                ViewModel.MainViewModel.Instance.UploadImageAsync();

                                PrinterPopup printerPopup = new PrinterPopup();
                                printerPopup.ShowDialog();

                                ViewModel.MainViewModel.Instance.BlurRadius = 0;
                                ViewModel.MainViewModel.Instance.IsRemainTimeEnable = true;
                                ViewModel.MainViewModel.Instance.NextCameraPage();
                            }
                            else
                            {
                                ViewModel.MainViewModel.Instance.BlurRadius = 10;
                                ViewModel.MainViewModel.Instance.IsRemainTimeEnable = false;
                                Handlers.LogHandler.Log("Dnp Printer Hata: " + pr.Message, true);
                                new ErrorPopup(pr.Message, 60).ShowDialog();
                                ViewModel.MainViewModel.Instance.BlurRadius = 0;
                                ViewModel.MainViewModel.Instance.IsRemainTimeEnable = true;
                                ViewModel.MainViewModel.Instance.NextCameraPage();
                            }
                        }
                        else
                        {
                            // On a failed check, the error popup stays for the timeout passed to
                            // it (60), and afterwards the customer remains on this page with the
                            // session still open.
                            ViewModel.MainViewModel.Instance.BlurRadius = 10;
                            ViewModel.MainViewModel.Instance.IsRemainTimeEnable = false;
                            Handlers.LogHandler.Log("Dnp Printer Hata: " + dp.Message, true);
                            ErrorPopup errorPopup = new ErrorPopup(dp.Message, 60);
                            errorPopup.ShowDialog();
                            ViewModel.MainViewModel.Instance.BlurRadius = 0;
                            ViewModel.MainViewModel.Instance.IsRemainTimeEnable = true;
                        }

                        break;
                    // Same sequence as DNP, using the Kodak handler's Check and Print and Kodak
                    // log text.
                    case Enums.PRINTER_TYPES.KODAK:
                        Manager.KodakHandlers.KodakResult kp = Manager.KodakHandlers.KodakHandler.Check();
                        if (kp.Success)
                        {
                            int printCount = kp.Count;
                            int retryAttempts = 0;
                            while (printCount == 0 && retryAttempts < 3)
                            {
                                retryAttempts++;
                                Manager.KodakHandlers.KodakResult recheck = Manager.KodakHandlers.KodakHandler.Check();
                                if (recheck.Success) printCount = recheck.Count;
                                else break;
                            }

                            if (printCount > 0)
                            {
                                ViewModel.MainViewModel.Instance.Device.RemainPaper = printCount;
                                Handlers.DatabaseHandler.UpdatePaper(ViewModel.MainViewModel.Instance.Device, printCount);
                            }

                            ViewModel.MainViewModel.Instance.LiveViewVisiable = Visibility.Hidden;
                            ViewModel.MainViewModel.Instance.CloseSession();

                            int copies = ViewModel.MainViewModel.Instance.PrintCount;
                            if (ViewModel.MainViewModel.Instance.Barcode != null && (ViewModel.MainViewModel.Instance.Barcode.Barcode == "0000" || ViewModel.MainViewModel.Instance.Barcode.Barcode == "*****") && ViewModel.MainViewModel.Instance.Device.Group == Enums.GROUP_TYPES.CARIBOU)
                                copies += 1;
                            if (ViewModel.MainViewModel.Instance.Device.Group == Enums.GROUP_TYPES.VELVALIN && ViewModel.MainViewModel.Instance.Menu.Type == Enums.MENU_TYPES.CINEDATE)
                                copies += 1;

                            Manager.KodakHandlers.KodakResult pr = Manager.KodakHandlers.KodakHandler.Print(ViewModel.MainViewModel.Instance.ShiftedPrintImagePath, copies, isCut);
                            if (pr.Success)
                            {
                                ViewModel.MainViewModel.Instance.BlurRadius = 10;
                                ViewModel.MainViewModel.Instance.IsRemainTimeEnable = false;
                                ViewModel.MainViewModel.Instance.UploadImageAsync();

                                PrinterPopup printerPopup = new PrinterPopup();
                                printerPopup.ShowDialog();

                                ViewModel.MainViewModel.Instance.BlurRadius = 0;
                                ViewModel.MainViewModel.Instance.IsRemainTimeEnable = true;
                                ViewModel.MainViewModel.Instance.NextCameraPage();
                            }
                            else
                            {
                                ViewModel.MainViewModel.Instance.BlurRadius = 10;
                                ViewModel.MainViewModel.Instance.IsRemainTimeEnable = false;
                                Handlers.LogHandler.Log("Kodak Printer Hata: " + pr.Message, true);
                                new ErrorPopup(pr.Message, 60).ShowDialog();
                                ViewModel.MainViewModel.Instance.BlurRadius = 0;
                                ViewModel.MainViewModel.Instance.IsRemainTimeEnable = true;
                                ViewModel.MainViewModel.Instance.NextCameraPage();
                            }
                        }
                        else
                        {
                            ViewModel.MainViewModel.Instance.BlurRadius = 10;
                            ViewModel.MainViewModel.Instance.IsRemainTimeEnable = false;
                            Handlers.LogHandler.Log("Kodak Printer Hata: " + kp.Message, true);
                            ErrorPopup errorPopup = new ErrorPopup(kp.Message, 60);
                            errorPopup.ShowDialog();
                            ViewModel.MainViewModel.Instance.BlurRadius = 0;
                            ViewModel.MainViewModel.Instance.IsRemainTimeEnable = true;
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. No popup is shown, and blur or timer changes made
                // before the throw are not undone here.
                Handlers.LogHandler.Log("An error occurred during the print process: " + ex.Message, false);
            }
        }
    }
}
