/*
 * Holds the shared state of a self-service photo kiosk and moves a customer through it. The
 * customer picks a menu, chooses a country and document for PASSPHOTO, pays, has nine frames shot,
 * picks among them, and gets a preview and a print image built by ImageHandler. Every value the
 * screens bind to is a property that raises OnPropertyChanged, and assigning CurrentPage is where
 * page changes reset the countdown, clear the session on MenuPage and reset choices on CameraPage.
 * Camera and lights are driven through OpenSession, which subscribes the frame and download
 * handlers, and CloseSession, which unsubscribes them, so the two are meant to be called in pairs.
 * Cash and card device callbacks move pages through the application dispatcher.
 */
using EOSDigital.API;
using EOSDigital.SDK;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.ConstrainedExecution;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AForge.Imaging.Filters;
using Manager.ArduinoHandlers;
using Manager.CameraHandlers;
using Manager.HuginHandlers;
using Manager.RaspberryHandlers;
using Newtonsoft.Json;
using SelfUI.Base;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Models;
using SelfUI.Utilities;
using SelfUI.View;

namespace SelfUI.ViewModel
{
	/// <summary>
	/// One instance is meant to serve every page and popup through Instance, so all of them read
	/// and write the same session state.
	/// </summary>
	public class MainViewModel : ViewModelBase
	{
		#region Singleton
		/// <summary>
		/// Built on the first read of Instance; with isThreadSafe set to true, Lazy runs the
		/// factory at most once even when several threads read Instance at the same moment.
		/// </summary>
		private static readonly Lazy<MainViewModel> _instance = new Lazy<MainViewModel>(() => new MainViewModel(), isThreadSafe: true);
		public static MainViewModel Instance => _instance.Value;
		#endregion

		#region Events
		/// <summary>
		/// Raised by Instance_OnSnapshot after each saved snapshot, once PreviewAnimationImagePath
		/// and PreviewAnimationVisibility already point at the new file, so a handler can start its
		/// animation straight away.
		/// </summary>
		public event Action PreviewAnimationRequested;
		#endregion

		#region Fields
		private Page _currentPage;
		private DeviceModel _device;
		private BarcodeModel _barcode;
		private MenuModel _menu;
		private PaperModel _paper;
		private PaymentModel _payment;
		private CountryModel _source;
		private CountryModel _destination;
		private DocumentModel _document;
		/// <summary>
		/// Once true, later snapshots no longer write and upload the device-named preview file.
		/// ClearCache does not reset it, so that upload happens once per run of the program.
		/// </summary>
		private bool _isCameraPreviewTaken = false;
		private bool _posPaymentSuccess = false;
		private string _logo;
		/// <summary>
		/// Lets Connected request the end-of-day only on the first connection of the card device in
		/// this run.
		/// </summary>
		private bool _firstPosEndOfDayCompleted = false;
		private string _bioSchema = string.Empty;
		private string _paparaPaymentId;
		/// <summary>
		/// The pink value marks the active tab among palette, theme and sticker. The dark value is
		/// used for the two inactive tabs by ShowPallete, ShowTheme, ShowSticker and ClearCache.
		/// </summary>
		private string _palleteUnderlineColor = "#F580C8";
		private string _themeUnderlineColor = "#252627";
		private string _stickerUnderlineColor = "#252627";
		private string _previewAnimationImagePath;
		private Visibility _previewAnimationVisibility = Visibility.Collapsed;
		/// <summary>
		/// Updated each time SelectMenu pages the menu grid forward or back.
		/// </summary>
		private DateTime _menuPageLastClick = DateTime.Now;
		private string _carouselTitle;
		private string _liveViewInfoText = "Fotoğraf çek";
		private Visibility _liveViewInfoTextVisiable = Visibility.Visible;
		/// <summary>
		/// Replaced on every live-view frame by MainCamera_LiveViewUpdated or
		/// Instance_OnFrameReceived with an already frozen bitmap.
		/// </summary>
		private WriteableBitmap _liveView;
		private BitmapImage _preview;
		private BitmapImage _printQR;
		private WriteableBitmap _liveViewTheme;
		private string _bioPng = string.Empty;
		/// <summary>
		/// The negative top margin lifts the active tab by 10 units. Palette starts as the active
		/// tab, so only its margin is non-zero.
		/// </summary>
		private Thickness _palleteThickness = new Thickness(0, -10, 0, 0);
		private Thickness _themeThickness = new Thickness(0, 0, 0, 0);
		private Thickness _stickerThickness = new Thickness(0, 0, 0, 0);
		private string _fps = string.Empty;
		/// <summary>
		/// Copy of the last successful preview image, kept as a GDI+ bitmap alongside the WPF
		/// Preview.
		/// </summary>
		private Bitmap _previewPrintImage;
		/// <summary>
		/// Set from the result of GeneratePrint, or from the PASSPHOTO branch of GeneratePreview.
		/// </summary>
		private Bitmap _orginalPrintImage;
		private string _orginalPrintImagePath;
		private bool _captureButtonEnable = true;
		/// <summary>
		/// Given a fresh GUID-named path next to OrginalPrintImagePath whenever a print path is
		/// made. Nothing shown here writes to it.
		/// </summary>
		private string _shiftedPrintImagePath;
		private Visibility _helloVisiable = Visibility.Visible;
		private Visibility _discountVisiable = Visibility.Hidden;
		private bool _isRemainTimeEnable = true;
		private double _paid = 0;
		private double _remain = 0;
		private double _discount = 0;
		private int _printCount = 0;
		private int _remainCaptureCount = 0;
		private double _brightness = 0;
		private string _remainCaptureCountText = string.Empty;
		private int _blurRadius = 0;
		private Visibility _palleteTitleVisiable = Visibility.Visible;
		private Visibility _themeTitleVisiable = Visibility.Visible;
		private Visibility _stickerTitleVisiable = Visibility.Visible;
		private Visibility _remainCaptureCountVisiable = Visibility.Visible;
		private Visibility _palleteVisiable = Visibility.Visible;
		private Visibility _themeVisiable = Visibility.Hidden;
		private Visibility _stickerVisiable = Visibility.Hidden;
		private Visibility _bioContinueVisiable = Visibility.Hidden;
		private Visibility _bioMouseCursor1 = Visibility.Visible;
		private Visibility _bioMouseCursor2 = Visibility.Hidden;
		private Visibility _bioMouseCursor3 = Visibility.Hidden;
		private Visibility _liveViewVisiable = Visibility.Visible;
		private Visibility _captureTimeVisiable = Visibility.Hidden;
		private Visibility _printVisiable = Visibility.Hidden;
		/// <summary>
		/// Counts the seconds left before each shot. TakePicture sets it to 3 and lowers it once
		/// every 700 ms.
		/// </summary>
		public int _remainCaptureTime = 0;
		private Visibility _remainTimeVisiable = Visibility.Hidden;
		/// <summary>
		/// Starts at 120, but each assignment of CurrentPage and each cash note or shot sets it
		/// back to 60.
		/// </summary>
		public int _remainTime = 120;
		private Visibility _carouselVisiable = Visibility.Hidden;
		private Visibility _vfsVisiable = Visibility.Hidden;
        #endregion

