/*
 * Fills a device's menu, payment, country, document and language models with the image paths,
 * colours and screen sizes the UI binds to, and sets the logo and carousel state on the shared
 * main view model. For each menu, colours and four image folders are mirrored from an FTP server
 * into folders under the program's directory. When the connectivity check fails or a transfer
 * throws, whatever is already on disk is used instead. InitializeDevice is the one public method,
 * and its order matters: the preview step creates each menu's themes, and the print, live-view and
 * layer steps then attach their files to those themes by file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using SelfUI.Enums;
using SelfUI.Models;
using SelfUI.ViewModel;

namespace SelfUI.Handlers
{
    /// <summary>
    /// Keeps no mutable state of its own; every result goes into the models passed in or into
    /// MainViewModel.Instance.
    /// </summary>
    public static class TemplateHandler
    {
        // The FTP server that holds the colours and the menus' template files, and its login.
        private static string FtpServer => System.Configuration.ConfigurationManager.AppSettings["FtpServer"];
        /// <summary>
        /// Each of these is read from the application settings at every access, and a missing key
        /// yields null.
        /// </summary>
        private static string FtpUserName => System.Configuration.ConfigurationManager.AppSettings["FtpUserName"];
        private static string FtpPassword => System.Configuration.ConfigurationManager.AppSettings["FtpPassword"];

        #region Public Methods

        /// <summary>
        /// Runs each setup step in a fixed order. The country and language steps throw straight out
        /// of this method on a null code. The FTP steps catch and log their own failures per menu,
        /// so the later steps still run after a failed sync.
        /// </summary>
        [LogAspect]
        public static void InitializeDevice(DeviceModel deviceModel)
        {
            InitializeLogoTemplates(deviceModel);
            InitializeMenuTemplates(deviceModel);
            // Colours come from one shared file and are given to every menu, unlike the image
            // folders, which are synced separately for each menu name.
            InitializePallets(deviceModel.Menus);
            // This step must come before prints, live views and layers. It replaces each menu's
            // Themes with one entry per preview image, and those three steps attach files only to
            // themes already in that list.
            InitializePreviews(deviceModel.Menus);
            InitializePrints(deviceModel.Menus);
            // Prints, stickers, live views and layers each run their own connectivity check and
            // listing per menu, so an offline device goes through all of them using only the local
            // folders.
            InitializeStickers(deviceModel.Menus);
            InitializeLiveViews(deviceModel.Menus);
            InitializeLayers(deviceModel.Menus);
            InitializeLiveViewSizes(deviceModel.Menus);
            // Payment captions come from LanguageViewModel.Instance.Translate, so the language
            // view model has to be usable before InitializeDevice is called.
            // InitializeLanguageTemplates at the end only sets flag paths and loads no
            // translations.
            foreach (MenuModel menuModel in deviceModel.Menus)
            {
                InitializePaymentTemplates(menuModel.Payments);
            }
            // Only the first pass-photo menu gets flag and document images; when there is no such
            // menu, no Countries or Documents list is touched.
            MenuModel passPhotoMenuModel = deviceModel.Menus.FirstOrDefault(f => f.Type == MENU_TYPES.PASSPHOTO);
            if (passPhotoMenuModel != null)
            {
                InitializeCountryTemplates(passPhotoMenuModel.Countries);
                InitializeDocumentTemplates(passPhotoMenuModel.Documents);
            }
            InitializeLanguageTemplates(deviceModel.Languages);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Chooses between the pass-photo-only screen and the product carousel. For the carousel,
        /// it gives each menu an application-relative resource path for its tile image, picked by
        /// menu type and device group.
        /// </summary>
        [LogAspect]
        private static void InitializeMenuTemplates(DeviceModel deviceModel)
        {
            // The pass-photo screen is used only when the device has exactly one menu and that
            // menu is PASSPHOTO; a pass-photo menu alongside any other menu gets the carousel.
            // This branch sets no ImagePath. An empty Menus list fails the count check and takes
            // the carousel branch, where the loop does nothing.
            if (deviceModel.Menus.Count == 1 && deviceModel.Menus.First().Type == MENU_TYPES.PASSPHOTO)
            {
                // Both titles are fixed text set directly, not passed through LanguageViewModel,
                // so they stay the same whatever language is chosen.
                MainViewModel.Instance.CarouselTitle = "Hoş geldiniz, başlamak için dokunun";
                // Collapsed frees the carousel's layout space for the pass-photo view, while the
                // other branch hides that view with Hidden, which in WPF keeps its space in the
                // layout.
                MainViewModel.Instance.CarouselVisiable = Visibility.Collapsed;
                MainViewModel.Instance.VfsVisiable = Visibility.Visible;
            }
            else
            {
                MainViewModel.Instance.CarouselTitle = "Hoş geldiniz, lütfen bir ürün seçin";
                MainViewModel.Instance.CarouselVisiable = Visibility.Visible;
                MainViewModel.Instance.VfsVisiable = Visibility.Hidden;
                // Each case first sets the Velvalin image and then replaces it only when the group
                // is MELRIRIX, so any other group value gets the Velvalin image. Menu types
                // without a case keep whatever ImagePath they already had.
                for (int i = 0; i < deviceModel.Menus.Count; i++)
                {
                    MenuModel menuModel = deviceModel.Menus[i];
                    switch (menuModel.Type)
                    {
                        // For example, a POLACARD menu on a MELRIRIX device ends with
                        // /Resources/Images/Menu/Melririx/polacard.png, and on any other group it
                        // keeps /Resources/Images/Menu/Velvalin/polacard.png.
                        case MENU_TYPES.POLACARD:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/polacard.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/polacard.png";
                            break;


                        case MENU_TYPES.MOMO:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/momo.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/filmark.png";
                            break;

                        case MENU_TYPES.MINECRAFT:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/minecraft.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/filmark.png";
                            break;

                        case MENU_TYPES.PASSPHOTO:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/passphoto.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/passphoto.png";
                            break;

                        case MENU_TYPES.CINEDATE:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/cinedate.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/cinedate.png";
                            break;

                        case MENU_TYPES.PHOTOROLL:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/photoroll.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/photoroll.png";
                            break;

                        case MENU_TYPES.CHILDREN:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/children.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/children.png";
                            break;

                        case MENU_TYPES.FOURCUT:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/fourcut.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/fourcut.png";
                            break;

                        case MENU_TYPES.RETROFILM:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/retrofilm.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/retrofilm.png";
                            break;

                        case MENU_TYPES.LOVECARD:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/lovecard.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/lovecard.png";
                            break;

                        case MENU_TYPES.POSTCARD:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/postcard.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/postcard.png";
                            break;

                        case MENU_TYPES.BOOKMARK:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/bookmark.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/bookmark.png";
                            break;

                        case MENU_TYPES.MAGAZINE:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/magazine.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/magazine.png";
                            break;
                        case MENU_TYPES.OSCAR:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/oscar.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/oscar.png";
                            break;
                        case MENU_TYPES.HEIDI:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/heidi.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/oscar.png";
                            break;
                        case MENU_TYPES.MAGIC_MOTHER:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/magic_mother.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/magic_mother.png";
                            break;
                        case MENU_TYPES.PHOTODATE:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/cinedate.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/cinedate.png";
                            break;
                        case MENU_TYPES.CARIBOU_STYLE:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/caribou_style.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/caribou_style.png";
                            break;
                        case MENU_TYPES.BURGER_KING:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/bk.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/bk.png";
                            break;
                        case MENU_TYPES.LIKE_US:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/like_us.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/like_us.png";
                            break;
                        case MENU_TYPES.LEGO:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/lego.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/lego.png";
                            break;
                        case MENU_TYPES.F1:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/f1.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/f1.png";
                            break;
                        case MENU_TYPES.SUPERMAN:
                            menuModel.ImagePath = "/Resources/Images/Menu/Velvalin/superman.png";
                            if (deviceModel.Group == GROUP_TYPES.MELRIRIX)
                                menuModel.ImagePath = "/Resources/Images/Menu/Melririx/superman.png";
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the logo as an absolute path in the folder of the assembly holding this class,
        /// unlike the menu and payment images, which are application-relative resource paths.
        /// </summary>
        [LogAspect]
        private static void InitializeLogoTemplates(DeviceModel deviceModel)
        {
            MainViewModel.Instance.Logo = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "melririx.png");
            // melririx.png is the default and only VELVALIN switches to velvalin.png, so every
            // other group value, MELRIRIX included, shows the melririx logo.
            if (deviceModel.Group == GROUP_TYPES.VELVALIN)
                MainViewModel.Instance.Logo = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "velvalin.png");
        }

        /// <summary>
        /// Gives each payment method its button colour, icon and translated caption by type; types
        /// without a case are left as they are.
        /// </summary>
        [LogAspect]
        private static void InitializePaymentTemplates(List<PaymentModel> paymentModels)
        {
            for (int i = 0; i < paymentModels.Count; i++)
            {
                PaymentModel paymentModel = paymentModels[i];
                switch (paymentModel.Type)
                {
                    case PAYMENT_TYPES.CASH:
                        paymentModel.Color = "#FFD4CB";
                        paymentModel.ImagePath = "/Resources/Images/Payment/cash.png";
                        // Name holds the translated text as it is at this call, so it changes only
                        // when this step runs again; the key passed is fixed per type, here Cash.
                        paymentModel.Name = LanguageViewModel.Instance.Translate("Cash");
                        break;
                    // POS and VPOS share colour and icon and differ only in the translation key.
                    case PAYMENT_TYPES.POS:
                        paymentModel.Color = "#B2B5DB";
                        paymentModel.ImagePath = "/Resources/Images/Payment/pos.png";
                        paymentModel.Name = LanguageViewModel.Instance.Translate("Pos");
                        break;
                    case PAYMENT_TYPES.VPOS:
                        paymentModel.Color = "#B2B5DB";
                        paymentModel.ImagePath = "/Resources/Images/Payment/pos.png";
                        paymentModel.Name = LanguageViewModel.Instance.Translate("VPos");
                        break;
                    case PAYMENT_TYPES.QR:
                        paymentModel.Color = "#FFC3E8";
                        paymentModel.ImagePath = "/Resources/Images/Payment/mobile.png";
                        paymentModel.Name = LanguageViewModel.Instance.Translate("Qr");
                        break;
                    // These three types fall through to one block, so they share the colour, the
                    // barcode icon and the Barcode caption; the colour is also the same as QR's.
                    case PAYMENT_TYPES.BARCODE:
                    case PAYMENT_TYPES.FLASK:
                    case PAYMENT_TYPES.IRAQ:
                        paymentModel.Color = "#FFC3E8";
                        paymentModel.ImagePath = "/Resources/Images/Payment/barcode.png";
                        paymentModel.Name = LanguageViewModel.Instance.Translate("Barcode");
                        break;
                }
            }
        }

        /// <summary>
        /// Builds each country's flag path from its code. Every country gets a path whether or not
        /// such an image is shipped.
        /// </summary>
        [LogAspect]
        private static void InitializeCountryTemplates(List<CountryModel> countryModels)
        {
            for (int i = 0; i < countryModels.Count; i++)
            {
                CountryModel countryModel = countryModels[i];
                countryModel.ImagePath = "/Resources/Images/Flag/" + countryModel.CountryCode.ToLower(System.Globalization.CultureInfo.InvariantCulture) + ".png";
            }
        }

        /// <summary>
        /// Picks a document icon by an exact, case-sensitive match on the document's name text. Two
        /// of the names share id.png, and names without a case keep their current ImagePath.
        /// </summary>
        [LogAspect]
        private static void InitializeDocumentTemplates(List<DocumentModel> documentModels)
        {
            for (int i = 0; i < documentModels.Count; i++)
            {
                DocumentModel documentModel = documentModels[i];
                switch (documentModel.Document)
                {
                    case "Vize":
                        documentModel.ImagePath = "/Resources/Images/General/visa.png";
                        break;
                    case "Pasaport":
                        documentModel.ImagePath = "/Resources/Images/General/passport.png";
                        break;
                    case "Sürücü Belgesi":
                        documentModel.ImagePath = "/Resources/Images/General/driverlicence.png";
                        break;
                    case "Kimlik":
                        documentModel.ImagePath = "/Resources/Images/General/id.png";
                        break;
                    case "Vesikalık":
                        documentModel.ImagePath = "/Resources/Images/General/id.png";
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the same flag-path rule as the countries, keyed by language code, so a language and
        /// a country with the same code point at one flag file. A null LanguageCode throws out of
        /// InitializeDevice.
        /// </summary>
        [LogAspect]
        private static void InitializeLanguageTemplates(List<LanguageModel> languageModels)
        {
            for (int i = 0; i < languageModels.Count; i++)
            {
                LanguageModel languageModel = languageModels[i];
                languageModel.ImagePath = "/Resources/Images/Flag/" + languageModel.LanguageCode.ToLower(System.Globalization.CultureInfo.InvariantCulture) + ".png";
            }
        }

        /// <summary>
        /// Loads the palette lines from colors.txt on the FTP server and keeps the last downloaded
        /// copy on disk as a cache. It then gives every menu its own palette list parsed from that
        /// text.
        /// </summary>
        [LogAspect]
        private static void InitializePallets(List<MenuModel> menuModels)
        {
            // FtpServer is joined to the file name with no separator, so the setting has to end
            // with a slash. If the setting is missing, the URL is just colors.txt,
            // WebRequest.Create throws, the error is logged, and the cached copy is used.
            string colorsFileUrl = $"{FtpServer}colors.txt";
            string ftpUserName = FtpUserName;
            string ftpPassword = FtpPassword;

            // The cache sits in the Resources folder beside the executing assembly, so the process
            // needs write access there for the copy to be refreshed.
            string localFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "colors.txt");

            try
            {
                string response = null;
                // response stays null unless the whole download succeeds, and that null is what
                // selects the cached file below. A failed connectivity check skips the server
                // entirely.
                if (DatabaseHandler.CheckInternet())
                {
                    try
                    {
                        // FTP request to download colors.txt
                        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(colorsFileUrl);
                        request.Method = WebRequestMethods.Ftp.DownloadFile;
                        request.Credentials = new NetworkCredential(ftpUserName, ftpPassword);

                        // The three using blocks dispose the reader, the stream and the response
                        // in reverse order, even when reading or writing throws.
                        using (FtpWebResponse ftpResponse = (FtpWebResponse)request.GetResponse())
                        using (Stream responseStream = ftpResponse.GetResponseStream())
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            // The cache is overwritten only after ReadToEnd has the full text, so
                            // a transfer that breaks midway leaves the previous cache contents in
                            // place.
                            if (!File.Exists(localFilePath))
                                File.Create(localFilePath).Close();
                            // Read the file contents into a string
                            response = reader.ReadToEnd();
                            File.WriteAllText(localFilePath, response);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed download is logged and not rethrown; response is still null, so
                        // parsing goes on from the cached copy.
                        LogHandler.Log($"Could not download colors, the local file is used: {ex.Message}", false);
                    }
                }
                if (response == null)
                {
                    // Creating an empty file when none exists lets ReadAllText return an empty
                    // string instead of throwing. That string parses to no palettes, so each menu
                    // then gets an empty list.
                    if (!File.Exists(localFilePath))
                        File.Create(localFilePath).Close();

                    response = File.ReadAllText(localFilePath);
                }

                // Lines are split on the platform line break, and blank lines are dropped before
                // parsing.
                string[] colorLines = response.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var menuModel in menuModels)
                {
                    // A new list of new PalleteModel objects is built for each menu, so marking a
                    // palette selected in one menu leaves the other menus' palettes unchanged. The
                    // lines are parsed again for every menu.
                    List<PalleteModel> pallets = new List<PalleteModel>();

                    foreach (var line in colorLines)
                    {
                        var parts = line.Split(',');
                        // A line needs an integer first field and at least two more fields, and
                        // anything after the third field is ignored. For example, 3, #FFFFFF,
                        // #000000 gives Index 3, Background #FFFFFF and Foreground #000000 with
                        // surrounding spaces trimmed. A header whose first field is not a number,
                        // or a line with only two fields, is skipped.
                        if (parts.Length > 2 && int.TryParse(parts[0].Trim(), out int index))
                        {
                            var pallet = new PalleteModel
                            {
                                Index = index,
                                Background = parts[1].Trim(),
                                Foreground = parts[2].Trim(),
                                IsSelected = false
                            };
                            pallets.Add(pallet);
                        }
                    }

                    // Sorting by Index sets the display order regardless of line order in the
                    // file. OrderBy is stable, so lines that repeat an Index are both kept, in
                    // file order.
                    menuModel.Pallets = pallets.OrderBy(p => p.Index).ToList();
                }
            }
            catch (Exception ex)
            {
                // When this handler is reached, for instance because the cache cannot be read,
                // menus not yet processed keep the Pallets they had before the call.
                LogHandler.Log($"Unexpected error while initializing pallets: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Mirrors each menu's Previews folder from the server into a local folder named after the
        /// menu, then rebuilds the menu's Themes with one entry per image found locally. Each
        /// theme's Preview is the full local path, and its file name is the key that later steps
        /// match prints, live views and layers against.
        /// </summary>
        [LogAspect]
        private static void InitializePreviews(List<MenuModel> menuModels)
        {
            foreach (var menuModel in menuModels)
            {
                string ftpFolderUrl = $"{FtpServer}{menuModel.Name}/Previews/";
                string ftpUserName = FtpUserName;  // FTP username
                string ftpPassword = FtpPassword;  // FTP password
                // Menu Name is used both in the URL and as a local folder name. This path is built
                // and the folder created before the try block, so an error here, such as a name
                // that is not a valid folder name, leaves this method and InitializeDevice instead
                // of being logged.
                string localFolderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", $"{menuModel.Name}", "Previews");

                // Creating the folder up front lets the local listings below run on a first start
                // or for a newly added menu.
                if (!Directory.Exists(localFolderPath))
                    Directory.CreateDirectory(localFolderPath);

                try
                {
                    List<string> localFiles = null;
                    // Without a passing connectivity check, the server is not contacted and
                    // localFiles stays null, which selects the disk-only listing below.
                    if (DatabaseHandler.CheckInternet())
                    {
                        try
                        {

                            // Get the list of files from the FTP folder
                            FtpWebRequest fileListRequest = (FtpWebRequest)WebRequest.Create(ftpFolderUrl);
                            fileListRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                            fileListRequest.Credentials = new NetworkCredential(ftpUserName, ftpPassword);

                            using (FtpWebResponse fileListResponse = (FtpWebResponse)fileListRequest.GetResponse())
                            using (StreamReader reader = new StreamReader(fileListResponse.GetResponseStream()))
                            {
                                // The listing is split on line feeds and each name is trimmed,
                                // which also removes the carriage return of CRLF listings. Only
                                // .jpg and .png names, compared without regard to case, are kept.
                                var ftpFiles = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                                // IsPlainFileName drops names that contain directory separators or
                                // other characters invalid in file names, and also . and .., so
                                // each combined local path stays a direct child of the local
                                // folder.
                                var ftpFilesFiltered = ftpFiles
                                    .Select(f => f.Trim())
                                    .Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                    .Where(IsPlainFileName)
                                    .ToArray();

                                // Get the list of local files
                                localFiles = Directory.GetFiles(localFolderPath, "*.*")
                                                      .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                                      .Select(Path.GetFileName)
                                                      .ToList();

                                // Download files that are on the server but not locally
                                foreach (var file in ftpFilesFiltered)
                                {
                                    // Presence is decided by file name alone, so a local file
                                    // whose content differs from the server copy is not fetched
                                    // again. For example, server a.png, b.jpg and notes.txt with
                                    // local a.png and c.png downloads b.jpg, then deletes c.png,
                                    // leaving a.png and b.jpg.
                                    if (!localFiles.Contains(file))
                                    {
                                        string ftpFilePath = $"{ftpFolderUrl}{file}";
                                        string localFilePath = Path.Combine(localFolderPath, file);
                                        DownloadFile(ftpFilePath, localFilePath, ftpUserName, ftpPassword);
                                    }
                                }

                                // Delete files that are on the local computer but not on the server
                                foreach (var file in localFiles)
                                {
                                    // This loop runs only after every download succeeded. If a
                                    // download throws, control jumps to the catch first, so local
                                    // files missing from the server stay and are still shown.
                                    // localFiles is the listing from before the downloads, so
                                    // newly fetched files are never deletion candidates.
                                    if (!ftpFilesFiltered.Contains(file))
                                        File.Delete(Path.Combine(localFolderPath, file));
                                }

                                // Listing the folder again gives the final set after downloads and
                                // deletions, which is what the themes are built from.
                                localFiles = Directory.GetFiles(localFolderPath, "*.*")
                                                      .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                                      .Select(Path.GetFileName)
                                                      .ToList();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHandler.Log($"Could not synchronize previews, the local files are used: {ex.Message}", false);
                            // Any failure in listing, downloading or deleting is logged. Resetting
                            // localFiles discards a listing that may be out of date, so the folder
                            // is read afresh below.
                            localFiles = null;
                        }
                    }
                    if (localFiles == null)
                    {
                        if (!Directory.Exists(localFolderPath))
                            break;
                        // Serves both the offline case and a failed sync. It lists whatever images
                        // are in the folder now, including any downloaded before a failure, with
                        // no check against the server.
                        localFiles = Directory.GetFiles(localFolderPath, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                              .Select(Path.GetFileName)
                                              .ToList();
                    }

                    // Every theme gets Index 0, so the stable OrderBy below keeps the order in
                    // which Directory.GetFiles returned the files, an order the API does not
                    // specify.
                    var themes = new List<ThemeModel>();
                    foreach (var file in localFiles)
                    {
                        var theme = new ThemeModel
                        {
                            Index = 0,
                            Preview = Path.Combine(localFolderPath, file),
                            IsSelected = false
                        };
                        themes.Add(theme);
                    }

                    // Themes is replaced with newly built objects, so Print, Layer and LiveView
                    // values from an earlier run are not carried over and are filled again only by
                    // the later steps.
                    menuModel.Themes = themes.OrderBy(t => t.Index).ToList();
                }
                catch (Exception ex)
                {
                    // Logged per menu; the loop moves on to the next menu. Because Themes is
                    // assigned only at the end, this menu keeps the Themes it had before.
                    LogHandler.Log($"Unexpected error while initializing previews: {ex.Message}", false);
                }
            }
        }

        /// <summary>
        /// Syncs each menu's Prints folder the same way as the previews. It then sets Print on each
        /// existing theme to the local file whose name without extension equals that of the theme's
        /// preview.
        /// </summary>
        [LogAspect]
        private static void InitializePrints(List<MenuModel> menuModels)
        {
            foreach (var menuModel in menuModels)
            {
                string ftpFolderUrl = $"{FtpServer}{menuModel.Name}/Prints/";
                string ftpUserName = FtpUserName;  // FTP username
                string ftpPassword = FtpPassword;  // FTP password
                string localFolderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", $"{menuModel.Name}", "Prints");

                if (!Directory.Exists(localFolderPath))
                    Directory.CreateDirectory(localFolderPath);

                try
                {
                    List<string> localFiles = null;
                    if (DatabaseHandler.CheckInternet())
                    {
                        try
                        {
                            // Get the list of files from the FTP folder
                            FtpWebRequest fileListRequest = (FtpWebRequest)WebRequest.Create(ftpFolderUrl);
                            fileListRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                            fileListRequest.Credentials = new NetworkCredential(ftpUserName, ftpPassword);

                            using (FtpWebResponse fileListResponse = (FtpWebResponse)fileListRequest.GetResponse())
                            using (StreamReader reader = new StreamReader(fileListResponse.GetResponseStream()))
                            {
                                var ftpFiles = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                                var ftpFilesFiltered = ftpFiles
                                    .Select(f => f.Trim())
                                    .Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                    .Where(IsPlainFileName)
                                    .ToArray();

                                // Get the list of local files
                                localFiles = Directory.GetFiles(localFolderPath, "*.*")
                                                      .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                                      .Select(Path.GetFileName)
                                                      .ToList();

                                // Download files that are on the server but not locally
                                foreach (var file in ftpFilesFiltered)
                                {
                                    if (!localFiles.Contains(file))
                                    {
                                        string ftpFilePath = $"{ftpFolderUrl}{file}";
                                        string localFilePath = Path.Combine(localFolderPath, file);
                                        DownloadFile(ftpFilePath, localFilePath, ftpUserName, ftpPassword);
                                    }
                                }

                                // Delete files that are on the local computer but not on the server
                                foreach (var file in localFiles)
                                {
                                    if (!ftpFilesFiltered.Contains(file))
                                        File.Delete(Path.Combine(localFolderPath, file));
                                }

                                localFiles = Directory.GetFiles(localFolderPath, "*.*")
                                                      .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                                      .Select(Path.GetFileName)
                                                      .ToList();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHandler.Log($"Could not synchronize prints, the local files are used: {ex.Message}", false);
                            localFiles = null;
                        }
                    }
                    if (localFiles == null)
                    {
                        if (!Directory.Exists(localFolderPath))
                            break;
                        localFiles = Directory.GetFiles(localFolderPath, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                              .Select(Path.GetFileName)
                                              .ToList();
                    }



                    // This relies on Themes having been set by InitializePreviews. If it is null,
                    // the foreach throws and the handler below logs it for this menu only.
                    foreach (var theme in menuModel.Themes)
                    {
                        // Iterate over all the files and find the one with the matching name
                        foreach (var file in localFiles)
                        {
                            // Compare the file name (without extension) with the theme preview
                            if (Path.GetFileNameWithoutExtension(file) == Path.GetFileNameWithoutExtension(theme.Preview))
                            {
                                // Extensions are ignored, so print beach.png pairs with preview
                                // beach.jpg, but the names must otherwise be equal, including
                                // case. The inner loop does not stop at a match: when two files
                                // share a name, such as beach.jpg and beach.png, the one listed
                                // last wins. A theme with no match keeps its current Print.
                                theme.Print = Path.Combine(localFolderPath, file);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged per menu, and the next menu still runs. Themes that were given a
                    // print before the failure keep it.
                    LogHandler.Log($"Unexpected error while initializing themes: {ex.Message}", false);
                }

            }
        }

        /// <summary>
        /// Syncs each menu's sticker images and replaces the menu's Stickers with one entry per
        /// local image. Stickers are not tied to themes, so unlike prints, live views and layers,
        /// this step does not depend on InitializePreviews.
        /// </summary>
        [LogAspect]
        private static void InitializeStickers(List<MenuModel> menuModels)
        {
            foreach (var menuModel in menuModels)
            {
                // The server folder name here is lower case, unlike the capitalised local Stickers
                // folder and the other server folders.
                string ftpFolderUrl = $"{FtpServer}{menuModel.Name}/stickers/";
                string ftpUserName = FtpUserName;  // FTP username
                string ftpPassword = FtpPassword;  // FTP password
                string localFolderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", $"{menuModel.Name}", "Stickers");

                if (!Directory.Exists(localFolderPath))
                    Directory.CreateDirectory(localFolderPath);

                try
                {
                    List<string> localFiles = null;
                    if (DatabaseHandler.CheckInternet())
                    {
                        try
                        {
                            // Get the list of files from the FTP folder
                            FtpWebRequest fileListRequest = (FtpWebRequest)WebRequest.Create(ftpFolderUrl);
                            fileListRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                            fileListRequest.Credentials = new NetworkCredential(ftpUserName, ftpPassword);

                            using (FtpWebResponse fileListResponse = (FtpWebResponse)fileListRequest.GetResponse())
                            using (StreamReader reader = new StreamReader(fileListResponse.GetResponseStream()))
                            {
                                var ftpFiles = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                                var ftpFilesFiltered = ftpFiles
                                .Select(f => f.Trim())
                                .Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                .Where(IsPlainFileName)
                                .ToArray();

                                // Get the list of local files
                                localFiles = Directory.GetFiles(localFolderPath, "*.*")
                                                      .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                                      .Select(Path.GetFileName)
                                                      .ToList();

                                // Download files that are on the server but not locally
                                foreach (var file in ftpFilesFiltered)
                                {
                                    if (!localFiles.Contains(file))
                                    {
                                        string ftpFilePath = $"{ftpFolderUrl}{file}";
                                        string localFilePath = Path.Combine(localFolderPath, file);
                                        DownloadFile(ftpFilePath, localFilePath, ftpUserName, ftpPassword);
                                    }
                                }

                                // Delete files that are on the local computer but not on the server
                                foreach (var file in localFiles)
                                {
                                    if (!ftpFilesFiltered.Contains(file))
                                        File.Delete(Path.Combine(localFolderPath, file));
                                }

                                localFiles = Directory.GetFiles(localFolderPath, "*.*")
                                                      .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                                      .Select(Path.GetFileName)
                                                      .ToList();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHandler.Log($"Could not synchronize stickers, the local files are used: {ex.Message}", false);
                            localFiles = null;
                        }
                    }
                    if (localFiles == null)
                    {
                        if (!Directory.Exists(localFolderPath))
                            break;
                        localFiles = Directory.GetFiles(localFolderPath, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                              .Select(Path.GetFileName)
                                              .ToList();
                    }

                    // As with themes, Index is always 0, so after the stable sort the list keeps
                    // the folder listing order.
                    var stickers = new List<StickerModel>();
                    foreach (var file in localFiles)
                    {
                        var sticker = new StickerModel
                        {
                            Index = 0,
                            Sticker = Path.Combine(localFolderPath, file),
                            IsSelected = false
                        };
                        stickers.Add(sticker);
                    }

                    menuModel.Stickers = stickers.OrderBy(t => t.Index).ToList();
                }
                catch (Exception ex)
                {
                    // Stickers is assigned only after the list is fully built, so a failure here
                    // leaves this menu's previous Stickers in place.
                    LogHandler.Log($"Unexpected error while initializing themes: {ex.Message}", false);
                }

            }
        }

        /// <summary>
        /// Syncs each menu's Liveviews folder. It then adds every file whose name, cut at its first
        /// hyphen, matches a theme's preview name to that theme's LiveView list, so one theme can
        /// collect several live-view images.
        /// </summary>
        [LogAspect]
        private static void InitializeLiveViews(List<MenuModel> menuModels)
        {
            foreach (var menuModel in menuModels)
            {
                string ftpFolderUrl = $"{FtpServer}{menuModel.Name}/Liveviews/";
                string ftpUserName = FtpUserName;  // FTP username
                string ftpPassword = FtpPassword;  // FTP password
                string localFolderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", $"{menuModel.Name}", "Liveviews");

                if (!Directory.Exists(localFolderPath))
                    Directory.CreateDirectory(localFolderPath);

                try
                {
                    List<string> localFiles = null;
                    if (DatabaseHandler.CheckInternet())
                    {
                        try
                        {
                            // Get the list of files from the FTP folder
                            FtpWebRequest fileListRequest = (FtpWebRequest)WebRequest.Create(ftpFolderUrl);
                            fileListRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                            fileListRequest.Credentials = new NetworkCredential(ftpUserName, ftpPassword);

                            using (FtpWebResponse fileListResponse = (FtpWebResponse)fileListRequest.GetResponse())
                            using (StreamReader reader = new StreamReader(fileListResponse.GetResponseStream()))
                            {
                                var ftpFiles = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                                var ftpFilesFiltered = ftpFiles
                                    .Select(f => f.Trim())
                                    .Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                    .Where(IsPlainFileName)
                                    .ToArray();

                                // Get the list of local files
                                localFiles = Directory.GetFiles(localFolderPath, "*.*")
                                                      .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                                      .Select(Path.GetFileName)
                                                      .ToList();

                                // Download files that are on the server but not locally
                                foreach (var file in ftpFilesFiltered)
                                {
                                    if (!localFiles.Contains(file))
                                    {
                                        string ftpFilePath = $"{ftpFolderUrl}{file}";
                                        string localFilePath = Path.Combine(localFolderPath, file);
                                        DownloadFile(ftpFilePath, localFilePath, ftpUserName, ftpPassword);
                                    }
                                }

                                // Delete files that are on the local computer but not on the server
                                foreach (var file in localFiles)
                                {
                                    if (!ftpFilesFiltered.Contains(file))
                                        File.Delete(Path.Combine(localFolderPath, file));
                                }

                                localFiles = Directory.GetFiles(localFolderPath, "*.*")
                                                      .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                                      .Select(Path.GetFileName)
                                                      .ToList();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHandler.Log($"Could not synchronize live views, the local files are used: {ex.Message}", false);
                            localFiles = null;
                        }
                    }
                    if (localFiles == null)
                    {
                        if (!Directory.Exists(localFolderPath))
                            break;
                        localFiles = Directory.GetFiles(localFolderPath, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                              .Select(Path.GetFileName)
                                              .ToList();
                    }

                    foreach (var theme in menuModel.Themes)
                    {
                        // Iterate over all the files and find the one with the matching name
                        foreach (var file in localFiles)
                        {
                            var fileName = Path.GetFileNameWithoutExtension(file);
                            // For beach-1.png, the name without extension is beach-1 and the part
                            // before the first hyphen is beach, which matches preview beach.jpg; a
                            // file with no hyphen, such as beach.png, matches too. Stripping an
                            // extension from this part again means beach.night-1.png also counts
                            // for beach. A preview whose own name contains a hyphen can match no
                            // file, since file names are cut at their first hyphen.
                            var themeName = fileName.Split('-')[0];
                            // Compare the file name (without extension) with the theme preview
                            if (Path.GetFileNameWithoutExtension(themeName) == Path.GetFileNameWithoutExtension(theme.Preview))
                            {

                                // Paths are appended, not assigned, in folder listing order, so
                                // LiveView must already be a list. If it is null, the call throws
                                // and the handler below logs it for the whole menu.
                                theme.LiveView.Add(Path.Combine(localFolderPath, file));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.Log($"Unexpected error while initializing themes: {ex.Message}", false);
                }

            }
        }

        /// <summary>
        /// Syncs each menu's Layers folder. It sets Layer on each theme to the file that shares its
        /// preview's name without extension, by the same rules as prints: the last match wins and
        /// unmatched themes keep their value.
        /// </summary>
        [LogAspect]
        private static void InitializeLayers(List<MenuModel> menuModels)
        {
            foreach (var menuModel in menuModels)
            {
                string ftpFolderUrl = $"{FtpServer}{menuModel.Name}/Layers/";
                string ftpUserName = FtpUserName;  // FTP username
                string ftpPassword = FtpPassword;  // FTP password
                string localFolderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", $"{menuModel.Name}", "Layers");

                if (!Directory.Exists(localFolderPath))
                    Directory.CreateDirectory(localFolderPath);

                try
                {
                    List<string> localFiles = null;
                    if (DatabaseHandler.CheckInternet())
                    {
                        try
                        {
                            // Get the list of files from the FTP folder
                            FtpWebRequest fileListRequest = (FtpWebRequest)WebRequest.Create(ftpFolderUrl);
                            fileListRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                            fileListRequest.Credentials = new NetworkCredential(ftpUserName, ftpPassword);

                            using (FtpWebResponse fileListResponse = (FtpWebResponse)fileListRequest.GetResponse())
                            using (StreamReader reader = new StreamReader(fileListResponse.GetResponseStream()))
                            {
                                var ftpFiles = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                                var ftpFilesFiltered = ftpFiles
                                    .Select(f => f.Trim())
                                    .Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                    .Where(IsPlainFileName)
                                    .ToArray();

                                // Get the list of local files
                                localFiles = Directory.GetFiles(localFolderPath, "*.*")
                                                      .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                                      .Select(Path.GetFileName)
                                                      .ToList();

                                // Download files that are on the server but not locally
                                foreach (var file in ftpFilesFiltered)
                                {
                                    if (!localFiles.Contains(file))
                                    {
                                        string ftpFilePath = $"{ftpFolderUrl}{file}";
                                        string localFilePath = Path.Combine(localFolderPath, file);
                                        DownloadFile(ftpFilePath, localFilePath, ftpUserName, ftpPassword);
                                    }
                                }

                                // Delete files that are on the local computer but not on the server
                                foreach (var file in localFiles)
                                {
                                    if (!ftpFilesFiltered.Contains(file))
                                        File.Delete(Path.Combine(localFolderPath, file));
                                }

                                localFiles = Directory.GetFiles(localFolderPath, "*.*")
                                                      .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                                      .Select(Path.GetFileName)
                                                      .ToList();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHandler.Log($"Could not synchronize layers, the local files are used: {ex.Message}", false);
                            localFiles = null;
                        }
                    }
                    if (localFiles == null)
                    {
                        if (!Directory.Exists(localFolderPath))
                            break;
                        localFiles = Directory.GetFiles(localFolderPath, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                              .Select(Path.GetFileName)
                                              .ToList();
                    }



                    // Like prints, this depends on the Themes list that InitializePreviews built.
                    // A layer file whose name matches no preview is still downloaded but used by
                    // no theme.
                    foreach (var theme in menuModel.Themes)
                    {
                        // Iterate over all the files and find the one with the matching name
                        foreach (var file in localFiles)
                        {
                            // Compare the file name (without extension) with the theme preview
                            if (Path.GetFileNameWithoutExtension(file) == Path.GetFileNameWithoutExtension(theme.Preview))
                            {
                                theme.Layer = Path.Combine(localFolderPath, file);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.Log($"Unexpected error while initializing themes: {ex.Message}", false);
                }

            }
        }

        /// <summary>
        /// Sets the live-view box size by menu type. Every listed type gets 646 high by 430 wide,
        /// and types without a case keep their existing values.
        /// </summary>
        [LogAspect]
        private static void InitializeLiveViewSizes(List<MenuModel> menuModels)
        {
            for (int i = 0; i < menuModels.Count; i++)
            {
                MenuModel menuModel = menuModels[i];
                switch (menuModel.Type)
                {
                    // Each type has its own case, so giving one type a different size only needs
                    // that case changed.
                    case MENU_TYPES.POLACARD:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.MOMO:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.MINECRAFT:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.PASSPHOTO:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.CINEDATE:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.PHOTOROLL:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.CHILDREN:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.FOURCUT:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.RETROFILM:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.LOVECARD:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.POSTCARD:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.BOOKMARK:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.MAGAZINE:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.OSCAR:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.HEIDI:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.MAGIC_MOTHER:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.PHOTODATE:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.CARIBOU_STYLE:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.BURGER_KING:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.LIKE_US:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.LEGO:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.SUPERMAN:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.F1:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                }
            }
        }

        /// <summary>
        /// Downloads one server file to a local path, replacing any file already there. On any
        /// failure, the local file is deleted and the exception rethrown, which sends the calling
        /// sync to its catch and to the folder-only listing.
        /// </summary>
        [LogAspect]
        private static void DownloadFile(string ftpFilePath, string localFilePath, string username, string password)
        {
            // The request is created outside the try, so a malformed URL throws before any local
            // file is opened and nothing is deleted.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpFilePath);
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.Credentials = new NetworkCredential(username, password);

            try
            {
                // FileMode.Create truncates an existing file, so the download replaces the file's
                // contents rather than appending to them.
                using (FtpWebResponse ftpResponse = (FtpWebResponse)request.GetResponse())
                using (Stream responseStream = ftpResponse.GetResponseStream())
                using (FileStream fileStream = new FileStream(localFilePath, FileMode.Create))
                {
                    // CopyTo moves the data in chunks, so a large image is never held in memory
                    // whole.
                    responseStream.CopyTo(fileStream);
                }
            }
            catch
            {
                // A partly written file would pass for a downloaded one at the next sync.
                File.Delete(localFilePath);
                // File.Delete above does nothing when the file was never created, for instance
                // when GetResponse itself failed. Rethrowing with a bare throw keeps the original
                // exception and its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Tells whether a name from the server listing can be used as a single file name inside
        /// the local folder.
        /// </summary>
        private static bool IsPlainFileName(string fileName)
        {
            // Path.GetInvalidFileNameChars includes both directory separators, so names such as
            // sub/a.png are rejected. The names . and .. contain no invalid characters, so they
            // are rejected by name. An empty name never gets here, because the split drops empty
            // entries and the extension filter runs first.
            return fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && fileName != "." && fileName != "..";
        }

        #endregion Private Methods
    }
}