        #region Properties
        /// <summary>
        /// The single point of page navigation. Every navigation method assigns a new page instance
        /// here, and the setter applies session rules before notifying the view.
        /// </summary>
        public Page CurrentPage
		{
			get { return _currentPage; }
			set
			{
				_currentPage = value;
				// Each page change restarts the countdown at 60, whatever the page, so a customer
				// always gets a full minute on a new screen.
				RemainTime = 60;
				// Returning to MenuPage ends the session: the countdown is hidden and ClearCache
				// drops menu, paper, payment, captures and preview so the next customer starts
				// clean.
				if (_currentPage is MenuPage)
				{
					IsRemainTimeEnable = false;
					ClearCache();
				}
				else
					IsRemainTimeEnable = true;
				// Entering CameraPage clears every palette, theme and sticker choice in every
				// menu, so nothing picked in an earlier session carries over, before the defaults
				// below are applied.
				if (_currentPage is CameraPage)
				{
					foreach (MenuModel menu in Device.Menus)
					{
						foreach (PalleteModel pallet in menu.Pallets)
							pallet.IsSelected = false;
						foreach (ThemeModel theme in menu.Themes)
							theme.IsSelected = false;
						foreach (StickerModel sticker in menu.Stickers)
							sticker.IsSelected = false;
					}
					// A new Random on each entry reshuffles the sticker order, so successive
					// sessions show stickers in a different order.
					Random random_stickers = new Random();
					Menu.Stickers = Menu.Stickers.OrderBy(x => random_stickers.Next()).ToList();
					// Each menu type picks which tab titles are shown, a default palette or theme,
					// and the starting tab. A type with no case here, such as PASSPHOTO, keeps
					// whatever visibilities were set before.
					switch (Menu.Type)
					{
						case MENU_TYPES.RETROFILM:
							PalleteTitleVisiable = Visibility.Visible;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							// Needs at least one palette and one theme. SelectPallete and
							// SelectTheme each play a click and start GeneratePreview on a worker
							// task, so entering the page starts two preview builds.
							SelectPallete(Menu.Pallets[0]);
							SelectTheme(Menu.Themes[0]);
							ShowPallete();
							break;
						case MENU_TYPES.POLACARD:
						case MENU_TYPES.PHOTOROLL:
						case MENU_TYPES.CINEDATE:
						case MENU_TYPES.LOVECARD:
						case MENU_TYPES.POSTCARD:
						case MENU_TYPES.BOOKMARK:
						case MENU_TYPES.PHOTODATE:
						case MENU_TYPES.FOURCUT:
							PalleteTitleVisiable = Visibility.Visible;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							// These types preselect the second palette, index 1, so their menus
							// need at least two palettes, and no theme is chosen for them here.
							SelectPallete(Menu.Pallets[1]);
							ShowPallete();
							break;
						// MAGAZINE hides the palette title and the info text. It also calls
						// ShowLiveViewTheme, which lays the selected theme's print image over the
						// live view.
						case MENU_TYPES.MAGAZINE:
							PalleteTitleVisiable = Visibility.Collapsed;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Collapsed;
							SelectTheme(Menu.Themes.First());
							ShowTheme();
							ShowLiveViewTheme();
							break;
						// The cases from here down share one pattern: the palette title is
						// collapsed, the first theme is selected and the theme tab is opened.
						// Menus of these types therefore need at least one theme, or First throws
						// before the notification below.
						case MENU_TYPES.CHILDREN:
							PalleteTitleVisiable = Visibility.Collapsed;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							SelectTheme(Menu.Themes.First());
							ShowTheme();
							break;
						// MOMO also shows an overlay on the live view. ShowLiveViewTheme picks it
						// by the number of frames captured so far, which is zero here.
						case MENU_TYPES.MOMO:
							PalleteTitleVisiable = Visibility.Collapsed;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							SelectTheme(Menu.Themes.First());
							ShowTheme();
							ShowLiveViewTheme();
							break;
						case MENU_TYPES.MINECRAFT:
							PalleteTitleVisiable = Visibility.Collapsed;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							SelectTheme(Menu.Themes.First());
							ShowTheme();
							break;
						case MENU_TYPES.OSCAR:
							PalleteTitleVisiable = Visibility.Collapsed;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							SelectTheme(Menu.Themes.First());
							ShowTheme();
						break;
						case MENU_TYPES.HEIDI:
							PalleteTitleVisiable = Visibility.Collapsed;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							SelectTheme(Menu.Themes.First());
							ShowTheme();
							break;
						case MENU_TYPES.MAGIC_MOTHER:
							PalleteTitleVisiable = Visibility.Collapsed;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							SelectTheme(Menu.Themes.First());
							ShowTheme();
							break;
						case MENU_TYPES.CARIBOU_STYLE:
							PalleteTitleVisiable = Visibility.Collapsed;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							SelectTheme(Menu.Themes.First());
							ShowTheme();
							break;
						case MENU_TYPES.BURGER_KING:
							PalleteTitleVisiable = Visibility.Collapsed;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							SelectTheme(Menu.Themes.First());
							ShowTheme();
						break;
						case MENU_TYPES.LIKE_US:
							PalleteTitleVisiable = Visibility.Collapsed;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							SelectTheme(Menu.Themes.First());
							ShowTheme();
							break;
						case MENU_TYPES.LEGO:
							PalleteTitleVisiable = Visibility.Collapsed;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							SelectTheme(Menu.Themes.First());
							ShowTheme();
							break;
						case MENU_TYPES.F1:
							PalleteTitleVisiable = Visibility.Collapsed;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							SelectTheme(Menu.Themes.First());
							ShowTheme();
						break;
						case MENU_TYPES.SUPERMAN:
							PalleteTitleVisiable = Visibility.Collapsed;
							ThemeTitleVisiable = Visibility.Visible;
							StickerTitleVisiable = Visibility.Visible;
							LiveViewInfoTextVisiable = Visibility.Visible;
							SelectTheme(Menu.Themes.First());
							ShowTheme();
							break;
					}
				}
				// Raised last, after the session reset and the default selections, so the view
				// sees the new page with its state already in place.
				OnPropertyChanged(nameof(CurrentPage));
			}
		}
		/// <summary>
		/// Computed on each read from the QRBaseUrl app setting. For example, a print saved as
		/// Print\abc.jpg gives QRBaseUrl followed by abc. A null OrginalPrintImagePath makes
		/// Path.GetFileNameWithoutExtension return null, and the result is the base setting alone.
		/// </summary>
		public string QRUrl
		{
			// The upload sends the print under its file name without the extension.
			get { return System.Configuration.ConfigurationManager.AppSettings["QRBaseUrl"] + Path.GetFileNameWithoutExtension(OrginalPrintImagePath); }
		}
		/// <summary>
		/// Resolves to Resources\Images\General\qr_preview.png under the folder of the running
		/// assembly, not the working directory.
		/// </summary>
		public string QRPreview
		{
			get { return Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "qr_preview.png"); }
		}
		public DeviceModel Device
		{
			get { return _device; }
			set
			{
				_device = value;
				OnPropertyChanged(nameof(Device));
			}
		}
		public BarcodeModel Barcode
		{
			get { return _barcode; }
			set
			{
				_barcode = value;
				OnPropertyChanged(nameof(Barcode));
			}
		}
		public MenuModel Menu
		{
			get { return _menu; }
			set
			{
				_menu = value;
				OnPropertyChanged(nameof(Menu));
			}
		}
		public PaperModel Paper
		{
			get { return _paper; }
			set
			{
				_paper = value;
				OnPropertyChanged(nameof(Paper));
			}
		}
		public PaymentModel Payment
		{
			get { return _payment; }
			set
			{
				_payment = value;
				OnPropertyChanged(nameof(Payment));
			}
		}
		public CountryModel Source
		{
			get { return _source; }
			set
			{
				_source = value;
				OnPropertyChanged(nameof(Source));
			}
		}
		/// <summary>
		/// Besides storing the value, the setter drives the biometric page hints. BioMouseCursor1
		/// points at the destination choice, BioMouseCursor2 at the document choice, and the
		/// continue button, through BioContinueVisiable, controls BioMouseCursor3. With Source
		/// null, none of the branches run.
		/// </summary>
		public CountryModel Destination
		{
			get { return _destination; }
			set
			{
				_destination = value;
				if (Source != null && Destination != null && Document != null)
				{
					// Maps the destination code to the biometric guide image. BIO and CA share one
					// image, SCH28 and SCH another, NIST and IR a third. Any other code leaves
					// BioPng as it was.
					switch (Destination.DecupeCode)
					{
						case "BIO":
							BioPng = "/Resources/Images/General/bio-tr.png";
							break;

						case "SCH28":
						case "SCH":
							BioPng = "/Resources/Images/General/bio-sch.png";
							break;

						case "NIST":
						case "IR":
							BioPng = "/Resources/Images/General/bio-nist.png";
							break;

						case "CA":
							BioPng = "/Resources/Images/General/bio-tr.png";
							break;
					}
					// Setting this to Visible also makes BioMouseCursor3 visible through the
					// BioContinueVisiable setter.
					BioContinueVisiable = Visibility.Visible;
				}

				// Destination is chosen but the document is not, so the hint moves from the first
				// pointer to the second.
				if (Source != null && Destination != null && Document == null)
				{
					BioMouseCursor1 = Visibility.Hidden;
					BioMouseCursor2 = Visibility.Visible;
				}
				// Repeats the all-set case to hide both pointers once all three choices exist.
				// Continue stays visible.
				if (Source != null && Destination != null && Document != null)
				{

					BioMouseCursor1 = Visibility.Hidden;
					BioMouseCursor2 = Visibility.Hidden;
					BioContinueVisiable = Visibility.Visible;
				}
				OnPropertyChanged(nameof(Destination));
			}
		}
		/// <summary>
		/// Mirrors the Destination setter, so the order in which a customer picks destination and
		/// document makes no difference. Whichever setter completes the trio chooses BioPng and
		/// shows continue.
		/// </summary>
		public DocumentModel Document
		{
			get { return _document; }
			set
			{
				_document = value;
				if (Source != null && Destination != null && Document != null)
				{
					// Same code-to-image mapping as in Destination. An unlisted code keeps the
					// previous BioPng.
					switch (Destination.DecupeCode)
					{
						case "BIO":
							BioPng = "/Resources/Images/General/bio-tr.png";
							break;

						case "SCH28":
						case "SCH":
							BioPng = "/Resources/Images/General/bio-sch.png";
							break;

						case "NIST":
						case "IR":
							BioPng = "/Resources/Images/General/bio-nist.png";
							break;

						case "CA":
							BioPng = "/Resources/Images/General/bio-tr.png";
							break;
					}

					BioMouseCursor1 = Visibility.Hidden;
					BioMouseCursor2 = Visibility.Hidden;
					BioContinueVisiable = Visibility.Visible;
				}


				// Source alone is set, so the hint stays on the destination choice. If Source and
				// Document are set with no Destination, no branch runs and the pointers are left
				// unchanged.
				if (Source != null && Destination == null && Document == null)
				{
					BioMouseCursor1 = Visibility.Visible;
					BioMouseCursor2 = Visibility.Hidden;
				}


				// Repeats the all-set branch above with the same three assignments.
				if (Source != null && Destination != null && Document != null)
				{
					BioMouseCursor1 = Visibility.Hidden;
					BioMouseCursor2 = Visibility.Hidden;
					BioContinueVisiable = Visibility.Visible;
				}
				OnPropertyChanged(nameof(Document));
			}
		}
		/// <summary>
		/// Set by PaymentHandler from the card result and cleared by ClearCache and on any
		/// exception there.
		/// </summary>
		public bool PosPaymentSuccess
		{
			get { return _posPaymentSuccess; }
			set
			{
				_posPaymentSuccess = value;
				OnPropertyChanged(nameof(PosPaymentSuccess));
			}
		}
		public bool IsCameraPreviewTaken
		{
			get { return _isCameraPreviewTaken; }
			set
			{
				_isCameraPreviewTaken = value;
				OnPropertyChanged(nameof(IsCameraPreviewTaken));
			}
		}
		public string Logo
		{
			get { return _logo; }
			set
			{
				_logo = value;
				OnPropertyChanged(nameof(Logo));
			}
		}
		public bool FirstPosEndOfDayCompleted
		{
			get { return _firstPosEndOfDayCompleted; }
			set
			{
				_firstPosEndOfDayCompleted = value;
				OnPropertyChanged(nameof(FirstPosEndOfDayCompleted));
			}
		}
		public string PaparaPaymentId
		{
			get { return _paparaPaymentId; }
			set
			{
				_paparaPaymentId = value;
				OnPropertyChanged(nameof(PaparaPaymentId));
			}
		}
		public string BioSchema
		{
			get { return _bioSchema; }
			set
			{
				_bioSchema = value;
				OnPropertyChanged(nameof(BioSchema));
			}
		}
		public string PalleteUnderlineColor
		{
			get { return _palleteUnderlineColor; }
			set
			{
				_palleteUnderlineColor = value;
				OnPropertyChanged(nameof(PalleteUnderlineColor));
			}
		}
		public string ThemeUnderlineColor
		{
			get { return _themeUnderlineColor; }
			set
			{
				_themeUnderlineColor = value;
				OnPropertyChanged(nameof(ThemeUnderlineColor));
			}
		}
		public string StickerUnderlineColor
		{
			get { return _stickerUnderlineColor; }
			set
			{
				_stickerUnderlineColor = value;
				OnPropertyChanged(nameof(StickerUnderlineColor));
			}
		}
		public string PreviewAnimationImagePath
		{
			get { return _previewAnimationImagePath; }
			set
			{
				_previewAnimationImagePath = value;
				OnPropertyChanged(nameof(PreviewAnimationImagePath));
			}
		}
		public Visibility PreviewAnimationVisibility
		{
			get => _previewAnimationVisibility;
			set { _previewAnimationVisibility = value; OnPropertyChanged(nameof(PreviewAnimationVisibility)); }
		}
		/// <summary>
		/// Holds the time of the last menu-grid paging tap in SelectMenu.
		/// </summary>
		public DateTime MenuPageLastClick
		{
			get { return _menuPageLastClick; }
			set { _menuPageLastClick = value; OnPropertyChanged(nameof(MenuPageLastClick)); }
		}
		public string LiveViewInfoText
		{
			get { return _liveViewInfoText; }
			set { _liveViewInfoText = value; OnPropertyChanged(nameof(LiveViewInfoText)); }
		}
		public Visibility LiveViewInfoTextVisiable
		{
			get { return _liveViewInfoTextVisiable; }
			set { _liveViewInfoTextVisiable = value; OnPropertyChanged(nameof(LiveViewInfoTextVisiable)); }
		}
		public string BioPng
		{
			get { return _bioPng; }
			set { _bioPng = value; OnPropertyChanged(nameof(BioPng)); }
		}
		public string Fps
		{
			get { return _fps; }
			set { _fps = value;OnPropertyChanged(nameof(Fps)); }
		}
		public string CarouselTitle
		{
			get { return _carouselTitle; }
			set { _carouselTitle = value; OnPropertyChanged(nameof(CarouselTitle)); }
		}
		public Thickness PalleteThickness
		{
			get { return _palleteThickness; }
			set { _palleteThickness = value; OnPropertyChanged(nameof(PalleteThickness)); }
		}
		public Thickness ThemeThickness
		{
			get { return _themeThickness; }
			set { _themeThickness = value; OnPropertyChanged(nameof(ThemeThickness)); }
		}
		public Thickness StickerThickness
		{
			get { return _stickerThickness; }
			set { _stickerThickness = value; OnPropertyChanged(nameof(StickerThickness)); }
		}
		public bool CaptureButtonEnable
		{
			get { return _captureButtonEnable; }
			set
			{
				_captureButtonEnable = value;
				OnPropertyChanged(nameof(CaptureButtonEnable));
			}
		}
		/// <summary>
		/// Mirrors the flag into RemainTimeVisiable, so pausing the countdown around a popup also
		/// hides it, and resuming shows it again.
		/// </summary>
		public bool IsRemainTimeEnable
		{
			get { return _isRemainTimeEnable; }
			set
			{
				_isRemainTimeEnable = value;
				if (_isRemainTimeEnable)
					RemainTimeVisiable = Visibility.Visible;
				else
					RemainTimeVisiable = Visibility.Hidden;
				OnPropertyChanged(nameof(IsRemainTimeEnable));
			}
		}
		public double Paid
		{
			get { return _paid; }
			set
			{
				_paid = value;
				OnPropertyChanged(nameof(Paid));
			}
		}
		public double Remain
		{
			get { return _remain; }
			set
			{
				_remain = value;
				OnPropertyChanged(nameof(Remain));
			}
		}
		public double Discount
		{
			get { return _discount; }
			set
			{
				_discount = value;
				OnPropertyChanged(nameof(Discount));
			}
		}
		public int PrintCount
		{
			get { return _printCount; }
			set
			{
				_printCount = value;
				OnPropertyChanged(nameof(PrintCount));
			}
		}
		/// <summary>
		/// Also refreshes the counter text and hides it once the count is done. For example, 4
		/// gives "4/9" and stays visible, while 9 gives "9/9" and is collapsed.
		/// </summary>
		public int RemainCaptureCount
		{
			get { return _remainCaptureCount; }
			set
			{
				_remainCaptureCount = value;
				RemainCaptureCountText = _remainCaptureCount.ToString() + "/9";
				// The comparison uses nine because each capture run in TakePicture shoots nine
				// frames.
				if (_remainCaptureCount >= 9)
					RemainCaptureCountVisiable = Visibility.Collapsed;
				else
					RemainCaptureCountVisiable = Visibility.Visible;
				OnPropertyChanged(nameof(RemainCaptureCount));
			}
		}
		/// <summary>
		/// Any value other than 31 is stored and starts GeneratePreview on a worker task.
		/// ClearCache writes 31 as a reset: it is stored as 0 and no preview starts, since Menu is
		/// already null at that point.
		/// </summary>
		public double Brightness
		{
			get { return _brightness; }
			set
			{
				_brightness = value;
				if (_brightness == 31)
					_brightness = 0;
				else
					Task.Run(() => { GeneratePreview(); });
				OnPropertyChanged(nameof(Brightness));
			}
		}
		public string RemainCaptureCountText
		{
			get { return _remainCaptureCountText; }
			set
			{
				_remainCaptureCountText = value;
				OnPropertyChanged(nameof(RemainCaptureCountText));
			}
		}
		public Int32 BlurRadius
		{
			get { return _blurRadius; }
			set
			{
				_blurRadius = value;
				OnPropertyChanged(nameof(BlurRadius));
			}
		}
		/// <summary>
		/// Bound to the countdown shown before each shot. TakePicture drives it from 3 down to 0.
		/// </summary>
		public int RemainCaptureTime
		{
			get { return _remainCaptureTime; }
			set
			{
				_remainCaptureTime = value;
				OnPropertyChanged(nameof(RemainCaptureTime));
			}
		}
		/// <summary>
		/// Reset to 60 by page changes, cash notes and every shot, so the kiosk countdown does not
		/// expire in the middle of a payment or capture run.
		/// </summary>
		public int RemainTime
		{
			get { return _remainTime; }
			set
			{
				_remainTime = value;
				OnPropertyChanged(nameof(RemainTime));
			}
		}
		public WriteableBitmap LiveView
		{
			get { return _liveView; }
			set
			{
				_liveView = value;
				OnPropertyChanged(nameof(LiveView));
			}
		}
		public BitmapImage Preview
		{
			get { return _preview; }
			set
			{
				_preview = value;
				OnPropertyChanged(nameof(Preview));
			}
		}
		public BitmapImage PrintQR
		{
			get { return _printQR; }
			set
			{
				_printQR = value;
				OnPropertyChanged(nameof(PrintQR));
			}
		}
		public WriteableBitmap LiveViewTheme
		{
			get { return _liveViewTheme; }
			set
			{
				_liveViewTheme = value;
				OnPropertyChanged(nameof(LiveViewTheme));
			}
		}
		/// <summary>
		/// Set to a new Bitmap copy of the image each time a preview succeeds.
		/// </summary>
		public Bitmap PreviewPrintImage
		{
			get { return _previewPrintImage; }
			set
			{
				_previewPrintImage = value;
				OnPropertyChanged(nameof(PreviewPrintImage));
			}
		}
		/// <summary>
		/// Copy of the rendered print, taken so the image stays available on this view model after
		/// the preview is built.
		/// </summary>
		public Bitmap OrginalPrintImage
		{
			get { return _orginalPrintImage; }
			set
			{
				_orginalPrintImage = value;
				OnPropertyChanged(nameof(OrginalPrintImage));
			}
		}
		/// <summary>
		/// Given a new GUID file name under LocalAppData\SelfUI\Print each time a print is made.
		/// QRUrl and UploadImageAsync both read it.
		/// </summary>
		public string OrginalPrintImagePath
		{
			get { return _orginalPrintImagePath; }
			set
			{
				_orginalPrintImagePath = value;
				OnPropertyChanged(nameof(OrginalPrintImagePath));
			}
		}
		/// <summary>
		/// Also given a fresh GUID path whenever OrginalPrintImagePath is; nothing shown here
		/// writes a file to it.
		/// </summary>
		public string ShiftedPrintImagePath
		{
			get { return _shiftedPrintImagePath; }
			set
			{
				_shiftedPrintImagePath = value;
				OnPropertyChanged(nameof(ShiftedPrintImagePath));
			}
		}
		public Visibility HelloVisiable
		{
			get { return _helloVisiable; }
			set
			{
				_helloVisiable = value;
				OnPropertyChanged(nameof(HelloVisiable));
			}
		}
		public Visibility DiscountVisiable
		{
			get { return _discountVisiable; }
			set
			{
				_discountVisiable = value;
				OnPropertyChanged(nameof(DiscountVisiable));
			}
		}
		public Visibility PalleteTitleVisiable
		{
			get { return _palleteTitleVisiable; }
			set
			{
				_palleteTitleVisiable = value;
				OnPropertyChanged(nameof(PalleteTitleVisiable));
			}
		}
		public Visibility ThemeTitleVisiable
		{
			get { return _themeTitleVisiable; }
			set
			{
				_themeTitleVisiable = value;
				OnPropertyChanged(nameof(ThemeTitleVisiable));
			}
		}
		public Visibility StickerTitleVisiable
		{
			get { return _stickerTitleVisiable; }
			set
			{
				_stickerTitleVisiable = value;
				OnPropertyChanged(nameof(StickerTitleVisiable));
			}
		}
		public Visibility RemainCaptureCountVisiable
		{
			get { return _remainCaptureCountVisiable; }
			set
			{
				_remainCaptureCountVisiable = value;
				OnPropertyChanged(nameof(RemainCaptureCountVisiable));
			}
		}
		public Visibility PalleteVisiable
		{
			get { return _palleteVisiable; }
			set
			{
				_palleteVisiable = value;
				OnPropertyChanged(nameof(PalleteVisiable));
			}
		}
		public Visibility ThemeVisiable
		{
			get { return _themeVisiable; }
			set
			{
				_themeVisiable = value;
				OnPropertyChanged(nameof(ThemeVisiable));
			}
		}
		public Visibility StickerVisiable
		{
			get { return _stickerVisiable; }
			set
			{
				_stickerVisiable = value;
				OnPropertyChanged(nameof(StickerVisiable));
			}
		}
		/// <summary>
		/// Keeps BioMouseCursor3 in step with the continue button: visible together, hidden
		/// together.
		/// </summary>
		public Visibility BioContinueVisiable
		{
			get { return _bioContinueVisiable; }
			set
			{
				_bioContinueVisiable = value;
				if (_bioContinueVisiable == Visibility.Visible)
					BioMouseCursor3 = Visibility.Visible;
				else
					BioMouseCursor3 = Visibility.Hidden;
				OnPropertyChanged(nameof(BioContinueVisiable));
			}
		}
		public Visibility BioMouseCursor1
		{
			get { return _bioMouseCursor1; }
			set
			{
				_bioMouseCursor1 = value;
				OnPropertyChanged(nameof(BioMouseCursor1));
			}
		}
		public Visibility BioMouseCursor2
		{
			get { return _bioMouseCursor2; }
			set
			{
				_bioMouseCursor2 = value;
				OnPropertyChanged(nameof(BioMouseCursor2));
			}
		}
		public Visibility BioMouseCursor3
		{
			get { return _bioMouseCursor3; }
			set
			{
				_bioMouseCursor3 = value;
				OnPropertyChanged(nameof(BioMouseCursor3));
			}
		}
		public Visibility LiveViewVisiable
		{
			get { return _liveViewVisiable; }
			set
			{
				_liveViewVisiable = value;
				OnPropertyChanged(nameof(LiveViewVisiable));
			}
		}
		public Visibility CaptureTimeVisiable
		{
			get { return _captureTimeVisiable; }
			set
			{
				_captureTimeVisiable = value;
				OnPropertyChanged(nameof(CaptureTimeVisiable));
			}
		}
		public Visibility PrintVisiable
		{
			get { return _printVisiable; }
			set
			{
				_printVisiable = value;
				OnPropertyChanged(nameof(PrintVisiable));
			}
		}
		public Visibility RemainTimeVisiable
		{
			get { return _remainTimeVisiable; }
			set
			{
				_remainTimeVisiable = value;
				OnPropertyChanged(nameof(RemainTimeVisiable));
			}
		}
		public Visibility CarouselVisiable
		{
			get { return _carouselVisiable; }
			set
			{
				_carouselVisiable = value;
				OnPropertyChanged(nameof(CarouselVisiable));
			}
		}
		public Visibility VfsVisiable
		{
			get { return _vfsVisiable; }
			set
			{
				_vfsVisiable = value;
				OnPropertyChanged(nameof(VfsVisiable));
			}
		}
		/// <summary>
		/// Frames of the current capture run. The download and snapshot handlers add to it through
		/// the dispatcher. TakePicture, ClearCache and a MOMO theme change clear it, and
		/// SelectCaptured toggles IsSelected on its items.
		/// </summary>
		public ObservableCollection<CapturedModel> Captureds { get; set; } = new ObservableCollection<CapturedModel>();
		#endregion

		#region Commands
		public ICommand SelectCapturedCommand { get; set; }
		public ICommand AddPrintCountCommand { get; set; }
		public ICommand RemovePrintCountCommand { get; set; }
		public ICommand NextMenuPageCommand { get; set; }
		public ICommand PreviousMenuPageCommand { get; set; }
		public ICommand PreviousCinedatePageCommand { get; set; }
		public ICommand NextBiometricPageCommand { get; set; }
		public ICommand PreviousBiometricPageCommand { get; set; }
		public ICommand NextDiscountPageCommand { get; set; }
		public ICommand NextPaymentPageCommand { get; set; }
		public ICommand PreviousPaymentPageCommand { get; set; }
		public ICommand NextCashPageCommand { get; set; }
		public ICommand PreviousCashPageCommand { get; set; }
		public ICommand NextPosPageCommand { get; set; }
		public ICommand PreviousPosPageCommand { get; set; }
		public ICommand NextQRPageCommand { get; set; }
		public ICommand PreviousQRPageCommand { get; set; }
		public ICommand PreviousBarcodePageCommand { get; set; }
		public ICommand NextCameraPageCommand { get; set; }
		public ICommand PreviousCameraPageCommand { get; set; }
		public ICommand SelectLanguageCommand { get; set; }
		public ICommand SelectMenuCommand { get; set; }
		public ICommand SelectPaperCommand { get; set; }
		public ICommand SelectPaymentCommand { get; set; }
		public ICommand OpenSourcePopupCommand { get; set; }
		public ICommand OpenDestinationPopupCommand { get; set; }
		public ICommand OpenDocumentPopupCommand { get; set; }
		public ICommand ShowPalleteCommand { get; set; }
		public ICommand ShowThemeCommand { get; set; }
		public ICommand ShowStickerCommand { get; set; }
		public ICommand SelectPalleteCommand { get; set; }
		public ICommand SelectThemeCommand { get; set; }
		public ICommand SelectStickerCommand { get; set; }
		public ICommand TakePictureCommand { get; set; }
		public ICommand OpenCapturedPopupCommand { get; set; }
		#endregion

		#region Constructor
		/// <summary>
		/// Wires each command to its method through RelayCommand. Parameters are cast with as, so a
		/// parameter of the wrong type arrives as null. SelectMenu, SelectPaper, SelectPayment and
		/// SelectLanguage return early on null.
		/// </summary>
		public MainViewModel()
		{
			AddPrintCountCommand = new RelayCommand((param) => AddPrintCount());
			RemovePrintCountCommand = new RelayCommand((param) => RemovePrintCount());
			NextMenuPageCommand = new RelayCommand((param) => NextMenuPage());
			PreviousCinedatePageCommand = new RelayCommand((param) => PreviousCinedatePage());
			NextBiometricPageCommand = new RelayCommand((param) => NextBiometricPage());
			PreviousBiometricPageCommand = new RelayCommand((param) => PreviousBiometricPage());
			NextPaymentPageCommand = new RelayCommand((param) => NextPaymentPage());
			PreviousPaymentPageCommand = new RelayCommand((param) => PreviousPaymentPage());
			NextCashPageCommand = new RelayCommand((param) => NextCashPage());
			PreviousCashPageCommand = new RelayCommand((param) => PreviousCashPage());
			NextPosPageCommand = new RelayCommand((param) => NextPosPage());
			PreviousPosPageCommand = new RelayCommand((param) => PreviousPosPage());
			NextQRPageCommand = new RelayCommand((param) => NextQRPage());
			PreviousQRPageCommand = new RelayCommand((param) => PreviousQRPage());
			PreviousBarcodePageCommand = new RelayCommand((param) => PreviousBarcodePage());
			NextCameraPageCommand = new RelayCommand((param) => NextCameraPage());

			// The select commands take the tapped model from the view as their parameter. The
			// methods then look up the matching entry in the current menu rather than using the
			// tapped instance itself.
			SelectMenuCommand = new RelayCommand((param) => SelectMenu(param as MenuModel));
			SelectPaperCommand = new RelayCommand((param) => SelectPaper(param as PaperModel));
			SelectPaymentCommand = new RelayCommand((param) => SelectPayment(param as PaymentModel));
			SelectLanguageCommand = new RelayCommand((param) => SelectLanguage(param as LanguageModel));
			SelectCapturedCommand = new RelayCommand((param) => SelectCaptured(param as CapturedModel));

			OpenSourcePopupCommand = new RelayCommand((param) => OpenSourcePopup());
			OpenDestinationPopupCommand = new RelayCommand((param) => OpenDestinationPopup());
			OpenDocumentPopupCommand = new RelayCommand((param) => OpenDocumentPopup());
			ShowPalleteCommand = new RelayCommand((param) => ShowPallete());
			ShowThemeCommand = new RelayCommand((param) => ShowTheme());
			ShowStickerCommand = new RelayCommand((param) => ShowSticker());
			SelectPalleteCommand = new RelayCommand((param) => SelectPallete(param as PalleteModel));
			SelectThemeCommand = new RelayCommand((param) => SelectTheme(param as ThemeModel));
			SelectStickerCommand = new RelayCommand((param) => SelectSticker(param as StickerModel));

			TakePictureCommand = new RelayCommand((param) => TakePicture());
			OpenCapturedPopupCommand = new RelayCommand((param) => OpenCapturedPopup());
		}
		#endregion

		#region Methods
		#region Page Command Methods
		/// <summary>
		/// Adds one copy and recomputes the price, capped at five copies. For example, with
		/// DefaultPrice 50 and PrintCount 2, a tap gives 3 copies at 150; at 5 the count stays 5
		/// and the price stays 250.
		/// </summary>
		[LogAspect]
		void AddPrintCount()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				// The count is raised first and pulled back if over the cap, so at the limit
				// PrintCount raises two change notifications.
				PrintCount++;
				if (PrintCount > 5)
					PrintCount = 5;
				// The price is rebuilt from DefaultPrice rather than added to, so repeated taps
				// never drift. ClearCache restores every paper to DefaultPrice at the end of a
				// session.
				Paper.Price = Paper.DefaultPrice * PrintCount;
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in AddPrintCount: " + ex.Message);
			}
		}
		/// <summary>
		/// Removes one copy with a floor of one, then rebuilds the price the same way. For example,
		/// at 1 copy with DefaultPrice 50, a tap keeps 1 copy at 50.
		/// </summary>
		[LogAspect]
		void RemovePrintCount()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				PrintCount--;
				if (PrintCount < 1)
					PrintCount = 1;
				Paper.Price = Paper.DefaultPrice * PrintCount;
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in RemovePrintCount: " + ex.Message);
			}
		}
		/// <summary>
		/// Decides whether PASSPHOTO needs the biometric choice page from how many countries and
		/// documents the menu offers. A list with one entry is preselected, and the page is skipped
		/// only when both lists have one. Other menus go straight to payment. If either list is
		/// empty, no branch matches and the page does not change.
		/// </summary>
		[LogAspect]
		public void NextMenuPage()
		{
			try
			{
				if (Menu.Type == MENU_TYPES.PASSPHOTO)
				{
					// Both lists offer a choice, so both are cleared and the hint starts on the
					// destination pointer.
					if (Menu.Countries.Count > 1 && Menu.Documents.Count > 1)
					{
						#region DEFAULT
						Destination = null;
						Document = null;
						BioContinueVisiable = Visibility.Hidden;
						BioMouseCursor1 = Visibility.Visible;
						BioMouseCursor2 = Visibility.Hidden;
						#endregion
						CurrentPage = new BiometricPage();
					}
					else if (Menu.Countries.Count == 1 && Menu.Documents.Count == 1)
					{
						#region DEFAULT
						// Destination is assigned before Document, so when Source is already set,
						// the Document setter sees all three values and chooses BioPng.
						Destination = Menu.Countries.First();
						Document = Menu.Documents.First();
						#endregion
						CurrentPage = new PaymentPage();
					}
					else if (Menu.Countries.Count > 1 && Menu.Documents.Count == 1)
					{
						#region DEFAULT
						// Several countries but one document: the document is preset and the
						// customer only picks the destination.
						Destination = null;
						Document = Menu.Documents.First();
						BioContinueVisiable = Visibility.Hidden;
						BioMouseCursor1 = Visibility.Visible;
						BioMouseCursor2 = Visibility.Hidden;
						#endregion
						CurrentPage = new BiometricPage();
					}
					else if (Menu.Countries.Count == 1 && Menu.Documents.Count > 1)
					{
						#region DEFAULT
						// One country but several documents: the destination is preset and the
						// hint starts on the document pointer.
						Destination = Menu.Countries.First();
						Document = null;
						BioContinueVisiable = Visibility.Hidden;
						BioMouseCursor1 = Visibility.Hidden;
						BioMouseCursor2 = Visibility.Visible;
						#endregion
						CurrentPage = new BiometricPage();
					}
				}
				else
				{
					// Non-passport menus have no biometric step.
					CurrentPage = new PaymentPage();
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in NextMenuPage: " + ex.Message);
			}
		}
		/// <summary>
		/// Going back to MenuPage runs ClearCache through the CurrentPage setter, so the whole
		/// session is dropped.
		/// </summary>
		[LogAspect]
		void PreviousCinedatePage()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				CurrentPage = new MenuPage();
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in PreviousCinedatePage: " + ex.Message);
			}
		}
		/// <summary>
		/// Moves from the biometric choices to payment. It does not check that a destination and
		/// document were chosen, so the page is expected to reach this only through its continue
		/// button.
		/// </summary>
		[LogAspect]
		void NextBiometricPage()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				CurrentPage = new PaymentPage();
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in NextBiometricPage: " + ex.Message);
			}
		}
		[LogAspect]
		void PreviousBiometricPage()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				CurrentPage = new MenuPage();
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in PreviousBiometricPage: " + ex.Message);
			}
		}
		/// <summary>
		/// Resets the amounts for the selected payment type, then opens that type's page. POS and
		/// VPOS open only when DatabaseHandler.CheckInternet returns true; otherwise the customer
		/// stays on the payment page. FLASK and IRAQ open nothing here.
		/// </summary>
		[LogAspect]
		void NextPaymentPage()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				#region DEFAULT
				// Remain starts at the full paper price. OnStacked then lowers it with each note,
				// and the discount is taken off there.
				Paid = 0;
				Discount = 0;
				Remain = Paper.Price;
				#endregion
				switch (Payment.Type)
				{
					case PAYMENT_TYPES.CASH:
						CurrentPage = new CashPage();
						break;

					case PAYMENT_TYPES.POS:
						if (DatabaseHandler.CheckInternet())
							CurrentPage = new PosPage();
						break;
                    case PAYMENT_TYPES.VPOS:
                        if (DatabaseHandler.CheckInternet())
                            CurrentPage = new VirtualPosPage();
                        break;
                    case PAYMENT_TYPES.QR:
						CurrentPage = new QRPage();
						break;
					case PAYMENT_TYPES.FLASK:
					case PAYMENT_TYPES.IRAQ:
						break;
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in NextPaymentPage: " + ex.Message);
			}
		}
		/// <summary>
		/// Goes back to the biometric page exactly when NextMenuPage would have shown it: for
		/// PASSPHOTO with more than one country or more than one document.
		/// </summary>
		[LogAspect]
		void PreviousPaymentPage()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				if (Menu.Type == MENU_TYPES.PASSPHOTO)
				{
					// With one country and one document, NextMenuPage went straight to payment, so
					// going back skips the biometric page too.
					if (Menu.Countries.Count > 1 || Menu.Documents.Count > 1)
						CurrentPage = new BiometricPage();
					else
						CurrentPage = new MenuPage();
				}
				else
				{
					CurrentPage = new MenuPage();
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in PreviousPaymentPage: " + ex.Message);
			}
		}
		/// <summary>
		/// Runs once payment is complete. It marks an active barcode as used, opens the camera
		/// page, starts the camera and lights, and records menu usage, plus country usage for
		/// PASSPHOTO. NextPosPage, NextQRPage and NextBarcodePage repeat the same steps.
		/// </summary>
		[LogAspect]
		void NextCashPage()
		{
			try
			{
				// Only an active barcode, IsActive equal to 1, is marked as used. ClearCache
				// leaves an empty BarcodeModel here, so a customer without a barcode skips this
				// step.
				if (Barcode != null && Barcode.IsActive == 1)
					DatabaseHandler.UseBarcode(Barcode.Id);
				// Passport photos go to BiometricCameraPage with no preview yet, because
				// GeneratePreview's PASSPHOTO branch processes captured frames.
				if (Menu.Type == MENU_TYPES.PASSPHOTO)
					CurrentPage = new BiometricCameraPage();
				else
				{
					// The page is set before GeneratePreview, so the CameraPage setter's default
					// palette or theme is already chosen when the preview is built on this thread.
					CurrentPage = new CameraPage();
					GeneratePreview();
				}
				// Opening the session after the page change connects the camera, subscribes its
				// frame handlers, turns the lights on and starts live view.
				OpenSession();
				DatabaseHandler.AddMenuUsage(Device.Id, Menu.Name);
				// Country usage is recorded from Destination.CountryCode, so PASSPHOTO needs a
				// destination by this point.
				if (Menu.Type == MENU_TYPES.PASSPHOTO)
					DatabaseHandler.AddCountryUsage(Device.Id, Destination.CountryCode);
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in NextCashPage: " + ex.Message);
			}
		}
		/// <summary>
		/// Asks before cancelling a cash payment. The countdown is paused and the background
		/// blurred while the modal popup is open, and both are restored whatever the answer.
		/// </summary>
		[LogAspect]
		void PreviousCashPage()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				// Turning the countdown off before ShowDialog keeps the kiosk from timing out
				// while the blocking popup waits for the customer.
				IsRemainTimeEnable = false;
				BlurRadius = 10;
				CancelPaymentPopup popup = new CancelPaymentPopup(PAYMENT_TYPES.CASH);
				bool? result = popup.ShowDialog();
				IsRemainTimeEnable = true;
				BlurRadius = 0;
				// Only an explicit true from the dialog cancels. False or null leaves the customer
				// on the cash page with the money paid so far.
				if (result == true)
					CurrentPage = new MenuPage();
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in PreviousCashPage: " + ex.Message);
			}
		}
		/// <summary>
		/// Same steps as NextCashPage, reached from the card flow after a successful payment.
		/// </summary>
		[LogAspect]
		void NextPosPage()
		{
			try
			{
				if (Barcode != null && Barcode.IsActive == 1)
					DatabaseHandler.UseBarcode(Barcode.Id);
				if (Menu.Type == MENU_TYPES.PASSPHOTO)
					CurrentPage = new BiometricCameraPage();
				else
				{
					CurrentPage = new CameraPage();
					GeneratePreview();
				}
				OpenSession();
				DatabaseHandler.AddMenuUsage(Device.Id, Menu.Name);
				if (Menu.Type == MENU_TYPES.PASSPHOTO)
					DatabaseHandler.AddCountryUsage(Device.Id, Destination.CountryCode);
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in NextPosPage: " + ex.Message);
			}
		}
		/// <summary>
		/// Same confirm-to-cancel pattern as PreviousCashPage, with the POS type passed to the
		/// popup.
		/// </summary>
		[LogAspect]
		void PreviousPosPage()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				IsRemainTimeEnable = false;
				BlurRadius = 10;
				CancelPaymentPopup popup = new CancelPaymentPopup(PAYMENT_TYPES.POS);
				bool? result = popup.ShowDialog();
				IsRemainTimeEnable = true;
				BlurRadius = 0;
				if (result == true)
					CurrentPage = new MenuPage();
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in PreviousPosPage: " + ex.Message);
			}
		}
		/// <summary>
		/// Same completion steps as NextCashPage, for the QR payment page.
		/// </summary>
		[LogAspect]
		public void NextQRPage()
		{
			try
			{
				if (Barcode != null && Barcode.IsActive == 1)
					DatabaseHandler.UseBarcode(Barcode.Id);
				if (Menu.Type == MENU_TYPES.PASSPHOTO)
					CurrentPage = new BiometricCameraPage();
				else
				{
					CurrentPage = new CameraPage();
					GeneratePreview();
				}
				OpenSession();
				DatabaseHandler.AddMenuUsage(Device.Id, Menu.Name);
				if (Menu.Type == MENU_TYPES.PASSPHOTO)
					DatabaseHandler.AddCountryUsage(Device.Id, Destination.CountryCode);
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in NextQRPage: " + ex.Message);
			}
		}
		/// <summary>
		/// Same confirm-to-cancel pattern as PreviousCashPage, with the QR type passed to the
		/// popup.
		/// </summary>
		[LogAspect]
		void PreviousQRPage()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				IsRemainTimeEnable = false;
				BlurRadius = 10;
				CancelPaymentPopup popup = new CancelPaymentPopup(PAYMENT_TYPES.QR);
				bool? result = popup.ShowDialog();
				IsRemainTimeEnable = true;
				BlurRadius = 0;
				if (result == true)
					CurrentPage = new MenuPage();
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in PreviousQRPage: " + ex.Message);
			}
		}
		/// <summary>
		/// Same completion steps as NextCashPage. SelectMenu calls it directly for menus whose
		/// first paper is free, so no payment page appears.
		/// </summary>
		[LogAspect]
		void NextBarcodePage()
		{
			try
			{
				if (Barcode != null && Barcode.IsActive == 1)
					DatabaseHandler.UseBarcode(Barcode.Id);
				if (Menu.Type == MENU_TYPES.PASSPHOTO)
					CurrentPage = new BiometricCameraPage();
				else
				{
					CurrentPage = new CameraPage();
					GeneratePreview();
				}
				OpenSession();
				DatabaseHandler.AddMenuUsage(Device.Id, Menu.Name);
				if (Menu.Type == MENU_TYPES.PASSPHOTO)
					DatabaseHandler.AddCountryUsage(Device.Id, Destination.CountryCode);
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in NextBarcodePage: " + ex.Message);
			}
		}
		/// <summary>
		/// Drops the chosen payment and amounts, then returns to the menu, which clears the rest of
		/// the session.
		/// </summary>
		[LogAspect]
		void PreviousBarcodePage()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				Payment = null;
				Paid = 0;
				// Paper.Price is read before the page change, because the MenuPage setter calls
				// ClearCache, which sets Paper to null.
				Remain = Paper.Price;
				Discount = 0;
				CurrentPage = new MenuPage();
				LogHandler.Log("CurrentPage set to: " + CurrentPage.GetType().Name);
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in PreviousBarcodePage: " + ex.Message);
			}
		}
		/// <summary>
		/// Ends the camera flow by returning to MenuPage, which resets the session through the
		/// CurrentPage setter.
		/// </summary>
		[LogAspect]
		public void NextCameraPage()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				CurrentPage = new MenuPage();
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in NextCameraPage: " + ex.Message);
			}
		}
		#endregion

		#region Select Command Methods
		/// <summary>
		/// Handles a tap on the menu grid. Navigation tiles only page the grid. Any other tile
		/// selects the device's menu of the same type and its first paper. Then either a
		/// confirmation popup opens, or, when that paper is free, the flow jumps straight to the
		/// camera through NextBarcodePage.
		/// </summary>
		[LogAspect]
		public void SelectMenu(MenuModel? selectedMenu)
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				if (selectedMenu == null)
					return;

				// A forward navigation tile increases the page index with no upper check, and the
				// time is recorded in MenuPageLastClick.
				if (selectedMenu.IsNavigation && selectedMenu.IsFoward)
				{
					Device.CurrentMenuPageIndex++;
					MenuPageLastClick = DateTime.Now;
					return;
				}

				// A backward tile lowers the index only while it is above zero, so the grid never
				// pages below its first page.
				if (selectedMenu.IsNavigation && !selectedMenu.IsFoward && Device.CurrentMenuPageIndex > 0)
				{
					Device.CurrentMenuPageIndex--;
					MenuPageLastClick = DateTime.Now;
					return;
				}

				// The menu is looked up by Type in Device.Menus, so two menus of the same type
				// cannot both be picked; the first one always wins.
				Menu = Device.Menus.FirstOrDefault(f => f.Type == selectedMenu.Type);
				Paper = Menu.Papers.FirstOrDefault();
				DiscountVisiable = Menu.Discount ? Visibility.Visible : Visibility.Hidden;

				// A price above zero asks for confirmation in a modal popup with the background
				// blurred. A price of zero or less is treated as free.
				if (Paper.Price > 0)
				{
					BlurRadius = 10;
					AcceptMenuPopup popup = new AcceptMenuPopup();
					popup.ShowDialog();
					BlurRadius = 0;
				}
				else
					NextBarcodePage();
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in SelectMenu: " + ex.Message);
			}
		}
		/// <summary>
		/// Chooses a paper of the current menu by matching Count and moves to payment. If no paper
		/// has that Count, Paper becomes null.
		/// </summary>
		[LogAspect]
		void SelectPaper(PaperModel? selectedPaper)
		{
			try
			{
				if (selectedPaper == null)
					return;

				// The match uses Count, so papers of the same menu are expected to differ in
				// Count.
				Paper = Menu.Papers.FirstOrDefault(f => f.Count == selectedPaper.Count);
				CurrentPage = new PaymentPage();
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in SelectPaper: " + ex.Message);
			}
		}
		/// <summary>
		/// Takes the current menu's own payment entry of the tapped type, so its settings come from
		/// Menu.Payments, then lets NextPaymentPage open the matching page.
		/// </summary>
		[LogAspect]
		void SelectPayment(PaymentModel? selectedPayment)
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				if (selectedPayment == null)
					return;

				// If the menu has no payment of that type, Payment becomes null and
				// NextPaymentPage fails inside its own try block, which logs the error.
				Payment = Menu.Payments.FirstOrDefault(f => f.Type == selectedPayment.Type);
				NextPaymentPage();
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in SelectPayment: " + ex.Message);
			}
		}
		/// <summary>
		/// Stores the language on the device and switches the shared LanguageViewModel to its code,
		/// so every page using that view model changes language.
		/// </summary>
		[LogAspect]
		void SelectLanguage(LanguageModel? selectLanguage)
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				if (selectLanguage == null)
					return;

				Device.Language = selectLanguage;
				LanguageViewModel.Instance.CurrentLanguage = Device.Language.LanguageCode;
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in SelectLanguage: " + ex.Message);
			}
		}
		/// <summary>
		/// Toggles a captured frame in or out of the print while keeping the number selected within
		/// the menu's limit. For example, with POLACARD's limit of 2 and two frames already
		/// selected, tapping a third does nothing; tapping a selected one always clears it.
		/// </summary>
		[LogAspect]
		void SelectCaptured(CapturedModel? selectCaptured)
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				// The tapped item is matched by Path in Captureds, so a tap on a frame from a
				// cleared run is ignored.
				CapturedModel captured = Captureds.FirstOrDefault(f => f.Path == selectCaptured.Path);
				if (captured == null)
					return;

				Dictionary<MENU_TYPES, int> thresholds = GetThreasHolds();

				// Menu types missing from GetThreasHolds fall back to a limit of nine, the size of
				// a full capture run.
				if (!thresholds.TryGetValue(Menu.Type, out int maxCount))
				{
					maxCount = 9;
				}

				int selectedCount = Captureds.Count(f => f.IsSelected);
				// Deselecting is always allowed, even when the count is already at the limit.
				if (captured.IsSelected)
				{
					captured.IsSelected = false;
				}
				else
				{
					// At the limit, the tap returns before the preview is rebuilt, so nothing
					// changes on screen.
					if (selectedCount >= maxCount)
						return;
					else
						captured.IsSelected = true;
				}

				selectedCount = Captureds.Count(f => f.IsSelected);
				// Print is offered only when exactly the limit is selected. For example, with
				// PHOTOROLL's 6, five selected keeps Print hidden and the sixth shows it.
				PrintVisiable = selectedCount == maxCount ? Visibility.Visible : Visibility.Hidden;
				Task.Run(() => { GeneratePreview(); });
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in SelectCaptured: " + ex.Message);
			}
		}
		/// <summary>
		/// Opens the source country popup modally, with the background blurred and the countdown
		/// paused until it closes. OpenDestinationPopup and OpenDocumentPopup follow the same
		/// pattern.
		/// </summary>
		[LogAspect]
		void OpenSourcePopup()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				BlurRadius = 10;
				IsRemainTimeEnable = false;
				BiometricSourcePopup popup = new BiometricSourcePopup();
				popup.ShowDialog();
				BlurRadius = 0;
				IsRemainTimeEnable = true;
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in OpenSourcePopup: " + ex.Message);
			}
		}
		/// <summary>
		/// Same modal pattern as OpenSourcePopup, for the destination popup.
		/// </summary>
		[LogAspect]
		void OpenDestinationPopup()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				BlurRadius = 10;
				IsRemainTimeEnable = false;
				BiometricDestinationPopup popup = new BiometricDestinationPopup();
				popup.ShowDialog();
				BlurRadius = 0;
				IsRemainTimeEnable = true;
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in OpenDestinationPopup: " + ex.Message);
			}
		}
		/// <summary>
		/// Same modal pattern as OpenSourcePopup, for the document popup.
		/// </summary>
		[LogAspect]
		void OpenDocumentPopup()
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion

				BlurRadius = 10;
				IsRemainTimeEnable = false;
				BiometricDocumentPopup popup = new BiometricDocumentPopup();
				popup.ShowDialog();
				BlurRadius = 0;
				IsRemainTimeEnable = true;
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in OpenDocumentPopup: " + ex.Message);
			}
		}
		#endregion

		#region Socket Event Handlers
		/// <summary>
		/// Handles each cash note reported by the acceptor. The note is recorded first, then Paid
		/// and Remain are updated and the countdown restarts. For example, with price 100, discount
		/// 0 and notes of 50 and 50, Remain goes 50 then 0 and the session advances. A note of 120
		/// gives -20, which is clamped to 0.
		/// </summary>
		[LogAspect]
		public void OnStacked(object sender, double value)
		{
			try
			{
				#region SOCKET
				// The amount is stored as an int through Convert.ToInt32, which rounds to the
				// nearest whole number, half to even.
				DatabaseHandler.AddCash(Device.Id, Menu, Convert.ToInt32(value));
				#endregion

				Paid += value;
				// Remain is rebuilt from the totals each time rather than lowered by the note, so
				// the discount is always taken off exactly once.
				Remain = Paper.Price - Paid - Discount;
				RemainTime = 60;
				// A negative remainder means overpayment. It is shown as 0, and no change is
				// computed here.
				if (Remain < 0)
					Remain = 0;
				// It moves on once Remain, which counts the Discount, reaches 0.
				if (Remain <= 0)
				{
					// BeginInvoke queues NextCashPage on the UI dispatcher, so the page change and
					// camera start run on the UI thread whatever thread raised this callback.
					Application.Current.Dispatcher.BeginInvoke(() =>
					{
						NextCashPage();
					});
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log(ex.ToString());
			}
		}
		/// <summary>
		/// Marks the card device as connected. On the first connection of the run, it requests an
		/// end-of-day after a short pause. EndOfDayCompleted then disconnects.
		/// </summary>
		[LogAspect]
		public void Connected(object sender, EventArgs e)
		{
			try
			{
				HuginHandler.IsConnected = true;
				// The flag is set before EndOfDay is called, so a second connection during the
				// request does not start another one.
				if (!FirstPosEndOfDayCompleted)
				{
					FirstPosEndOfDayCompleted = true;
					// The 250 ms pause gives the new connection a moment before the end-of-day
					// request is sent.
					Thread.Sleep(250);
					HuginHandler.EndOfDay();
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log(ex.ToString());
			}
		}
		/// <summary>
		/// Closes the card device connection 250 ms after the end-of-day finishes, then logs it.
		/// </summary>
		[LogAspect]
		public void EndOfDayCompleted(object sender, EventArgs e)
		{
			try
			{
				Thread.Sleep(250);
				HuginHandler.Disconnect();
				LogHandler.Log(content: "End of day complated");
			}
			catch (Exception ex)
			{
				LogHandler.Log(ex.ToString());
			}
		}
		/// <summary>
		/// Card device errors are only logged. The payment page is not changed here.
		/// </summary>
		[LogAspect]
		public void ExceptionHandler(object sender, ExceptionModel e)
		{
			LogHandler.Log("Pos Exception occurred: " + e.Exception);
		}
		/// <summary>
		/// Handles the card terminal result. On success, the sale is recorded with its card
		/// details, and a confirmation popup is followed by NextPosPage on the UI thread. On
		/// failure, an abort popup is shown, but only if the customer is still on PosPage.
		/// </summary>
		[LogAspect]
		public void PaymentHandler(object sender, HuginPaymentResult e)
		{
			try
			{
				string resultText =
					$"PayResult: {e.PayResult}" + Environment.NewLine +
					$"Card: {e.Card}" + Environment.NewLine +
					$"TerminalId: {e.TerminalId}" + Environment.NewLine +
					$"BatchNo: {e.BatchNo}" + Environment.NewLine +
					$"StanNo: {e.StanNo}" + Environment.NewLine +
					$"AuthorizationCode: {e.AuthorizationCode}" + Environment.NewLine +
					$"Date: {e.Date}" + Environment.NewLine +
					$"Time: {e.Time}" + Environment.NewLine +
					$"ReferenceNo: {e.ReferanceNo}" + Environment.NewLine +
					$"MerchantId: {e.MerchantId}" + Environment.NewLine +
					$"AcquirerId: {e.AcquirerId}" + Environment.NewLine +
					$"PaymentType: {e.PaymentType}";

				// IsSuccess alone decides the path; the other result fields are used only for
				// recording.
				if (e.IsSuccess)
				{
					// The recorded amount is the price minus the discount, cut to an int. For
					// example, 99.9 is stored as 99.
					DatabaseHandler.AddCreditCard(Device.Id, Menu, (int)(Paper.Price - Discount), e.Card, e.TerminalId, e.BatchNo, e.AuthorizationCode, e.Date, e.Time, e.ReferanceNo, e.MerchantId, e.AcquirerId, e.PaymentType);
					PosPaymentSuccess = true;
					#region ACTIONS
					// The popup and page change are queued on the dispatcher because WPF windows
					// must be created on the UI thread. NextPosPage runs only after the popup
					// closes.
					Application.Current.Dispatcher.BeginInvoke(() =>
					{
						BlurRadius = 10;
						IsRemainTimeEnable = false;
						AcceptPaymentPopup popup = new AcceptPaymentPopup();
						popup.ShowDialog();
						BlurRadius = 0;
						IsRemainTimeEnable = true;
						NextPosPage();
					});
					#endregion
				}
				else
				{
					PosPaymentSuccess = false;
					#region ACTIONS
					// A failure that arrives after the customer has left PosPage shows no popup.
					if (CurrentPage is PosPage)
					{
						Application.Current.Dispatcher.BeginInvoke(() =>
						{
							BlurRadius = 10;
							IsRemainTimeEnable = false;
							AbortPaymentPopup popup = new AbortPaymentPopup();
							popup.ShowDialog();
							BlurRadius = 0;
							IsRemainTimeEnable = true;
						});
					}
					#endregion
				}
			}
			catch (Exception ex)
			{
				// Any exception while handling the result counts as a failed payment.
				PosPaymentSuccess = false;
				LogHandler.Log(ex.ToString());
			}
		}
		#endregion

		#region Show Command Methods
		/// <summary>
		/// Makes Palette the active tab. Each Show method sets the same nine properties, giving the
		/// active tab the pink underline and the -10 lift, and the others the dark underline and no
		/// margin.
		/// </summary>
		[LogAspect]
		void ShowPallete()
		{
			#region SOUND
			Player.Play(SOUND_TYPE.CLICK, "TR");
			#endregion

			#region DEFAULT
			PalleteUnderlineColor = "#F580C8";
			ThemeUnderlineColor = "#252627";
			StickerUnderlineColor = "#252627";
			PalleteVisiable = Visibility.Visible;
			ThemeVisiable = Visibility.Collapsed;
			StickerVisiable = Visibility.Collapsed;
			PalleteThickness = new Thickness(0, -10, 0, 0);
			ThemeThickness = new Thickness(0, 0, 0, 0);
			StickerThickness = new Thickness(0, 0, 0, 0);
			#endregion
		}
		/// <summary>
		/// Sets the overlay drawn over the live view from the selected theme. MOMO uses one overlay
		/// per shot, and MAGAZINE uses the theme's print image. Other menu types with a selected
		/// theme keep whatever overlay was set before, and with no theme selected the overlay is
		/// removed.
		/// </summary>
		[LogAspect]
		void ShowLiveViewTheme()
		{
			try
			{
				#region DEFAULT
				var selectedTheme = Menu.Themes.FirstOrDefault(f => f.IsSelected);
				// CameraPage entry clears all theme selections before choosing the first theme, so
				// a null here means no theme is chosen at all.
				if (selectedTheme != null)
				{
					// The overlay index is the number of frames already captured. For example,
					// after two shots LiveView[2] is shown, so a nine-shot run needs overlays 0 to
					// 8.
					if (Menu.Type == MENU_TYPES.MOMO)
					{
						using (var memory = new MemoryStream())
						{
							// The image is re-encoded as PNG into memory and decoded with OnLoad.
							// That way the WPF bitmap holds its own pixels and does not depend on
							// the stream after the using block.
							var myBitmap = new Bitmap(selectedTheme.LiveView[Captureds.Count]);
							myBitmap.Save(memory, ImageFormat.Png);
							memory.Seek(0, SeekOrigin.Begin);
							var bitmapFrame = BitmapFrame.Create(memory, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

							var writable = new WriteableBitmap(bitmapFrame);
							// Freezing lets the bitmap be read on the UI thread even though
							// TakePicture calls this method from a worker task.
							writable.Freeze();

							LiveViewTheme = writable;
						}
					}
					else if (Menu.Type == MENU_TYPES.MAGAZINE)
					{
						// MAGAZINE shows the finished page layout over the camera image as its
						// overlay.
						using (var memory = new MemoryStream())
						{
							var myBitmap = new Bitmap(selectedTheme.Print);
							myBitmap.Save(memory, ImageFormat.Png);
							memory.Seek(0, SeekOrigin.Begin);
							var bitmapFrame = BitmapFrame.Create(memory, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

							var writable = new WriteableBitmap(bitmapFrame);
							writable.Freeze();

							LiveViewTheme = writable;
						}
					}
				}
				else
				{
					// Clears any earlier overlay when no theme is selected.
					LiveViewTheme = null;
				}
				#endregion
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in SelectPallete: " + ex.Message);
			}
		}
		/// <summary>
		/// Makes Theme the active tab with the same nine properties as ShowPallete.
		/// </summary>
		[LogAspect]
		void ShowTheme()
		{
			#region SOUND
			Player.Play(SOUND_TYPE.CLICK, "TR");
			#endregion

			#region DEFAULT
			PalleteUnderlineColor = "#252627";
			ThemeUnderlineColor = "#F580C8";
			StickerUnderlineColor = "#252627";
			PalleteVisiable = Visibility.Collapsed;
			ThemeVisiable = Visibility.Visible;
			StickerVisiable = Visibility.Collapsed;
			PalleteThickness = new Thickness(0, 0, 0, 0);
			ThemeThickness = new Thickness(0, -10, 0, 0);
			StickerThickness = new Thickness(0, 0, 0, 0);
			#endregion
		}
		/// <summary>
		/// Makes Sticker the active tab with the same nine properties as ShowPallete.
		/// </summary>
		[LogAspect]
		void ShowSticker()
		{
			#region SOUND
			Player.Play(SOUND_TYPE.CLICK, "TR");
			#endregion

			#region DEFAULT
			PalleteUnderlineColor = "#252627";
			ThemeUnderlineColor = "#252627";
			StickerUnderlineColor = "#F580C8";
			PalleteVisiable = Visibility.Collapsed;
			ThemeVisiable = Visibility.Collapsed;
			StickerVisiable = Visibility.Visible;
			PalleteThickness = new Thickness(0, 0, 0, 0);
			ThemeThickness = new Thickness(0, 0, 0, 0);
			StickerThickness = new Thickness(0, -10, 0, 0);
			#endregion
		}
		#endregion

		#region Select And Preview Methods
		/// <summary>
		/// Palette choice is single-select. Every palette is cleared, then the one with the same
		/// Background is marked and the preview is rebuilt on a worker task. Tapping the current
		/// palette selects it again rather than clearing it.
		/// </summary>
		[LogAspect]
		void SelectPallete(PalleteModel? selectedPalette)
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion
				// Everything is cleared before the match, so if no palette matches, none stays
				// selected and the preview is not rebuilt.
				foreach (PalleteModel f in Menu.Pallets)
						f.IsSelected = false;
				// Palettes are matched by Background, so two palettes with the same background
				// behave as one.
				PalleteModel palette = Menu.Pallets.FirstOrDefault(f => f.Background == selectedPalette.Background);
				if (palette != null)
				{
					palette.IsSelected = true;
					Task.Run(() => { GeneratePreview(); });
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in SelectPallete: " + ex.Message);
			}
		}
		/// <summary>
		/// Theme choice is single-select, matched by Preview. Tapping the selected theme clears it
		/// only for menu types outside the list below, so those listed always keep one theme. The
		/// preview is rebuilt on a worker task in every case.
		/// </summary>
		[LogAspect]
		void SelectTheme(ThemeModel? selectedTheme)
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion
				// Finds whether the tapped theme is already the selected one, so the tap can act
				// as a toggle.
				ThemeModel alreadySelected = Menu.Themes.FirstOrDefault(f => f.Preview == selectedTheme.Preview && f.IsSelected);
				if (alreadySelected != null)
				{
					// For these types a theme is part of the layout, so tapping the selected one
					// leaves it selected.
					if (Menu.Type != MENU_TYPES.MAGAZINE &&
						Menu.Type != MENU_TYPES.LEGO &&
						Menu.Type != MENU_TYPES.LIKE_US &&
						Menu.Type != MENU_TYPES.OSCAR &&
						Menu.Type != MENU_TYPES.HEIDI &&
						Menu.Type != MENU_TYPES.BURGER_KING &&
						Menu.Type != MENU_TYPES.MOMO &&
						Menu.Type != MENU_TYPES.MINECRAFT &&
						Menu.Type != MENU_TYPES.CARIBOU_STYLE &&
						Menu.Type != MENU_TYPES.MAGIC_MOTHER &&
						Menu.Type != MENU_TYPES.F1 &&
						Menu.Type != MENU_TYPES.SUPERMAN)
						alreadySelected.IsSelected = false;
				}
				else
				{
					// Selecting another theme clears the previous one first, so at most one theme
					// is selected.
					foreach (ThemeModel f in Menu.Themes)
						f.IsSelected = false;
					ThemeModel theme = Menu.Themes.FirstOrDefault(f => f.Preview == selectedTheme.Preview);
					if (theme != null)
					{
						theme.IsSelected = true;
						// For MOMO the overlays depend on the shot count, so a new theme throws
						// away frames already taken and hides Print until a new run.
						if (Menu.Type == MENU_TYPES.MOMO)
						{
							if (Captureds.Count > 0)
							{
								PrintVisiable = Visibility.Hidden;
								Captureds.Clear();
							}
						}
						ShowLiveViewTheme();
					}
				}
				// Also runs when the tap changed nothing, which refreshes the preview with the
				// current state.
				Task.Run(() => { GeneratePreview(); });
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in SelectTheme: " + ex.Message);
			}
		}
		/// <summary>
		/// Toggles a sticker, with a per-type cap on how many can be selected. A tapped selected
		/// sticker is always cleared. A new one is refused once the count reaches the cap for the
		/// menu type. Types not named in the check, such as HEIDI, have no cap.
		/// </summary>
		[LogAspect]
		void SelectSticker(StickerModel? selectedSticker)
		{
			try
			{
				#region SOUND
				Player.Play(SOUND_TYPE.CLICK, "TR");
				#endregion
				// Stickers are matched by their Sticker value, so a tap on a selected sticker
				// clears it instead of adding a duplicate.
				StickerModel alreadySelected = Menu.Stickers.FirstOrDefault(f => f.Sticker == selectedSticker.Sticker && f.IsSelected == true);
				if (alreadySelected != null)
					alreadySelected.IsSelected = false;
				else
				{
					// The count is taken before adding, so a cap of N blocks the N+1th pick.
					int count = Menu.Stickers.Count(s => s.IsSelected);
					// Each clause is true unless the menu is that type and the count has reached
					// its cap. For example, POLACARD with 2 selected makes its clause false, the
					// whole test fails, and the tap returns without rebuilding the preview.
					if (!((count < 3 || Menu.Type != MENU_TYPES.PHOTOROLL) &&
						(count < 3 || Menu.Type != MENU_TYPES.CHILDREN) &&
						(count < 4 || Menu.Type != MENU_TYPES.FOURCUT) &&
						(count < 2 || Menu.Type != MENU_TYPES.POLACARD) &&
						(count < 3 || Menu.Type != MENU_TYPES.MOMO) &&
						(count < 3 || Menu.Type != MENU_TYPES.MINECRAFT) &&
						(count < 3 || Menu.Type != MENU_TYPES.CINEDATE) &&
						(count < 3 || Menu.Type != MENU_TYPES.RETROFILM) &&
						(count < 3 || Menu.Type != MENU_TYPES.LOVECARD) &&
						(count < 4 || Menu.Type != MENU_TYPES.POSTCARD) &&
						(count < 2 || Menu.Type != MENU_TYPES.BOOKMARK) &&
						(count < 2 || Menu.Type != MENU_TYPES.MAGAZINE) &&
						(count < 3 || Menu.Type != MENU_TYPES.OSCAR) &&
						(count < 3 || Menu.Type != MENU_TYPES.F1) &&
						(count < 3 || Menu.Type != MENU_TYPES.SUPERMAN) &&
						(count < 3 || Menu.Type != MENU_TYPES.LEGO) &&
						(count < 3 || Menu.Type != MENU_TYPES.BURGER_KING) &&
						(count < 3 || Menu.Type != MENU_TYPES.LIKE_US) &&
						(count < 3 || Menu.Type != MENU_TYPES.MAGIC_MOTHER) &&
						(count < 2 || Menu.Type != MENU_TYPES.CARIBOU_STYLE) &&
						(count < 3 || Menu.Type != MENU_TYPES.PHOTODATE)))
					{
						return;
					}
					// The new sticker is looked up in the menu's own list, so a tapped item from
					// elsewhere with the same Sticker value still marks the menu's entry.
					StickerModel sticker = Menu.Stickers.FirstOrDefault(f => f.Sticker == selectedSticker.Sticker);
					if (sticker != null)
						sticker.IsSelected = true;
				}
				Task.Run(() => { GeneratePreview(); });
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in SelectSticker: " + ex.Message);
			}
		}
		#endregion

		#region Camera Methods
		/// <summary>
		/// Connects the configured camera, subscribes its frame and capture events, waits 250 ms,
		/// then turns on the lights and starts live view. A failed connect is logged with the
		/// telegram flag and returns false before the lights or live view are touched.
		/// </summary>
		[LogAspect]
		public bool OpenSession()
		{
			// Only CANON and LOGITECH are handled. Another camera type skips straight to the
			// lights and live view.
			switch (Device.Camera.Type)
			{
				case CAMERA_TYPES.CANON:
					CameraHandlerResult result = CanonCameraHandler.Instance.Connect();
					if (!result.Success)
					{
						LogHandler.Log(result.Message ?? "", telegram: true);
						return false;
					}
					// These handlers are added on every call. CloseSession removes them, so each
					// OpenSession needs a matching CloseSession to avoid handling each frame
					// twice.
					CanonCameraHandler.Instance.MainCamera.DownloadReady += MainCamera_DownloadReady;
					CanonCameraHandler.Instance.MainCamera.LiveViewUpdated += MainCamera_LiveViewUpdated;
					CanonCameraHandler.Instance.MainCamera.StateChanged += MainCamera_StateChanged;
					// Blocks the calling thread for 250 ms after subscribing, before live view is
					// started.
					System.Threading.Tasks.Task.Delay(250).Wait();
					break;
				case CAMERA_TYPES.LOGITECH:
					CameraHandlerResult logitech_result = LogitechCameraHandler.Instance.Connect();
					if (!logitech_result.Success)
					{
						LogHandler.Log(logitech_result.Message ?? "", telegram: true);
						return false;
					}
					LogitechCameraHandler.Instance.OnFrameReceived += Instance_OnFrameReceived;
					LogitechCameraHandler.Instance.OnSnapshot += Instance_OnSnapshot;
					LogitechCameraHandler.Instance.OnFpsUpdated += Instance_OnFpsUpdated;
					System.Threading.Tasks.Task.Delay(250).Wait();
					break;
			}
			// Lights go on before live view starts, so the first frames are already lit.
			OpenLight();
			StartLiveView();
			return true;
		}
		/// <summary>
		/// Sends the device's stored exposure and image settings to the camera in one call. A
		/// failure is logged with the telegram flag and not retried.
		/// </summary>
		[LogAspect]
		public void Settings()
		{
			// Only the Canon camera takes the device's camera settings.
			if (Device.Camera.Type == CAMERA_TYPES.CANON)
			{
				CameraHandlerResult result = CanonCameraHandler.Instance.Settings(Device.Camera.AEMode, Device.Camera.AvFNumber, Device.Camera.IsoMode, Device.Camera.WhiteBalanceMode, Device.Camera.ExposureCompMode, Device.Camera.ImageQualityMode, Device.Camera.PictureStyleMode);
				if (!result.Success)
					LogHandler.Log(result.Message ?? "", telegram: true);
			}
		}
		/// <summary>
		/// Shuts down in the reverse order of OpenSession: live view off, lights off, then events
		/// removed and the camera disconnected. The waits block the calling thread for 1.25 s in
		/// total.
		/// </summary>
		[LogAspect]
		public void CloseSession()
		{
			// Waits 250 ms before live view is stopped.
			System.Threading.Tasks.Task.Delay(250).Wait();
			StopLiveView();
			CloseLight();
			// Waits a further second after the lights go off, before the camera is disconnected.
			System.Threading.Tasks.Task.Delay(1000).Wait();

			// Handlers are removed before Disconnect, so no frame or download arrives during the
			// disconnect. A failed disconnect is logged and the method returns.
			switch (Device.Camera.Type)
			{
				case CAMERA_TYPES.CANON:
					CanonCameraHandler.Instance.MainCamera.DownloadReady -= MainCamera_DownloadReady;
					CanonCameraHandler.Instance.MainCamera.LiveViewUpdated -= MainCamera_LiveViewUpdated;
					CanonCameraHandler.Instance.MainCamera.StateChanged -= MainCamera_StateChanged;
					CameraHandlerResult result = CanonCameraHandler.Instance.Disconnect();
					if (!result.Success)
					{
						LogHandler.Log(result.Message ?? "");
						return;
					}
					break;
				case CAMERA_TYPES.LOGITECH:
					LogitechCameraHandler.Instance.OnFrameReceived -= Instance_OnFrameReceived;
					LogitechCameraHandler.Instance.OnSnapshot -= Instance_OnSnapshot;
					LogitechCameraHandler.Instance.OnFpsUpdated -= Instance_OnFpsUpdated;
					CameraHandlerResult logitech_result = LogitechCameraHandler.Instance.Disconnect();
					if (!logitech_result.Success)
					{
						LogHandler.Log(logitech_result.Message ?? "");
						return;
					}
					break;
			}
		}
		/// <summary>
		/// Starts the live feed and then enables the capture button. A failed start is logged and
		/// returns early, so the button stays as it was.
		/// </summary>
		[LogAspect]
		public void StartLiveView()
		{
			switch (Device.Camera.Type)
			{
				case CAMERA_TYPES.CANON:
					// For CANON, a missing or closed session is opened first, so live view can be
					// started on its own.
					if (CanonCameraHandler.Instance.MainCamera == null || !CanonCameraHandler.Instance.MainCamera.SessionOpen)
						OpenSession();
					CameraHandlerResult result = CanonCameraHandler.Instance.StartLiveView();
					// A failure returns here, before the capture button is enabled.
					if (!result.Success)
					{
						LogHandler.Log(result.Message ?? "");
						return;
					}
					break;
				case CAMERA_TYPES.LOGITECH:
					CameraHandlerResult logitech_result = LogitechCameraHandler.Instance.StartLiveView();
					if (!logitech_result.Success)
					{
						LogHandler.Log(logitech_result.Message ?? "");
						return;
					}
					break;
			}
			// Reached only when live view started, or when the camera type has no case above.
			CaptureButtonEnable = true;
		}
		/// <summary>
		/// Only CANON stops its feed here. For it, the last frame is cleared and capture is
		/// disabled; other camera types are left running. A failed stop is logged and nothing else
		/// changes.
		/// </summary>
		[LogAspect]
		public void StopLiveView()
		{
			// A failed CANON stop returns before LiveView and the button are touched.
			switch (Device.Camera.Type)
			{
				case CAMERA_TYPES.CANON:
					CameraHandlerResult result = CanonCameraHandler.Instance.StopLiveView();
					if (!result.Success)
					{
						LogHandler.Log(result.Message ?? "");
						return;
					}
					LiveView = null;
					CaptureButtonEnable = false;
					break;
			}
		}
		/// <summary>
		/// Starts a nine-shot capture run on a worker task. Before each shot, the countdown shows
		/// 3, 2, 1 at 700 ms steps, about 2.1 s, then the camera fires and the run pauses one
		/// second. Frames are not added here: MainCamera_DownloadReady or Instance_OnSnapshot add
		/// them, and the ninth opens CapturedPopup.
		/// </summary>
		[LogAspect]
		public void TakePicture()
		{
			switch (Device.Camera.Type)
			{
				case CAMERA_TYPES.CANON:

					#region SOUND
					Player.Play(SOUND_TYPE.CAMERA, "TR");
					#endregion
					LiveViewInfoText = LanguageViewModel.Instance.Translate("LookAtCamera");
					LiveViewVisiable = Visibility.Visible;
					CaptureTimeVisiable = Visibility.Visible;
					PrintVisiable = Visibility.Hidden;
					// Each run starts from an empty set of frames, so a retake discards every
					// earlier frame and selection.
					Captureds.Clear();
					RemainCaptureCount = 0;
					LiveView = null;
					CaptureButtonEnable = false;
					// The run is on a worker task, so the blocking delays do not freeze the UI
					// thread while it waits.
					Task.Run(() =>
					{
						// The loop runs nine times, once for each frame a full run needs.
						for (int i = 9, j = 0; i > 0; i--, j++)
						{
							// The session countdown is reset before every shot so it cannot expire
							// during the run.
							RemainTime = 60;
							// Three ticks of 700 ms, with the counter shown on screen as it falls
							// to zero.
							RemainCaptureTime = 3;
							while (RemainCaptureTime >= 1)
							{
								Task.Delay(700).Wait();
								RemainCaptureTime--;
							}
							// For CANON the counter is hidden just before the shutter fires, and
							// shown again after the one-second pause.
							CaptureTimeVisiable = Visibility.Hidden;
							// A session dropped during the run is reopened before the shot, so the
							// remaining frames can still be taken.
							if (CanonCameraHandler.Instance.MainCamera == null || !CanonCameraHandler.Instance.MainCamera.SessionOpen)
								OpenSession();
							CameraHandlerResult result = CanonCameraHandler.Instance.TakePhoto();
							// A failed shot is logged and ends the run. The frames taken so far
							// stay in Captureds.
							if (!result.Success)
							{
								LogHandler.Log(result.Message ?? "");
								return;
							}
							// The one-second pause gives the camera time between shots.
							Task.Delay(1000).Wait();
							CaptureTimeVisiable = Visibility.Visible;
						}
						// After the ninth shot, the countdown is set back to 3 and hidden for the
						// next run.
						RemainCaptureTime = 3;
						LiveViewVisiable = Visibility.Visible;
						CaptureTimeVisiable = Visibility.Hidden;
					});
					break;
				// The LOGITECH run differs in three ways: the theme overlay is refreshed before
				// each shot, the shutter sound is played here, and the counter is hidden only
				// after the snapshot call returns.
				case CAMERA_TYPES.LOGITECH:

					#region SOUND
					Player.Play(SOUND_TYPE.CAMERA, "TR");
					#endregion
					LiveViewInfoText = LanguageViewModel.Instance.Translate("LookAtCamera");
					RemainTime = 60;
					LiveViewVisiable = Visibility.Visible;
					CaptureTimeVisiable = Visibility.Visible;
					PrintVisiable = Visibility.Hidden;
					Captureds.Clear();
					RemainCaptureCount = 0;
					CaptureButtonEnable = false;

					// Runs on a worker task like the CANON branch, so the waits stay off the UI
					// thread.
					Task.Run(() =>
					{
						for (int i = 9, j = 0; i > 0; i--, j++)
						{
							// Refreshing the overlay before each shot lets MOMO show the overlay
							// that matches the next frame index.
							ShowLiveViewTheme();
							RemainTime = 60;
							RemainCaptureTime = 3;
							while (RemainCaptureTime >= 1)
							{
								Task.Delay(700).Wait();
								RemainCaptureTime--;
							}
							// The shutter sound is played just before the LOGITECH snapshot call.
							Player.Play(SOUND_TYPE.SHUTTER, "TR");
							CameraHandlerResult result = LogitechCameraHandler.Instance.TakePhoto();
							if (!result.Success)
							{
								LogHandler.Log(result.Message ?? "");
								return;
							}
							CaptureTimeVisiable = Visibility.Hidden;
							Task.Delay(1000).Wait();
							CaptureTimeVisiable = Visibility.Visible;
						}
						RemainCaptureTime = 3;
						LiveViewVisiable = Visibility.Visible;
						CaptureTimeVisiable = Visibility.Hidden;
					});
					break;
			}
		}
		/// <summary>
		/// Shows the captured-frames popup modally, with the background blurred and the countdown
		/// paused until it closes.
		/// </summary>
		[LogAspect]
		public void OpenCapturedPopup()
		{
			BlurRadius = 10;
			IsRemainTimeEnable = false;
			CapturedPopup popup = new CapturedPopup();
			popup.ShowDialog();
			BlurRadius = 0;
			IsRemainTimeEnable = true;
		}
		#endregion

		#region Canon Camera Event Handlers
		/// <summary>
		/// When the camera reports shutdown, the session is closed, so the handlers are removed and
		/// the lights turned off.
		/// </summary>
		private void MainCamera_StateChanged(Camera sender, StateEventID eventID, int parameter)
		{
			if (eventID == StateEventID.Shutdown)
			{
				CloseSession();
			}
		}
		/// <summary>
		/// Turns each live-view frame into a display bitmap. The frame is decoded, turned 90
		/// degrees, mirrored left to right and frozen so the UI thread can show it.
		/// </summary>
		private void MainCamera_LiveViewUpdated(Camera sender, Stream img)
		{
			try
			{
				// Rewinds the stream so decoding starts from the first byte of the frame.
				img.Position = 0;
				using (WrapStream s = new WrapStream(img))
				{
					var frame = BitmapFrame.Create(s, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
					// The transforms are applied in the order added: first the 90-degree turn,
					// then the horizontal flip.
					var rotateTransform = new RotateTransform(90);
					var flipTransform = new ScaleTransform(-1, 1);
					var transformGroup = new TransformGroup();
					transformGroup.Children.Add(rotateTransform);
					transformGroup.Children.Add(flipTransform);
					var transformedBitmap = new TransformedBitmap(frame, transformGroup);
					var writableBitmap = new WriteableBitmap(transformedBitmap);
					// Freezing makes the bitmap readable from the UI thread, since this handler is
					// raised by the camera event and not by WPF.
					writableBitmap.Freeze();
					LiveView = writableBitmap;
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred while MainCamera_LiveViewUpdated: " + ex.Message);
			}
			finally
			{
				// A full garbage collection runs after every frame, whether decoding succeeded or
				// failed.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}
		#endregion

		#region Logitech Camera Event Handlers
		/// <summary>
		/// Turns each webcam frame into a display bitmap. The frame is encoded as JPEG into memory,
		/// decoded with OnLoad, mirrored left to right and frozen. A null frame is ignored.
		/// </summary>
		private void Instance_OnFrameReceived(Bitmap frame)
		{
			try
			{
				if (frame == null) return;
				using (MemoryStream memory = new MemoryStream())
				{
					// The GDI+ bitmap is encoded and decoded again because WPF cannot show a
					// System.Drawing.Bitmap directly.
					frame.Save(memory, ImageFormat.Jpeg);
					memory.Seek(0, SeekOrigin.Begin);
					BitmapFrame bitmapFrame = BitmapFrame.Create(memory, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
					TransformedBitmap transformedBitmap = new TransformedBitmap(bitmapFrame, new ScaleTransform(-1, 1));
					WriteableBitmap writable = new WriteableBitmap(transformedBitmap);
					writable.Freeze();
					LiveView = writable;
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("An error occurred in Instance_OnFrameReceived: " + ex.Message);
			}
		}
		/// <summary>
		/// Saves each webcam snapshot and adds it to Captureds. The image is mirrored, sharpened
		/// with a Gaussian filter and written as a JPEG. The first snapshot of the run is also
		/// uploaded as a device preview. The popup opens after the ninth frame, as in
		/// MainCamera_DownloadReady.
		/// </summary>
		[LogAspect]
		private void Instance_OnSnapshot(Bitmap frame)
		{
			try
			{
				string localFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
				string capturedsFolder = Path.Combine(localFolder, "SelfUI", "Captureds");
				if (!Directory.Exists(capturedsFolder))
					Directory.CreateDirectory(capturedsFolder);
				// Names are timestamps to the second, for example photo_20240131120503.jpg for
				// 12:05:03, so two snapshots in the same second get the same name.
				string fileName = Path.Combine(capturedsFolder, String.Format("photo_{0:yyyyMMddHHmmss}.jpg", DateTime.Now));
				using (Bitmap image = new Bitmap(frame))
				{
					// The saved photo is mirrored like the live view, so the photo matches what
					// the customer saw.
					image.RotateFlip(RotateFlipType.RotateNoneFlipX);
					GaussianSharpen filter = new GaussianSharpen();
					filter.ApplyInPlace(image);
					image.Save(fileName, ImageFormat.Jpeg);
					// The preview copy is taken from the original frame, so it is mirrored but not
					// sharpened, and it is named after the device.
					if (!IsCameraPreviewTaken)
					{
						string filePath = Path.Combine(capturedsFolder, $"{Device.DeviceName}.jpg");
						using (Bitmap previewImage = new Bitmap(frame))
						{
							previewImage.RotateFlip(RotateFlipType.RotateNoneFlipX);
							previewImage.Save(filePath, ImageFormat.Jpeg);
						}
						// The upload is started without being awaited, so the snapshot is handled
						// while it runs. Its errors appear only in the log.
						UploadCameraPreview(filePath);
						IsCameraPreviewTaken = true;
					}
				}
				// The animation fields are set before the event is raised, so a handler reads the
				// new file path.
				PreviewAnimationImagePath = fileName;
				PreviewAnimationVisibility = Visibility.Visible;
				PreviewAnimationRequested?.Invoke();

				// Captureds is bound to the view, so it is only changed through the dispatcher.
				// Invoke waits until the item is added before this handler returns.
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					Captureds.Add(new SelfUI.Models.CapturedModel() { IsPreview = false, IsSelected = false, Path = fileName });
					RemainCaptureCount++;
					// The ninth frame ends the run: capture is enabled again, the text asks for a
					// choice, and CapturedPopup opens modally with the countdown paused.
					if (Captureds.Count >= 9)
					{
						CaptureButtonEnable = true;
						LiveViewInfoText = LanguageViewModel.Instance.Translate("MakeYourSelections");
						BlurRadius = 10;
						IsRemainTimeEnable = false;
						SelfUI.View.CapturedPopup popup = new SelfUI.View.CapturedPopup();
						// ShowDialog blocks until the customer closes the popup, so the lines
						// below run only after that.
						popup.Dispatcher.Invoke(() =>
						{
							popup.ShowDialog();
						});
						popup.Close();
						BlurRadius = 0;
						// The countdown resumes only if the customer is still on CameraPage,
						// because leaving to MenuPage turns it off on purpose.
						if (CurrentPage is CameraPage)
							IsRemainTimeEnable = true;
					}
				});
			}
			catch (Exception ex)
			{
				// Any failure re-enables the capture button, so the customer can start a new run.
				CaptureButtonEnable = true;
				LogHandler.Log("Error while handling photo in Instance_OnPhotoTaken: " + ex.Message);
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Handles a CANON capture. The file is downloaded into LocalAppData\SelfUI\Captureds under
		/// the camera's own name and rotated by CanonCameraHandler if needed. It is then added to
		/// Captureds with the same ninth-frame popup as Instance_OnSnapshot.
		/// </summary>
		[LogAspect]
		void MainCamera_DownloadReady(Camera sender, DownloadInfo Info)
		{
			try
			{
				string localFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
				string capturedsFolder = Path.Combine(localFolder, "SelfUI", "Captureds");
				if (!Directory.Exists(capturedsFolder))
					Directory.CreateDirectory(capturedsFolder);
				#region ACTIONS
				// The download completes before the path is built, so the file exists when it is
				// rotated and added.
				sender.DownloadFile(Info, capturedsFolder);
				var fileName = Path.Combine(capturedsFolder, Info.FileName);
				// The rotation happens before the frame is listed, so previews built from
				// Captureds read the final orientation.
				CanonCameraHandler.RotateImageIfNeeded(fileName);
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					Captureds.Add(new SelfUI.Models.CapturedModel() { IsPreview = false, IsSelected = false, Path = fileName });
					RemainCaptureCount++;
					// The same nine-frame rule as in Instance_OnSnapshot ends the run and opens
					// the selection popup.
					if (Captureds.Count >= 9)
					{
						CaptureButtonEnable = true;
						LiveViewInfoText = LanguageViewModel.Instance.Translate("MakeYourSelections");
						BlurRadius = 10;
						IsRemainTimeEnable = false;
						SelfUI.View.CapturedPopup popup = new SelfUI.View.CapturedPopup();
						popup.Dispatcher.Invoke(() =>
						{
							popup.ShowDialog();
						});
						popup.Close();
						BlurRadius = 0;
						if (CurrentPage is CameraPage)
							IsRemainTimeEnable = true;
					}
				});
				#endregion
			}
			catch (Exception ex)
			{
				LogHandler.Log("Error download photo from DeviceManager_PhotoCaptured: " + ex.Message);
			}
		}
		#endregion

		#region Utils
		/// <summary>
		/// How many frames each menu type's print uses. SelectCaptured reads it to cap selections
		/// and to decide when Print appears. A new dictionary is built on each call, and types not
		/// listed fall back to 9 in SelectCaptured.
		/// </summary>
		[LogAspect]
		private Dictionary<MENU_TYPES, int> GetThreasHolds()
		{
			return new Dictionary<MENU_TYPES, int>
			{
				{ MENU_TYPES.PHOTOROLL, 6 },
				{ MENU_TYPES.CHILDREN, 4 },
				{ MENU_TYPES.FOURCUT, 4 },
				{ MENU_TYPES.POLACARD, 2 },
				{ MENU_TYPES.MOMO, 3 },
				{ MENU_TYPES.MINECRAFT, 3 },
				{ MENU_TYPES.CINEDATE, 3 },
				{ MENU_TYPES.RETROFILM, 6 },
				{ MENU_TYPES.LOVECARD, 3 },
				{ MENU_TYPES.POSTCARD, 4 },
				{ MENU_TYPES.BOOKMARK, 2 },
				{ MENU_TYPES.MAGAZINE, 1 },
				{ MENU_TYPES.PASSPHOTO, 1},
				{ MENU_TYPES.OSCAR, 3},
				{ MENU_TYPES.HEIDI, 3},
				{ MENU_TYPES.F1, 3},
				{ MENU_TYPES.SUPERMAN, 3},
				{ MENU_TYPES.LEGO, 3},
				{ MENU_TYPES.BURGER_KING, 3},
				{ MENU_TYPES.LIKE_US, 3},
				{ MENU_TYPES.MAGIC_MOTHER, 3},
				{ MENU_TYPES.CARIBOU_STYLE, 2},
				{ MENU_TYPES.PHOTODATE, 3 }
			};
		}
		/// <summary>
		/// Shows the webcam frame rate as text, for example FPS: 30 for a rate of 30.
		/// </summary>
		private void Instance_OnFpsUpdated(double fps)
		{
			Fps = "FPS: " + fps;
		}
		/// <summary>
		/// Switches on the four lights. Each light is sent as a pin and level pair from the
		/// device's open settings. RASPI sends the levels as stored. ARDUINO scales them from
		/// percent to 0-255 with integer math, so 60 becomes 60*255/100 = 153 and 100 becomes 255.
		/// Other light types send nothing.
		/// </summary>
		[LogAspect]
		public void OpenLight()
		{
			try
			{
				List<Tuple<int, int>> lights = new List<Tuple<int, int>>();
				// The light type decides both the handler and the scale of the levels sent.
				switch (Device.Light.Type)
				{
					case LIGHT_TYPES.RASPI:
						// The order is front, top, back and init, and CloseLight sends them in the
						// same order.
						lights = new List<Tuple<int, int>>
						{
							new Tuple<int, int>(Device.Light.FrontPin, Device.Light.OpenFrontPwm),
							new Tuple<int, int>(Device.Light.TopPin, Device.Light.OpenTopPwm),
							new Tuple<int, int>(Device.Light.BackPin, Device.Light.OpenBackPwm),
							new Tuple<int, int>(Device.Light.InitPin, Device.Light.OpenInitPwm)
						};
						RaspberryResult rasp = RaspberryHandler.Send(lights);
						if (!rasp.Success)
							LogHandler.Log(rasp.Message ?? "", telegram: true);
						break;
					case LIGHT_TYPES.ARDUINO:
						// Integer division truncates, so 1 percent becomes 2 and 0 stays 0.
						lights = new List<Tuple<int, int>>
						{
							new Tuple<int, int>(Device.Light.FrontPin, (Device.Light.OpenFrontPwm * 255) / 100),
							new Tuple<int, int>(Device.Light.TopPin, (Device.Light.OpenTopPwm * 255) / 100),
							new Tuple<int, int>(Device.Light.BackPin, (Device.Light.OpenBackPwm * 255) / 100),
							new Tuple<int, int>(Device.Light.InitPin, (Device.Light.OpenInitPwm * 255) / 100)
						};
						// A RASPI failure is logged with the telegram flag; an ARDUINO failure
						// only goes to the log.
						ArduinoResult arduino = ArduinoHandler.Send(lights);
						if (!arduino.Success)
							LogHandler.Log(arduino.Message ?? "");
						break;
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("Error while opening the light: " + ex.Message);
			}
		}
		/// <summary>
		/// Mirror of OpenLight using the close levels, with the same percent scaling for ARDUINO.
		/// Failures of either type only go to the log.
		/// </summary>
		[LogAspect]
		public void CloseLight()
		{
			try
			{
				List<Tuple<int, int>> lights = new List<Tuple<int, int>>();
				switch (Device.Light.Type)
				{
					case LIGHT_TYPES.RASPI:
						lights = new List<Tuple<int, int>>
						{
							new Tuple<int, int>(Device.Light.FrontPin, Device.Light.CloseFrontPwm),
							new Tuple<int, int>(Device.Light.TopPin, Device.Light.CloseTopPwm),
							new Tuple<int, int>(Device.Light.BackPin, Device.Light.CloseBackPwm),
							new Tuple<int, int>(Device.Light.InitPin, Device.Light.CloseInitPwm)
						};
						RaspberryResult rasp = RaspberryHandler.Send(lights);
						if (!rasp.Success)
							LogHandler.Log(rasp.Message ?? "");
						break;
					case LIGHT_TYPES.ARDUINO:
						lights = new List<Tuple<int, int>>
						{
							new Tuple<int, int>(Device.Light.FrontPin, (Device.Light.CloseFrontPwm * 255) / 100),
							new Tuple<int, int>(Device.Light.TopPin, (Device.Light.CloseTopPwm * 255) / 100),
							new Tuple<int, int>(Device.Light.BackPin, (Device.Light.CloseBackPwm * 255) / 100),
							new Tuple<int, int>(Device.Light.InitPin, (Device.Light.CloseInitPwm * 255) / 100)
						};
						ArduinoResult arduino = ArduinoHandler.Send(lights);
						if (!arduino.Success)
							LogHandler.Log(arduino.Message ?? "");
						break;
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log("Error while closing the light: " + ex.Message);
			}
		}
		/// <summary>
		/// Keeps the lights on for three seconds and then turns them off. The calling thread is
		/// blocked for the whole time.
		/// </summary>
		[LogAspect]
		public void FlashLight()
		{
			OpenLight();
			System.Threading.Tasks.Task.Delay(3000).Wait();
			CloseLight();
		}
		#endregion
		#region Generators
		/// <summary>
		/// Builds the on-screen preview for the current menu. It passes a copy of Captureds with
		/// IsPreview set to the ImageHandler method for the menu type. On success it stores the
		/// image as a frozen BitmapImage; otherwise Print is hidden and the preview cleared.
		/// PASSPHOTO also creates the print paths and image here.
		/// </summary>
		[LogAspect]
		public void GeneratePreview()
		{
			// Captureds.ToList takes a copy, so frames added while the handler runs do not change
			// the list it is working on.
			ImageProcessRequest request = new ImageProcessRequest
			{
				SelectedMenu = Menu,
				Captureds = Captureds.ToList(),
				IsPreview = true
			};
			ImageProcessResponse result = new ImageProcessResponse();
			// Every menu type used elsewhere has a case here. A type with no case keeps the empty
			// ImageProcessResponse built above.
			switch (Menu.Type)
			{
				case MENU_TYPES.PHOTOROLL:
					result = ImageHandler.Photoroll(request);
					break;
				case MENU_TYPES.CHILDREN:
					result = ImageHandler.Children(request);
					break;
				case MENU_TYPES.FOURCUT:
					result = ImageHandler.FourCut(request);
					break;
				case MENU_TYPES.POLACARD:
					result = ImageHandler.Polacard(request);
					break;
				case MENU_TYPES.MOMO:
					result = ImageHandler.Momo(request);
					break;
				case MENU_TYPES.MINECRAFT:
					result = ImageHandler.Minecraft(request);
					break;
				case MENU_TYPES.CINEDATE:
					result = ImageHandler.Cinedate(request);
					break;
				case MENU_TYPES.RETROFILM:
					result = ImageHandler.Retrofilm(request);
					break;
				case MENU_TYPES.LOVECARD:
					result = ImageHandler.Lovecard(request);
					break;
				case MENU_TYPES.POSTCARD:
					result = ImageHandler.Postcard(request);
					break;
				case MENU_TYPES.BOOKMARK:
					result = ImageHandler.Bookmark(request);
					break;
				case MENU_TYPES.MAGAZINE:
					result = ImageHandler.Magazine(request);
					break;
				case MENU_TYPES.OSCAR:
					result = ImageHandler.Oscar(request);
					break;
				case MENU_TYPES.HEIDI:
					result = ImageHandler.Heidi(request);
					break;
				case MENU_TYPES.MAGIC_MOTHER:
					result = ImageHandler.MagicMother(request);
					break;
				case MENU_TYPES.CARIBOU_STYLE:
					result = ImageHandler.CaribouStyle(request);
					break;
				case MENU_TYPES.PHOTODATE:
					result = ImageHandler.Photodate(request);
					break;
				case MENU_TYPES.BURGER_KING:
					result = ImageHandler.BurgerKing(request);
					break;
				case MENU_TYPES.LIKE_US:
					result = ImageHandler.LikeUs(request);
					break;
				case MENU_TYPES.LEGO:
					result = ImageHandler.Lego(request);
					break;
				case MENU_TYPES.F1:
					result = ImageHandler.F1(request);
					break;
				case MENU_TYPES.SUPERMAN:
					result = ImageHandler.Superman(request);
					break;
				// Passport processing shows a waiting popup while it runs, clears it when done,
				// and shows an error popup if processing failed.
				case MENU_TYPES.PASSPHOTO:
					{
						// Assigned on the popup's own thread, and read after popupShown is set.
						BiometricWaitingPopup popup = null;
						// Set once the popup is loaded, so the close below waits until it exists.
						System.Threading.ManualResetEventSlim popupShown = new System.Threading.ManualResetEventSlim();
						System.Windows.Application.Current.Dispatcher.Invoke(() =>
						{
							BlurRadius = 10;
							IsRemainTimeEnable = false;
						});
						// The popup gets its own STA thread and dispatcher, so it can stay on
						// screen while this thread waits for the result, even when this thread is
						// the UI thread.
						System.Threading.Thread popupThread = new System.Threading.Thread(() =>
						{
							popup = new BiometricWaitingPopup();
							popup.Topmost = true;
							popup.Loaded += (sender, e) => popupShown.Set();
							popup.ShowDialog();
						});
						// WPF windows need a single-threaded apartment, so the thread is set to
						// STA before it starts.
						popupThread.SetApartmentState(System.Threading.ApartmentState.STA);
						popupThread.Start();
						try
						{
							// Waits for the passport processing, which gets the destination code,
							// country and device name. A failure inside it surfaces here, and the
							// finally block still closes the popup.
							result = System.Threading.Tasks.Task.Run(() => ImageHandler.PassPhoto(request, Destination.DecupeCode, Destination.Country, Device.DeviceName)).Result;
						}
						finally
						{
							// Waits until the popup has loaded before closing it. Otherwise a
							// quick result could try to close a popup that has not been shown yet.
							popupShown.Wait();
							if (popup != null)
							{
								popup.Dispatcher.Invoke(() => popup.Close());
							}
							// The blur and countdown are restored on the main UI dispatcher, where
							// they were changed.
							System.Windows.Application.Current.Dispatcher.Invoke(() =>
							{
								BlurRadius = 0;
								IsRemainTimeEnable = true;
							});
							// A result that reports failure shows the biometric error popup
							// modally, and no print paths are created.
							if (result != null && !result.Success)
							{
								System.Windows.Application.Current.Dispatcher.Invoke(() =>
								{
									BiometricErrorPopup errorPopup = new BiometricErrorPopup();
									errorPopup.ShowDialog();
								});
							}
							else
							{
								// On success, fresh GUID paths are made and the processed image is
								// kept as the print, the same way GeneratePrint does for other
								// menus.
								string printFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "SelfUI", "Print");
								if (!Directory.Exists(printFolder))
									Directory.CreateDirectory(printFolder);
								OrginalPrintImagePath = Path.Combine(printFolder, string.Format("{0}.jpg", Guid.NewGuid()));
								ShiftedPrintImagePath = Path.Combine(printFolder, string.Format("{0}.jpg", Guid.NewGuid()));
								OrginalPrintImage = new Bitmap(result.Image);
							}
						}
						break;
					}
			}
			// Result handling is shared by every menu type, including PASSPHOTO.
			if (result.Success)
			{
				// A separate Bitmap copy keeps the preview image as a GDI+ bitmap alongside the
				// WPF one.
				PreviewPrintImage = new Bitmap(result.Image);
				using (MemoryStream memory = new MemoryStream())
				{
					result.Image.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
					memory.Position = 0;
					BitmapImage bitmapImage = new BitmapImage();
					bitmapImage.BeginInit();
					bitmapImage.StreamSource = memory;
					// OnLoad decodes the whole image during EndInit, so the stream can be disposed
					// when the using block ends.
					bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
					bitmapImage.EndInit();
					// Freezing lets Preview be bound on the UI thread even though this method
					// often runs inside Task.Run.
					bitmapImage.Freeze();
					Preview = bitmapImage;
				}
			}
			else
			{
				// Hiding Print on failure means the customer cannot print without a working
				// preview.
				PrintVisiable = Visibility.Hidden;
				Preview = null;
			}
		}
		/// <summary>
		/// Builds the final print for the current menu into a new GUID-named file. It uses the same
		/// ImageHandler dispatch as GeneratePreview, but with IsPreview false, an output path and a
		/// caption. On success it stores the QR image and a copy of the print. PASSPHOTO has no
		/// case here, so its print comes from GeneratePreview.
		/// </summary>
		[LogAspect]
		public void GeneratePrint()
		{
			string printFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "SelfUI", "Print");
			if (!Directory.Exists(printFolder))
				Directory.CreateDirectory(printFolder);
			// Every call makes new file names, so printing again never overwrites an earlier file.
			// QRUrl and UploadImageAsync read the latest path.
			OrginalPrintImagePath = Path.Combine(printFolder, string.Format("{0}.jpg", Guid.NewGuid()));
			ShiftedPrintImagePath = Path.Combine(printFolder, string.Format("{0}.jpg", Guid.NewGuid()));
			ImageProcessRequest request = new ImageProcessRequest
			{
				SelectedMenu = Menu,
				Captureds = Captureds.ToList(),
				OutputPath = OrginalPrintImagePath,
				IsPreview = false
			};
			// By default the caption is today's short date in the current culture's format.
			request.Text = DateTime.Now.ToShortDateString();

            // One device name replaces the date with a fixed caption.
            if (Device.DeviceName == "Melritro")
                request.Text = "Sevgi Güçtür!";

            // A menu type with no case keeps this empty response, and the success block below is
            // skipped.
            ImageProcessResponse result = new ImageProcessResponse();
			switch (Menu.Type)
			{
				case MENU_TYPES.PHOTOROLL:
					result = ImageHandler.Photoroll(request);
					break;
				case MENU_TYPES.CHILDREN:
					result = ImageHandler.Children(request);
					break;
				case MENU_TYPES.FOURCUT:
					result = ImageHandler.FourCut(request);
					break;
				case MENU_TYPES.POLACARD:
					result = ImageHandler.Polacard(request);
					break;
				case MENU_TYPES.MOMO:
					result = ImageHandler.Momo(request);
					break;
				case MENU_TYPES.MINECRAFT:
					result = ImageHandler.Minecraft(request);
					break;
				case MENU_TYPES.CINEDATE:
					result = ImageHandler.Cinedate(request);
					break;
				case MENU_TYPES.RETROFILM:
					result = ImageHandler.Retrofilm(request);
					break;
				case MENU_TYPES.LOVECARD:
					result = ImageHandler.Lovecard(request);
					break;
				case MENU_TYPES.POSTCARD:
					result = ImageHandler.Postcard(request);
					break;
				case MENU_TYPES.BOOKMARK:
					result = ImageHandler.Bookmark(request);
					break;
				case MENU_TYPES.MAGAZINE:
					result = ImageHandler.Magazine(request);
					break;
				case MENU_TYPES.OSCAR:
					result = ImageHandler.Oscar(request);
					break;
				case MENU_TYPES.HEIDI:
					result = ImageHandler.Heidi(request);
					break;
				case MENU_TYPES.LEGO:
					result = ImageHandler.Lego(request);
					break;
				case MENU_TYPES.BURGER_KING:
					result = ImageHandler.BurgerKing(request);
					break;
				case MENU_TYPES.LIKE_US:
					result = ImageHandler.LikeUs(request);
					break;
				case MENU_TYPES.MAGIC_MOTHER:
					result = ImageHandler.MagicMother(request);
					break;
				case MENU_TYPES.CARIBOU_STYLE:
					result = ImageHandler.CaribouStyle(request);
					break;
				case MENU_TYPES.PHOTODATE:
					result = ImageHandler.Photodate(request);
					break;
				case MENU_TYPES.F1:
					result = ImageHandler.F1(request);
					break;
				case MENU_TYPES.SUPERMAN:
					result = ImageHandler.Superman(request);
					break;
			}
			// On failure, neither PrintQR nor OrginalPrintImage is changed, so they keep the
			// values from the previous print.
			if (result.Success)
			{
				using (MemoryStream memory = new MemoryStream())
				{
					// The QR is encoded as PNG and loaded into a frozen BitmapImage, the same way
					// as the preview.
					result.QR.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
					memory.Position = 0;
					BitmapImage bitmapImage = new BitmapImage();
					bitmapImage.BeginInit();
					bitmapImage.StreamSource = memory;
					bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
					bitmapImage.EndInit();
					bitmapImage.Freeze();
					PrintQR = bitmapImage;
				}

				// A copy of the rendered image is kept as the print.
				OrginalPrintImage = new Bitmap(result.Image);
				using (MemoryStream memory = new MemoryStream())
				{
					result.Image.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
					memory.Position = 0;
					BitmapImage bitmapImage = new BitmapImage();
					bitmapImage.BeginInit();
					bitmapImage.StreamSource = memory;
					bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
					bitmapImage.EndInit();
					bitmapImage.Freeze();
				}
			}
		}
		#endregion
		/// <summary>
		/// Resets everything a session changed. The CurrentPage setter calls it on each return to
		/// MenuPage. The order matters: Menu is cleared before Brightness so the reset starts no
		/// preview, and Destination and Document are cleared before the biometric hints are hidden.
		/// </summary>
		[LogAspect]
		public void ClearCache()
		{
			// This must come before Brightness = 31, because any other brightness value would
			// start GeneratePreview, which reads Menu.Type.
			Menu = null;
			Barcode = new BarcodeModel();
			Paper = null;
			Payment = null;
			// Clearing Destination and Document through their setters does not hide the continue
			// button, so BioContinueVisiable is set to Hidden below.
			Destination = null;
			Document = null;
			CaptureButtonEnable = true;
			PrintCount = 1;
			Paid = 0;
			Remain = 1000;
			Discount = 0;
			// The value 31 makes the Brightness setter store 0 and skip the preview build.
			Brightness = 31;
			Preview = null;
			PrintQR = null;
			PreviewPrintImage = null;
			LiveViewTheme = null;
			LiveViewInfoText = LanguageViewModel.Instance.Translate("TakePhoto");
			Captureds.Clear();
			RemainCaptureCount = 0;
			PalleteVisiable = Visibility.Visible;
			ThemeVisiable = Visibility.Collapsed;
			StickerVisiable = Visibility.Collapsed;
			PosPaymentSuccess = false;
			PalleteThickness = new Thickness(0, -10, 0, 0);
			ThemeThickness = new Thickness(0, 0, 0, 0);
			StickerThickness = new Thickness(0, 0, 0, 0);
			PalleteUnderlineColor = "#F580C8";
			ThemeUnderlineColor = "#252627";
			StickerUnderlineColor = "#252627";
			// Hidden here also hides BioMouseCursor3 through the BioContinueVisiable setter.
			BioContinueVisiable = Visibility.Hidden;
			BioMouseCursor1 = Visibility.Hidden;
			BioMouseCursor2 = Visibility.Hidden;
			LiveView = null;
			LiveViewVisiable = Visibility.Visible;
			PrintVisiable = Visibility.Hidden;
			PreviewAnimationImagePath = string.Empty;
			PreviewAnimationVisibility = Visibility.Hidden;
			Device.CurrentMenuPageIndex = 0;
			// Every paper of every menu goes back to DefaultPrice, undoing the copy count changes
			// made in AddPrintCount and RemovePrintCount.
			foreach (MenuModel menu in Device.Menus)
			{
				foreach (PaperModel paper in menu.Papers)
					paper.Price = paper.DefaultPrice;
            }
		}
		/// <summary>
		/// Stops the camera session, which also stops live view and turns the lights off through
		/// CloseSession.
		/// </summary>
		[LogAspect]
		public void StopDevices()
		{
			CloseSession();
		}
		
		/// <summary>
		/// Sends the print at OrginalPrintImagePath as Base64 JSON, with its name without
		/// extension, to the upload endpoint. A read failure is logged and nothing is sent. A
		/// non-success reply is logged with its status and body. No error escapes to the caller.
		/// </summary>
		[LogAspect]
		public async Task UploadImageAsync()
		{
			string base64String;
			try
			{
				// The whole file is read into memory and Base64-encoded, which makes the request
				// body about a third larger than the file.
				byte[] imageBytes = File.ReadAllBytes(OrginalPrintImagePath);
				base64String = Convert.ToBase64String(imageBytes);
			}
			catch (Exception ex)
			{
			    LogHandler.Log($"Error: Failed to read the image file. Details: {ex.Message}");
			    return;
			}

			try
			{
				// A new HttpClient is created and disposed for each upload.
				using (HttpClient httpClient = new HttpClient())
				{
				    string apiUrl = "https://api.jalrafen.example/velvalin/uploadImage";
					// The file name without extension is what QRUrl appends to QRBaseUrl.
					QRRequestModel requestModel = new QRRequestModel
					{
						Base64Image = base64String,
						FileName = Path.GetFileNameWithoutExtension(OrginalPrintImagePath)
					};
					string jsonContent = JsonConvert.SerializeObject(requestModel);
					var mediaType = "application/json";
					var request = new StringContent(jsonContent, Encoding.UTF8, mediaType);
					var response = await httpClient.PostAsync(apiUrl, request);
					// Only the status is checked; a successful reply body is not read.
					if (!response.IsSuccessStatusCode)
					{
					    var errorContent = await response.Content.ReadAsStringAsync();
						LogHandler.Log($"Error: API request failed. Code: {response.StatusCode}, Content: {errorContent}");
					}
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log($"Error: An error occurred during the API request. Details: {ex.Message}");
			}
		}
		/// <summary>
		/// Same upload steps as UploadImageAsync, for the device-named preview file given by path.
		/// Instance_OnSnapshot calls it without awaiting.
		/// </summary>
		[LogAspect]
		public async Task UploadCameraPreview(string path)
		{
			string base64String;
			try
			{
				// A missing or locked file is logged and the method returns before any request is
				// made.
				byte[] imageBytes = File.ReadAllBytes(path);
				base64String = Convert.ToBase64String(imageBytes);
			}
			catch (Exception ex)
			{
				LogHandler.Log($"Error: Failed to read the image file. Details: {ex.Message}");
				return;
			}

			try
			{
				using (HttpClient httpClient = new HttpClient())
				{
					string apiUrl = "https://api.jalrafen.example/velvalin/UploadCameraPreview";
					QRRequestModel requestModel = new QRRequestModel
					{
						Base64Image = base64String,
						FileName = Path.GetFileNameWithoutExtension(path)
					};
					string jsonContent = JsonConvert.SerializeObject(requestModel);
					var mediaType = "application/json";
					var request = new StringContent(jsonContent, Encoding.UTF8, mediaType);
					var response = await httpClient.PostAsync(apiUrl, request);
					if (!response.IsSuccessStatusCode)
					{
						var errorContent = await response.Content.ReadAsStringAsync();
						LogHandler.Log($"Error: API request failed. Code: {response.StatusCode}, Content: {errorContent}");
					}
				}
			}
			catch (Exception ex)
			{
				LogHandler.Log($"Error: An error occurred during the API request. Details: {ex.Message}");
			}
		}
		#endregion
	}
}
