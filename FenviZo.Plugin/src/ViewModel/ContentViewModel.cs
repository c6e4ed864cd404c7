/*
 * View model for the SLM preview panel. It turns the user's settings into one 8-bit gray frame,
 * shows that frame as a preview and can send it to the device. Setters of the image settings store
 * the new value and call UpdateImage. UpdateImage picks a source by display mode: a flat gray
 * level, a resized image file, a CGH computed from an image, or a generated phase pattern. It
 * writes the result into the image service's original buffer and then publishes
 * ImageSourceChangedEvent. OnUpdatePreviewImage later builds the bitmap from the service's
 * transformed data, Init reads device constants from the product description, and Cleanup removes
 * the subscriptions the constructor makes.
 */
using DrawingTool;
using DrawingTool.Factory;
using DrawingTool.Factory.Material;
using DrawingTool.Tools;

using Microsoft.Win32;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using FenviZo.Plugin.DrawingToolHelper;
using FenviZo.Plugin.EventHandler;
using FenviZo.Plugin.Helper;
using FenviZo.Plugin.Localization;
using FenviZo.Plugin.Model;
using FenviZo.Plugin.Service;
using FenviZo.Shared;
using FenviZo.Shared.Common;
using FenviZo.Shared.Event;
using FenviZo.Shared.Helper;

namespace FenviZo.Plugin.ViewModel
{
    /// <summary>
    /// Every bound property notifies through Prism's SetProperty, which returns false and raises
    /// nothing when the value has not changed.
    /// </summary>
    public class ContentViewModel : BindableBase
    {
        /// <summary>
        /// Handles device access and pattern generation. Only the HDx subtype can read or set the
        /// phase stroke mode, so that subtype is tested for wherever the mode is used.
        /// </summary>
        private readonly EXULUSDataService dataService;
        /// <summary>
        /// Holds the original and transformed frame buffers, the screen size and the rotation and
        /// flip state. UpdateImage writes into OriginalImageData and then asks this service to
        /// rebuild the transformed data.
        /// </summary>
        private ImageService imageService;
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Device constants filled by Init: pixel pitch in metres, and full and half design
        /// wavelengths in nanometres with their wave counts. The CGH and pattern generators choose
        /// the full or half pair according to isHalfWaveMode.
        /// </summary>
        private double pixelPitch;
        private double designFullWavelength;
        private double designHalfWavelength;
        private double designFullWavelengthCount;
        private double designHalfWavelengthCount;

        private Coordinate _coordinate;
        private ToolBase _currentTool;
        private BitmapSource imageSource;
        private bool _isRotate;
        private bool _isFlipVerticalChecked;
        private bool _isFlipHorizontalChecked;
        private bool isExpanded;
        private DisplayMode displayMode;
        /// <summary>
        /// UpdateImage casts this index to DisplayMode to pick its branch. It does not read the
        /// displayMode field.
        /// </summary>
        private int displayModeIndex;
        private bool isHalfWaveMode;
        private bool isPhaseStrokeSwitchVisible;
        private byte grayLevel;
        private int fileResizeMode;
        private BitmapSource cghImageSource;
        private double cghMinWaveLength;
        private double cghMaxWaveLength;
        private double cghWaveLength;
        public bool isTiltEnabled;
        private double tiltX;
        private double tiltY;
        private int cghResizeMode;
        private bool isImageInverted;
        private PatternType patternType;
        private double minWavelength;
        private double maxWavelength;
        private double flWaveLength;
        private double dWaveLength;
        private double vWaveLength;
        private double vortexMaxWavelength;
        private double cpWaveLength;
        private bool isSequenceRunning;
        private bool isThemeLight;

        public Coordinate Coordinate
        {
            get => _coordinate;
            set => SetProperty(ref _coordinate, value);
        }

        public ToolBase CurrentTool
        {
            get => _currentTool;
            set => SetProperty(ref _currentTool, value);
        }

        /// <summary>
        /// Starts with one entry because OnUpdatePreviewImage writes the preview into Images[0].
        /// </summary>
        public ObservableCollection<ImageViewModel> Images { get; } = new() { new ImageViewModel() };
        /// <summary>
        /// The constructor adds a navigator overlay to this collection.
        /// </summary>
        public ObservableCollection<GraphicViewModelBase> ROIs { get; } = new();
        public PixelAlignedGraphicFactory GraphicFactory { get; } = new();

        PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();

        /// <summary>
        /// Equals the screen's physical rectangle. It is set in the constructor and again when the
        /// display size changes, and OnUpdatePreviewImage places Images[0] at it.
        /// </summary>
        public Rect ImageDataRect { get; set; }
        public BitmapSource ImageSource
        {
            get => imageSource;
            set
            {
                // IsImageSourceNull is derived from ImageSource, so it is raised only when the
                // source really changes.
                if (SetProperty(ref imageSource, value))
                {
                    RaisePropertyChanged(nameof(IsImageSourceNull));
                }
            }
        }

        public bool IsImageSourceNull => ImageSource == null;

        public bool IsRotate
        {
            get => _isRotate;
            set => SetProperty(ref _isRotate, value);
        }

        public bool IsFlipVerticalChecked
        {
            get => _isFlipVerticalChecked;
            set => SetProperty(ref _isFlipVerticalChecked, value);
        }

        public bool IsFlipHorizontalChecked
        {
            get => _isFlipHorizontalChecked;
            set => SetProperty(ref _isFlipHorizontalChecked, value);
        }

        public string RotationInfo
        {
            get => _rotationInfo;
            set => SetProperty(ref _rotationInfo, value);
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                // This guard also ends the loop with OnUpdateExpanderState, which listens to the
                // same event this setter publishes.
                if (isExpanded == value) return;

                SetProperty(ref isExpanded, value);
                // Only expanding regenerates the frame. Collapsing leaves the buffer untouched.
                if (value) UpdateImage();
                eventAggregator.GetEvent<UpdateExpanderStateEvent>().Publish(value);
            }
        }

        public DisplayMode DisplayMode
        {
            get => displayMode;
            set
            {
                if (displayMode == value) return;

                SetProperty(ref displayMode, value);
            }
        }

        public int DisplayModeIndex
        {
            get => displayModeIndex;
            set
            {
                if (displayModeIndex == value) return;

                SetProperty(ref displayModeIndex, value);

                // UpdateImage dispatches on this index, so switching mode rebuilds the frame at
                // once.
                UpdateImage();
            }
        }

        public bool IsHalfWaveMode
        {
            get => isHalfWaveMode;
            set
            {
                if (isHalfWaveMode == value) return;

                // IsFullWaveSelected, IsHalfWaveSelected and IsVortexAvailable are computed from
                // this flag, so each is raised by hand.
                SetProperty(ref isHalfWaveMode, value);
                RaisePropertyChanged(nameof(IsFullWaveSelected));
                RaisePropertyChanged(nameof(IsHalfWaveSelected));
                RaisePropertyChanged(nameof(IsVortexAvailable));

                // Only the HDx data service can switch the stroke mode on the device. With any
                // other service the flag still decides which design wavelength the generators
                // receive.
                if (dataService is EXULUS_HDxDataService hdx)
                    hdx.SetPhaseStrokeMode(value);

                UpdateImage();
            }
        }

        /// <summary>
        /// Vortex patterns and half-wave mode exclude each other. This property turns vortex off in
        /// half-wave mode, and IsHalfWaveEnabled turns half-wave off while the vortex pattern is
        /// selected.
        /// </summary>
        public bool IsVortexAvailable => !IsHalfWaveMode;

        public bool IsPhaseStrokeSwitchVisible
        {
            get => isPhaseStrokeSwitchVisible;
            set => SetProperty(ref isPhaseStrokeSwitchVisible, value);
        }

        public byte GrayLevel
        {
            get => grayLevel;
            set
            {
                // As a byte, the level stays within 0 to 255. In Frame mode every pixel receives
                // this value.
                if (grayLevel == value) return;
                SetProperty(ref grayLevel, value);
                UpdateImage();
            }
        }

        public string FileName
        {
            get => fileName;
            set
            {
                // A path that does not exist, including the empty start value, makes UpdateImage
                // show a blank image.
                if (fileName == value) return;
                SetProperty(ref fileName, value);
                UpdateImage();
            }
        }

        public int FileResizeMode
        {
            get => fileResizeMode;
            set
            {
                // UpdateImage casts this value to ResizeType: Center, Fit, Fill or Stretch. Any
                // other value draws nothing onto the reset buffer.
                if (fileResizeMode == value) return;
                SetProperty(ref fileResizeMode, value);
                UpdateImage();
            }
        }

        public string CGHFileName
        {
            get => cghFileName;
            set
            {
                if (cghFileName == value) return;
                SetProperty(ref cghFileName, value);
                UpdateImage();
            }
        }

        /// <summary>
        /// Square preview of the scaled CGH input, ScreenWidth on each side. It is set to null when
        /// the CGH file is missing.
        /// </summary>
        public BitmapSource CGHImageSource
        {
            get => cghImageSource;
            set => SetProperty(ref cghImageSource, value);
        }

        /// <summary>
        /// The lower and upper CGH wavelength bounds come from the device table in Init.
        /// </summary>
        public double CGHMinWaveLength
        {
            get => cghMinWaveLength;
            set => SetProperty(ref cghMinWaveLength, value);
        }

        public double CGHMaxWaveLength
        {
            get => cghMaxWaveLength;
            set => SetProperty(ref cghMaxWaveLength, value);
        }

        public double CGHWaveLength
        {
            get => cghWaveLength;
            set
            {
                // Rounding to one decimal happens after the equality check. A value such as 632.84
                // is stored as 632.8, and if that equals the stored value UpdateImage still runs.
                if (cghWaveLength == value) return;
                value = Math.Round(value, 1);
                SetProperty(ref cghWaveLength, value);
                UpdateImage();
            }
        }

        /// <summary>
        /// Focal length in millimetres. UpdateImage multiplies it by 0.001 before passing it to the
        /// CGH routine.
        /// </summary>
        public double CGHFocalLength
        {
            get => cghFocalLength;
            set
            {
                if (cghFocalLength == value) return;
                value = Math.Round(value, 1);
                SetProperty(ref cghFocalLength, value);
                UpdateImage();
            }
        }

        public bool IsTiltEnabled
        {
            get => isTiltEnabled;
            set
            {
                if (isTiltEnabled == value) return;
                SetProperty(ref isTiltEnabled, value);
                UpdateImage();
            }
        }

        public double TiltX
        {
            get => tiltX;
            set
            {
                if (tiltX == value) return;
                value = Math.Round(value, 1);
                SetProperty(ref tiltX, value);
                // The tilt offsets are used only while tilt is on, so changing them otherwise
                // skips regeneration.
                if (isTiltEnabled) UpdateImage();
            }
        }

        public double TiltY
        {
            get => tiltY;
            set
            {
                if (tiltY == value) return;
                value = Math.Round(value, 1);
                SetProperty(ref tiltY, value);
                if (isTiltEnabled) UpdateImage();
            }
        }

        public int CGHResizeMode
        {
            get => cghResizeMode;
            set
            {
                if (cghResizeMode == value) return;
                SetProperty(ref cghResizeMode, value);
                UpdateImage();
            }
        }

        public bool IsImageInverted
        {
            get => isImageInverted;
            set
            {
                // Applies only to CGH input. Each pixel byte b becomes 255 - b before scaling, so
                // 10 becomes 245.
                if (isImageInverted == value) return;
                SetProperty(ref isImageInverted, value);
                UpdateImage();
            }
        }

        public PatternType PatternType
        {
            get => patternType;
            set
            {
                if (patternType == value) return;
                SetProperty(ref patternType, value);
                // IsHalfWaveEnabled depends on the pattern type, so it is raised here.
                RaisePropertyChanged(nameof(IsHalfWaveEnabled));
                UpdateImage();
            }
        }

        public bool IsHalfWaveEnabled => patternType != PatternType.Vortex;

        /// <summary>
        /// Init sets this range to 0.1 through 1e9.
        /// </summary>
        public double MinWavelength
        {
            get => minWavelength;
            set => SetProperty(ref minWavelength, value);
        }

        public double MaxWavelength
        {
            get => maxWavelength;
            set => SetProperty(ref maxWavelength, value);
        }

        /// <summary>
        /// Fixed bounds of -1e9 and 1e9 exposed for the parameter inputs.
        /// </summary>
        public double ParameterMin { get; } = -1e9;
        public double ParameterMax { get; } = 1e9;

        public double FLWaveLength
        {
            get => flWaveLength;
            set
            {
                if (flWaveLength == value) return;
                value = Math.Round(value, 1);
                SetProperty(ref flWaveLength, value);
                UpdateImage();
            }
        }

        /// <summary>
        /// Fresnel lens focal length in millimetres, rounded to one decimal and converted to metres
        /// in UpdateImage.
        /// </summary>
        public double FLFocalLength
        {
            get => flFocalLength;
            set
            {
                if (flFocalLength == value) return;
                value = Math.Round(value, 1);
                SetProperty(ref flFocalLength, value);
                UpdateImage();
            }
        }

        public double DWaveLength
        {
            get => dWaveLength;
            set
            {
                if (dWaveLength == value) return;
                value = Math.Round(value, 1);
                SetProperty(ref dWaveLength, value);
                UpdateImage();
            }
        }

        public double DDeviation
        {
            get => dDeviation;
            set
            {
                // The equality check uses the raw value, before rounding.
                if (dDeviation == value) return;
                // The sign is taken before rounding, so a small input such as 0.004 still keeps
                // its direction after it rounds to 0.
                int sign = Math.Sign(value);
                value = Math.Round(value, 2);
                // Values are kept away from zero. A magnitude below 0.01 becomes 0.01 with the
                // input's sign: 0.004 gives 0.01 and -0.003 gives -0.01. An exact 0 jumps to the
                // other side of zero from the stored value: stored 0.01 gives -0.01, and stored
                // -0.01 or 0 gives 0.01.
                if (Math.Abs(value) < 0.01)
                {
                    value = sign == 0
                        ? (dDeviation > 0 ? -0.01 : 0.01)
                        : (sign > 0 ? 0.01 : -0.01);
                }

                SetProperty(ref dDeviation, value);
                UpdateImage();
            }
        }

        public double DRotation
        {
            get => dRotation;
            set
            {
                if (dRotation == value) return;
                // Rotation in the same units the generator takes, rounded to one decimal and
                // passed as entered.
                value = Math.Round(value, 1);
                SetProperty(ref dRotation, value);
                UpdateImage();
            }
        }

        public double VWaveLength
        {
            get => vWaveLength;
            set
            {
                if (vWaveLength == value) return;
                value = Math.Round(value, 1);
                SetProperty(ref vWaveLength, value);
                UpdateImage();
            }
        }

        /// <summary>
        /// The order is passed unchanged to GenerateVortex and appears in the image name, for
        /// example Vortex_633_1_P.
        /// </summary>
        public int VOrder
        {
            get => vOrder;
            set
            {
                if (vOrder == value) return;
                SetProperty(ref vOrder, value);
                UpdateImage();
            }
        }

        /// <summary>
        /// Init sets this to the design full wavelength after any CAL override.
        /// </summary>
        public double VortexMaxWavelength
        {
            get => vortexMaxWavelength;
            set => SetProperty(ref vortexMaxWavelength, value);
        }

        public double CpWaveLength
        {
            get => cpWaveLength;
            set
            {
                if (cpWaveLength == value) return;
                value = Math.Round(value, 1);
                SetProperty(ref cpWaveLength, value);
                UpdateImage();
            }
        }

        /// <summary>
        /// Alpha for GenerateCubicPhase, rounded to one decimal. It starts at 100.
        /// </summary>
        public double CpAlpha
        {
            get => cpAlpha;
            set
            {
                if (cpAlpha == value) return;
                value = Math.Round(value, 1);
                SetProperty(ref cpAlpha, value);
                UpdateImage();
            }
        }

        /// <summary>
        /// Mirrors UpdateSequenceStateEvent, which is delivered on the UI thread.
        /// </summary>
        public bool IsSequenceRunning
        {
            get => isSequenceRunning;
            set => SetProperty(ref isSequenceRunning, value);
        }

        public bool IsThemeLight
        {
            get => isThemeLight;
            set => SetProperty(ref isThemeLight, value);
        }

        public bool IsFullWaveSelected => !isHalfWaveMode;
        public bool IsHalfWaveSelected => isHalfWaveMode;

        /// <summary>
        /// All commands are created in the constructor and are never reassigned.
        /// </summary>
        public ICommand RotateLeft90Command { get; private set; }
        public ICommand RotateRight90Command { get; private set; }
        public ICommand FlipVerticalCommand { get; private set; }
        public ICommand FlipHorizontalCommand { get; private set; }
        public ICommand SavePictureCommand { get; private set; }
        public ICommand DisplayOnSLMCommand { get; private set; }
        public ICommand ClearSLMCommand { get; private set; }
        public ICommand TogglePhaseStrokeCommand { get; private set; }
        public ICommand ResetTransformationCommand { get; private set; }

        /// <summary>
        /// These field initializers run before the constructor body, so Init and the first
        /// UpdateImage calls already see these defaults.
        /// </summary>
        private string _rotationInfo = string.Empty;
        private string fileName = string.Empty;
        private string cghFileName = string.Empty;
        private double cghFocalLength = 250;
        private double flFocalLength = 250;
        private double dDeviation = 0.1;
        private double dRotation = 45;
        private int vOrder = 1;
        private double cpAlpha = 100;

        /// <summary>
        /// Order matters here. The services must be stored first, Init then sets the device
        /// constants, and the coordinate, navigator and indicators are set up before the first
        /// frame is built.
        /// </summary>
        public ContentViewModel(IEventAggregator ea, EXULUSDataService ds, ImageService imgService)
        {
            // The services are assigned first because Init already reaches UpdateImage through the
            // CGHWaveLength setter. The field starts at 0, so that setter regenerates, and
            // UpdateImage uses imageService and eventAggregator.
            eventAggregator = ea;
            dataService = ds;
            imageService = imgService;

            RotateLeft90Command = new DelegateCommand(OnRotateLeft90Execute);
            RotateRight90Command = new DelegateCommand(OnRotateRight90Execute);
            FlipVerticalCommand = new DelegateCommand(OnFlipVerticalExecute);
            FlipHorizontalCommand = new DelegateCommand(OnFlipHorizontalExecute);
            SavePictureCommand = new DelegateCommand(OnSavePictureExecute);
            DisplayOnSLMCommand = new DelegateCommand(OnDisplayOnSLMExecute);
            ClearSLMCommand = new DelegateCommand(OnClearSLMExecute);
            TogglePhaseStrokeCommand = new DelegateCommand<string>(OnTogglePhaseStroke);
            ResetTransformationCommand = new DelegateCommand(OnResetTransformationExecute);

            // The theme is read once here. Later changes arrive through ThemeChangedEvent.
            IsThemeLight = ThorlabsProduct.ColorStyle == "Light";
            Init();

            // The first three handlers run on the publisher's thread and the last four on the UI
            // thread. The static Reconnected event keeps this instance referenced until Cleanup
            // removes the handler.
            eventAggregator.GetEvent<UpdatePreviewImageEvent>().Subscribe(OnUpdatePreviewImage);
            eventAggregator.GetEvent<UpdateExpanderStateEvent>().Subscribe(OnUpdateExpanderState);
            eventAggregator.GetEvent<CreateD2DDisplayerEvent>().Subscribe(OnCreateD2DDisplayer);
            eventAggregator.GetEvent<UpdateSequenceStateEvent>().Subscribe(OnSequenceStateUpdated, ThreadOption.UIThread);
            eventAggregator.GetEvent<ThemeChangedEvent>().Subscribe(OnThemeChanged, ThreadOption.UIThread);
            eventAggregator.GetEvent<PhaseStrokeModeChangedEvent>().Subscribe(OnPhaseStrokeModeChanged, ThreadOption.UIThread);
            eventAggregator.GetEvent<ConnectDeviceEvent>().Subscribe(OnDeviceDisconnected, ThreadOption.UIThread);
            DeviceReconnectService.Reconnected += OnDeviceReconnected;

            // Pixel size and physical size both equal the screen, so one image pixel maps to one
            // physical unit.
            _currentTool = new ToolDragger();
            _coordinate = new Coordinate
            {
                PixelSize = new Size(imageService.ScreenWidth, imageService.ScreenHeight),
                PhysicalRect = new Rect(0, 0, imageService.ScreenWidth, imageService.ScreenHeight)
            };
            ImageDataRect = _coordinate.PhysicalRect;

            var navigator = new NavigatorViewModel
            {
                Placement = RelativePlacement.BottomOutside
            };
            ROIs.Add(navigator);

            // Brings the rotation text and the flip toggles in line with the transformation the
            // image service already holds, then builds the first frame.
            UpdateRotationInfo();
            UpdateFlipChecked();
            UpdateImage();

            // The field starts false, so this setter publishes UpdateExpanderStateEvent and runs
            // UpdateImage a second time.
            IsExpanded = true;
        }

        /// <summary>
        /// Fallback that removes the subscriptions if Cleanup was not called earlier. Calling
        /// Cleanup more than once removes nothing further.
        /// </summary>
        ~ContentViewModel()
        {
            Cleanup();
        }

        public void Cleanup()
        {
            eventAggregator.GetEvent<UpdatePreviewImageEvent>().Unsubscribe(OnUpdatePreviewImage);
            eventAggregator.GetEvent<UpdateExpanderStateEvent>().Unsubscribe(OnUpdateExpanderState);
            eventAggregator.GetEvent<CreateD2DDisplayerEvent>().Unsubscribe(OnCreateD2DDisplayer);
            eventAggregator.GetEvent<UpdateSequenceStateEvent>().Unsubscribe(OnSequenceStateUpdated);
            eventAggregator.GetEvent<ThemeChangedEvent>().Unsubscribe(OnThemeChanged);
            eventAggregator.GetEvent<PhaseStrokeModeChangedEvent>().Unsubscribe(OnPhaseStrokeModeChanged);
            eventAggregator.GetEvent<ConnectDeviceEvent>().Unsubscribe(OnDeviceDisconnected);
            DeviceReconnectService.Reconnected -= OnDeviceReconnected;
        }

        /// <summary>
        /// After a disconnect, this instance stops reacting to every event. That includes later
        /// ConnectDeviceEvent messages, because this handler is removed as well.
        /// </summary>
        private void OnDeviceDisconnected(DeviceStatus status)
        {
            if (status.State == ConnectState.Disconnect)
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Defaults per device, keyed by a substring of the product description. Each row holds the
        /// pattern and CGH wavelength, the CGH range low and high in nm, the pixel pitch in metres,
        /// the full and half design wavelengths in nm and their wave counts. DEFAULT applies when
        /// no other key matches.
        /// </summary>
        private static readonly Dictionary<string, (
            double HDX_fl_ws,
            double HDX_cgh_ws_l,
            double HDX_cgh_ws_h,
            double HD_pixel_pitch,
            double HD_full_ws_nm,
            double HD_half_ws_nm,
            double HD_full_ws_count,
            double HD_half_ws_count)> DeviceDefaults = new Dictionary<string, (double, double, double, double, double, double, double, double)>
            {
                { "HD4",     (1550, 1050, 1700, 8e-6, 1550, 1550, 1, 0.5) },
                { "HD3",     (1064,  650, 1100, 8e-6, 1064, 1064, 1, 0.5) },
                { "HD2",     ( 633,  400,  850, 8e-6,  633,  633, 1, 0.5) },
                { "DEFAULT", ( 633,  400,  850, 8e-6,  633,  633, 1, 0.5) },
            };

        private void Init()
        {
            // A null description becomes empty. All Contains checks then fail, so the SE values
            // and the DEFAULT row are used.
            var description = ThorlabsProduct.ProductDescription ?? string.Empty;

            // Any description containing HD shows the phase stroke switch and reads from the
            // table. Every other description is treated as SE and gets fixed literals.
            IsPhaseStrokeSwitchVisible = description.Contains("HD");

            bool isSE = !IsPhaseStrokeSwitchVisible;

            // Takes the first key found in the description. For SE devices the row is still looked
            // up, but only the isSE literals below are used.
            var matchedKey = DeviceDefaults.Keys.FirstOrDefault(k => description.Contains(k)) ?? "DEFAULT";
            var d = DeviceDefaults[matchedKey];

            pixelPitch = isSE ? 6.3e-6 : d.HD_pixel_pitch;
            designFullWavelength = isSE ? 633 : d.HD_full_ws_nm;
            designHalfWavelength = isSE ? 633 : d.HD_half_ws_nm;
            designFullWavelengthCount = isSE ? 1 : d.HD_full_ws_count;
            designHalfWavelengthCount = isSE ? 1 : d.HD_half_ws_count;
            CGHMinWaveLength = isSE ? 400 : d.HDX_cgh_ws_l;
            CGHMaxWaveLength = isSE ? 850 : d.HDX_cgh_ws_h;

            MinWavelength = 0.1;
            MaxWavelength = 1e9;

            // Only CGHWaveLength goes through its setter, which rounds the value and regenerates.
            // The four pattern wavelength fields are written directly, so their setters do not
            // run.
            CGHWaveLength = flWaveLength = dWaveLength = vWaveLength = cpWaveLength = isSE ? 633 : d.HDX_fl_ws;

            if (description.Contains("CAL"))
            {
                var startIndex = description.IndexOf("CAL");
                // Skips CAL and the one character after it. Math.Min keeps Substring in range when
                // CAL is at the very end, which yields an empty string.
                var calString = description.Substring(Math.Min(startIndex + 4, description.Length));
                // The 12 digits are read as 4 for the full wavelength, 2 for its count in tenths,
                // 4 for the half wavelength and 2 for its count. For example, 106410106405 gives
                // 1064 nm with count 1.0, and 1064 nm with count 0.5.
                if (calString.Length == 12)
                {
                    designFullWavelength = double.Parse(calString.Substring(0, 4));
                    designFullWavelengthCount = double.Parse(calString.Substring(4, 2)) / 10;
                    designHalfWavelength = double.Parse(calString.Substring(6, 4));
                    designHalfWavelengthCount = double.Parse(calString.Substring(10, 2)) / 10;
                }
                else
                {
                    // The warning is queued on the dispatcher with the description as its caption,
                    // and the defaults from the table stay in force.
                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, localizationService.GetLocalizationString(PluginLocalziationKey.ItemNumberOfCustomizationInvalid), ThorlabsProduct.ProductDescription);
                    });
                }
            }

            VortexMaxWavelength = designFullWavelength;

            // Reads the current stroke mode from HD devices. For other devices the call returns at
            // once.
            SyncPhaseStrokeModeFromHardware();
        }

        private void OnThemeChanged(string theme)
        {
            IsThemeLight = theme == "Light";
        }

        private void OnPhaseStrokeModeChanged(bool isHalfWave)
        {
            IsHalfWaveMode = isHalfWave;
        }

        private void OnDeviceReconnected(ReconnectionedEventParam e)
        {
            if (e.IsSuccessful) SyncPhaseStrokeModeFromHardware();
        }

        /// <summary>
        /// Runs as async void, so the caller does not wait for it. It is called from Init and after
        /// every successful reconnect.
        /// </summary>
        private async void SyncPhaseStrokeModeFromHardware()
        {
            if (!IsPhaseStrokeSwitchVisible || dataService is not EXULUS_HDxDataService hdx)
                return;

            try
            {
                // The read runs on the thread pool after a 300 ms delay, so the caller is not
                // blocked. The result is applied through the IsHalfWaveMode setter, which writes
                // the mode back to the device and regenerates only if it differs from the current
                // flag.
                var mode = await Task.Run(async () =>
                {
                    await Task.Delay(300);
                    return hdx.GetPhaseStrokeMode();
                });
                IsHalfWaveMode = mode;
            }
            catch
            {
                LogHelper.Error(ThorlabsProduct.ProductDescription + "-" + ThorlabsProduct.SerialNo + ".txt", $"SyncPhaseStrokeModeFromHardware failed");
            }
        }

        /// <summary>
        /// Each transform command changes the image service first, then refreshes the indicators
        /// from the service's new state.
        /// </summary>
        private void OnRotateLeft90Execute()
        {
            imageService.RotateLeft90();
            UpdateRotationInfo();
        }

        private void OnRotateRight90Execute()
        {
            imageService.RotateRight90();
            UpdateRotationInfo();
        }

        private void OnFlipVerticalExecute()
        {
            imageService.FlipVertical();
            UpdateFlipChecked();
        }

        private void OnFlipHorizontalExecute()
        {
            imageService.FlipHorizontal();
            UpdateFlipChecked();
        }

        private void OnResetTransformationExecute()
        {
            imageService.ResetTransformation();
            UpdateRotationInfo();
            UpdateFlipChecked();
        }

        /// <summary>
        /// Turns the service's rotation status into IsRotate and a localized text that carries the
        /// angle in degrees.
        /// </summary>
        private void UpdateRotationInfo()
        {
            int rotationValue = 0;
            var rotationStatus = imageService.GetRotationStatus();
            if (rotationStatus == Model.ImageRotation.deg0)
            {
                IsRotate = false;
            }
            else
            {
                IsRotate = true;
                // An unknown status gives an angle of 0 while IsRotate stays true.
                rotationValue = rotationStatus switch
                {
                    Model.ImageRotation.deg90 => 90,
                    Model.ImageRotation.deg180 => 180,
                    Model.ImageRotation.deg270 => 270,
                    _ => 0
                };
            }

            RotationInfo = string.Format(localizationService.GetLocalizationString(PluginLocalziationKey.RotationInfo), rotationValue);
        }

        /// <summary>
        /// The Both status sets both toggles. Any other status sets only the matching toggle, or
        /// none.
        /// </summary>
        private void UpdateFlipChecked()
        {
            var flipStatus = imageService.GetFlipStatus();
            IsFlipVerticalChecked = flipStatus == Model.Flip.Vertical || flipStatus == Model.Flip.Both;
            IsFlipHorizontalChecked = flipStatus == Model.Flip.Horizon || flipStatus == Model.Flip.Both;
        }

        private void OnSavePictureExecute()
        {
            try
            {
                // The encoder is prepared before the dialog opens. An exception anywhere in this
                // block, whether from encoding, the dialog or the file write, is shown as a
                // localized status message.
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(ImageSource));

                var sfd = new SaveFileDialog();
                sfd.Filter = "PNG | *.png";
                // ShowDialog returns bool?, so both cancel (false) and null skip saving.
                if (sfd.ShowDialog() is true)
                {
                    using var fs = File.Create(sfd.FileName);
                    encoder.Save(fs);
                }

            }
            catch (Exception)
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish(localizationService.GetLocalizationString(PluginLocalziationKey.SaveImageFailed));
            }
        }

        private void OnDisplayOnSLMExecute()
        {
            // Sends the preview bitmap, which is built from the transformed data, as BGRA32. At 4
            // bytes per pixel the stride is XSize * 4.
            var imageData = ImageHelper.ConvertToBgra32(imageSource);

            dataService.DisplayImage(imageData.MultiChannelsData, imageData.XSize, imageData.YSize, imageData.XSize * 4);
        }

        private void OnClearSLMExecute()
        {
            // Clears the device with a zero-filled BGRA32 buffer of screen size, for example 1920
            // x 1080 x 4 = 8,294,400 bytes. The preview is not changed.
            var imageData = new ImageData();
            imageData.XSize = imageService.ScreenWidth;
            imageData.YSize = imageService.ScreenHeight;

            imageData.MultiChannelsData = new byte[imageService.ScreenWidth * 4 * imageService.ScreenHeight];
            dataService.DisplayImage(imageData.MultiChannelsData, imageData.XSize, imageData.YSize, imageService.ScreenWidth * 4);
        }

        private void OnTogglePhaseStroke(string param)
        {
            // Any parameter other than HalfWave, including null, selects full wave.
            IsHalfWaveMode = (param == "HalfWave");
        }

        /// <summary>
        /// Rebuilds OriginalImageData from the current settings and then has the service rebuild
        /// the transformed data. Every branch except one sets CurrentImageName and reaches the
        /// event published at the end; a CGH file that cannot be decoded returns early instead.
        /// </summary>
        private void UpdateImage()
        {
            switch ((DisplayMode)displayModeIndex)
            {
                case DisplayMode.Frame:
                    {
                        // Fills the whole original buffer with the gray level. The name encodes
                        // the level, for example Gray128.
                        Array.Fill(imageService.OriginalImageData.SingleChannelData, grayLevel);
                        imageService.UpdateTransformedImageData();
                        imageService.CurrentImageName = $"Gray{grayLevel}";
                        break;
                    }
                case DisplayMode.File:
                    {
                        if (File.Exists(fileName))
                        {
                            ImageData? bitmap = null;
                            // The extension test ignores case. Any other extension leaves bitmap
                            // null, so nothing is drawn and the buffer keeps its previous
                            // contents.
                            if (fileName.EndsWith(".png", true, CultureInfo.CurrentCulture))
                            {
                                using var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                                bitmap = ImageHelper.ConvertToGray8(new PngBitmapDecoder(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0]);
                            }
                            else if (fileName.EndsWith(".jpeg", true, CultureInfo.CurrentCulture) || fileName.EndsWith(".jpg", true, CultureInfo.CurrentCulture))
                            {
                                using var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                                bitmap = ImageHelper.ConvertToGray8(new JpegBitmapDecoder(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0]);
                            }
                            else if (fileName.EndsWith(".bmp", true, CultureInfo.CurrentCulture))
                            {
                                using var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                                bitmap = ImageHelper.ConvertToGray8(new BmpBitmapDecoder(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0]);
                            }

                            if (bitmap != null)
                            {
                                // Reset runs before drawing, so any area the copy does not cover
                                // keeps whatever Reset leaves there.
                                imageService.Reset();
                                int imageHandleSource = P2DCommandProvider.CreateImage();
                                // Both arrays are pinned so the native P2D images can use the
                                // managed memory directly. line_bytes equals the width because
                                // each Gray8 row holds one byte per pixel with no padding.
                                GCHandle handleDataSource = GCHandle.Alloc(bitmap.SingleChannelData, GCHandleType.Pinned);
                                IntPtr pointerDataSource = handleDataSource.AddrOfPinnedObject();
                                var p2dInfoSource = new P2DCommandProvider.P2dInfo
                                {
                                    x_size = bitmap.XSize,
                                    y_size = bitmap.YSize,
                                    x_physical_um = 1,
                                    y_physical_um = 1,
                                    line_bytes = bitmap.XSize,
                                    pix_type = P2DCommandProvider.P2dDataFormat.P2D_8U,
                                    valid_bits = 8,
                                    channels = P2DCommandProvider.P2dChannels.P2D_CHANNELS_1,
                                    data_buf = pointerDataSource
                                };
                                P2DCommandProvider.InitImageExternal(imageHandleSource, ref p2dInfoSource);

                                // The target wraps the service's own OriginalImageData, so each
                                // copy or resize writes straight into that buffer.
                                int imageHandle = P2DCommandProvider.CreateImage();
                                GCHandle handleData = GCHandle.Alloc(imageService.OriginalImageData.SingleChannelData, GCHandleType.Pinned);
                                IntPtr pointerData = handleData.AddrOfPinnedObject();
                                var p2dInfo = new P2DCommandProvider.P2dInfo
                                {
                                    x_size = imageService.ScreenWidth,
                                    y_size = imageService.ScreenHeight,
                                    x_physical_um = 1,
                                    y_physical_um = 1,
                                    line_bytes = imageService.ScreenWidth,
                                    pix_type = P2DCommandProvider.P2dDataFormat.P2D_8U,
                                    valid_bits = 8,
                                    channels = P2DCommandProvider.P2dChannels.P2D_CHANNELS_1,
                                    data_buf = pointerData
                                };
                                P2DCommandProvider.InitImageExternal(imageHandle, ref p2dInfo);

                                P2DCommandProvider.P2dRegion regionSource = new();
                                P2DCommandProvider.P2dPoint pointSource = new();
                                P2DCommandProvider.P2dPoint pointDestination = new();

                                switch ((ResizeType)fileResizeMode)
                                {
                                    // source: src region -> dst region
                                    case ResizeType.Center:
                                        // Center keeps a 1:1 scale and centres on each axis.
                                        // Screen 1920 wide with an 800 wide image gives
                                        // destination x = 560. An image 2000 wide gives source x =
                                        // 40 and copies 1920 columns.
                                        if (imageService.ScreenWidth >= bitmap.XSize)
                                        {
                                            pointSource.x = 0;
                                            pointDestination.x = (imageService.ScreenWidth - bitmap.XSize) / 2;
                                            regionSource.w = bitmap.XSize;
                                        }
                                        else
                                        {
                                            pointSource.x = (bitmap.XSize - imageService.ScreenWidth) / 2;
                                            pointDestination.x = 0;
                                            regionSource.w = imageService.ScreenWidth;
                                        }

                                        // When the sizes are equal, either branch gives an offset
                                        // of 0 and the full size, so > here and >= above lead to
                                        // the same result.
                                        if (imageService.ScreenHeight > bitmap.YSize)
                                        {
                                            pointSource.y = 0;
                                            pointDestination.y = (imageService.ScreenHeight - bitmap.YSize) / 2;
                                            regionSource.h = bitmap.YSize;
                                        }
                                        else
                                        {
                                            pointSource.y = (bitmap.YSize - imageService.ScreenHeight) / 2;
                                            pointDestination.y = 0;
                                            regionSource.h = imageService.ScreenHeight;
                                        }
                                        P2DCommandProvider.p2d_copy_rect(imageHandleSource, pointSource, imageHandle, pointDestination, regionSource);
                                        break;
                                    case ResizeType.Fit:
                                        // Calculate fit rectangle's size

                                        decimal ratio = Math.Min(imageService.ScreenWidth / (decimal)bitmap.XSize, imageService.ScreenHeight / (decimal)bitmap.YSize);

                                        var regionFitSource = new P2DCommandProvider.P2dRegion
                                        {
                                            w = bitmap.XSize,
                                            h = bitmap.YSize
                                        };
                                        var regionFitTarget = new P2DCommandProvider.P2dRegion
                                        {
                                            w = (int)(ratio * bitmap.XSize),
                                            h = (int)(ratio * bitmap.YSize)
                                        };
                                        pointDestination.x = (imageService.ScreenWidth - regionFitTarget.w) / 2;
                                        pointDestination.y = (imageService.ScreenHeight - regionFitTarget.h) / 2;
                                        P2DCommandProvider.Resize(imageHandleSource, pointSource, regionFitSource,
                                            imageHandle, pointDestination, regionFitTarget, P2DCommandProvider.P2dInterpolationType.P2D_Nearest);
                                        break;
                                    case ResizeType.Fill:
                                        // Fill scales by the larger ratio and crops the centre of
                                        // the source. With a 1920 x 1080 screen and a 1000 x 1000
                                        // image, the ratio is 1.92, the source region is 1000 x
                                        // 562 (562.5 truncated), and the source point is x = 0, y
                                        // = 500 - 281 = 219.
                                        decimal ratioFill = Math.Max(imageService.ScreenWidth / (decimal)bitmap.XSize, imageService.ScreenHeight / (decimal)bitmap.YSize);
                                        var regionFillSource = new P2DCommandProvider.P2dRegion
                                        {
                                            w = (int)(imageService.ScreenWidth / ratioFill),
                                            h = (int)(imageService.ScreenHeight / ratioFill)
                                        };
                                        var regionFillTarget = new P2DCommandProvider.P2dRegion
                                        {
                                            w = imageService.ScreenWidth,
                                            h = imageService.ScreenHeight
                                        };
                                        pointSource.x = bitmap.XSize / 2 - regionFillSource.w / 2;
                                        pointSource.y = bitmap.YSize / 2 - regionFillSource.h / 2;
                                        P2DCommandProvider.Resize(imageHandleSource, pointSource, regionFillSource,
                                            imageHandle, pointDestination, regionFillTarget, P2DCommandProvider.P2dInterpolationType.P2D_Nearest);
                                        break;
                                    // Stretch maps the whole image onto the whole screen without
                                    // keeping the aspect ratio. Both points stay at the origin.
                                    case ResizeType.Stretch:
                                        var regionStretchSource = new P2DCommandProvider.P2dRegion
                                        {
                                            w = bitmap.XSize,
                                            h = bitmap.YSize
                                        };
                                        var regionStretchTarget = new P2DCommandProvider.P2dRegion
                                        {
                                            w = imageService.ScreenWidth,
                                            h = imageService.ScreenHeight
                                        };
                                        P2DCommandProvider.Resize(imageHandleSource, pointSource, regionStretchSource,
                                           imageHandle, pointDestination, regionStretchTarget, P2DCommandProvider.P2dInterpolationType.P2D_Nearest);
                                        break;
                                    // Any other resize mode draws nothing, leaving the buffer as
                                    // Reset left it.
                                    default:
                                        break;
                                }

                                // The handles and native images are released only after all
                                // drawing is done. Unpinning earlier would let the GC move arrays
                                // the native images still point to.
                                handleDataSource.Free();
                                handleData.Free();
                                P2DCommandProvider.FreeImage(imageHandleSource);
                                P2DCommandProvider.FreeImage(imageHandle);

                                imageService.UpdateTransformedImageData();
                                imageService.CurrentImageName = Path.GetFileNameWithoutExtension(fileName) ?? "";
                            }
                        }
                        else
                        {
                            // A missing file gives a blank frame.
                            imageService.Reset();
                            imageService.UpdateTransformedImageData();
                            imageService.CurrentImageName = "Blank image";
                        }
                        break;
                    }
                case DisplayMode.CGH:
                    {
                        if (File.Exists(cghFileName))
                        {
                            BitmapSource? decodedImage = null;
                            var cutRegion = new Int32Rect();
                            if (cghFileName.EndsWith(".png", true, CultureInfo.CurrentCulture))
                            {
                                using var fs = new FileStream(cghFileName, FileMode.Open, FileAccess.Read);
                                // The frame is converted to Gray8 first. CutImage, given the full
                                // size, then copies its pixels inside the using block, before the
                                // stream is disposed.
                                var source = new FormatConvertedBitmap(new PngBitmapDecoder(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0], PixelFormats.Gray8, null, 0);
                                cutRegion.Width = source.PixelWidth;
                                cutRegion.Height = source.PixelHeight;
                                decodedImage = CutImage(source, cutRegion);
                            }
                            else if (cghFileName.EndsWith(".jpeg", true, CultureInfo.CurrentCulture) || cghFileName.EndsWith(".jpg", true, CultureInfo.CurrentCulture))
                            {
                                using var fs = new FileStream(cghFileName, FileMode.Open, FileAccess.Read);
                                var source = new FormatConvertedBitmap(new JpegBitmapDecoder(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0], PixelFormats.Gray8, null, 0);
                                cutRegion.Width = source.PixelWidth;
                                cutRegion.Height = source.PixelHeight;
                                decodedImage = CutImage(source, cutRegion);
                            }

                            // Only PNG and JPEG are read here. Any other extension returns from
                            // UpdateImage without publishing ImageSourceChangedEvent.
                            if (decodedImage == null)
                            {
                                return;
                            }

                            if (isImageInverted)
                            {
                                decodedImage = Invert(decodedImage);
                            }

                            var cghData = ImageHelper.ConvertToGray8(decodedImage);

                            imageService.Reset();

                            // The intermediate buffer is square, ScreenWidth on each side, for
                            // example 1920 x 1920 bytes. The first resize uses the user's CGH
                            // resize mode, and its result also becomes the CGHImageSource preview.
                            byte[] scaledData = new byte[imageService.ScreenWidth * imageService.ScreenWidth];
                            dataService.CGHImageResize(cghData.SingleChannelData, cghData.XSize, cghData.YSize, scaledData, imageService.ScreenWidth, imageService.ScreenWidth, cghResizeMode, 0);
                            CGHImageSource = BitmapSource.Create(imageService.ScreenWidth, imageService.ScreenWidth, 96, 96, PixelFormats.Gray8, null, scaledData, imageService.ScreenWidth);

                            // The square is placed into the screen-size original buffer with
                            // CenterNoScale, for example 1920 x 1920 into 1920 x 1080.
                            dataService.CGHImageResize(scaledData, imageService.ScreenWidth, imageService.ScreenWidth, imageService.OriginalImageData.SingleChannelData, imageService.ScreenWidth, imageService.ScreenHeight, (int)CGHResizeModeEnum.CenterNoScale, 0);
                            // The CGH routines work on a 32-byte aligned native copy of the frame.
                            // CGHCoreCalExt receives width and height rounded down to multiples of
                            // 8 (1084 becomes 1080), focal length and wavelength in metres, and
                            // the design wavelength times its count, for example 1550 nm x 0.5 in
                            // half-wave mode.
                            var cghFinalData = GetAlignedPointer(imageService.ScreenWidth * imageService.ScreenHeight, 32);
                            Marshal.Copy(imageService.OriginalImageData.SingleChannelData, 0, cghFinalData.AlignedPointer, imageService.ScreenWidth * imageService.ScreenHeight);
                            dataService.CGHCoreCalExt(imageService.ScreenWidth / 8 * 8, imageService.ScreenHeight / 8 * 8, (float)pixelPitch, (float)(cghFocalLength * 0.001), (float)(cghWaveLength * 1e-9),
                                cghFinalData.AlignedPointer, !isHalfWaveMode ? (float)(designFullWavelength * designFullWavelengthCount * 1e-9) : (float)(designHalfWavelength * designHalfWavelengthCount * 1e-9));
                            // tilt
                            if (isTiltEnabled)
                            {
                                // Tilt is applied to the same aligned buffer after the CGH step,
                                // using the CGH wavelength in metres.
                                dataService.GenerateTilt(imageService.ScreenWidth, imageService.ScreenHeight, pixelPitch, cghWaveLength * 1e-9, tiltX, tiltY, cghFinalData.AlignedPointer);
                            }
                            // The result is read back from the aligned buffer. The raw allocation,
                            // not the aligned pointer, is then freed.
                            Marshal.Copy(cghFinalData.AlignedPointer, imageService.OriginalImageData.SingleChannelData, 0, imageService.ScreenWidth * imageService.ScreenHeight);
                            Marshal.FreeHGlobal(cghFinalData.RawPointer);

                            imageService.UpdateTransformedImageData();
                            imageService.CurrentImageName = Path.GetFileNameWithoutExtension(cghFileName) ?? "";
                        }
                        else
                        {
                            // A missing CGH file blanks the frame and also clears the square
                            // preview.
                            imageService.Reset();
                            imageService.UpdateTransformedImageData();
                            imageService.CurrentImageName = "Blank image";
                            CGHImageSource = null;
                        }
                        break;
                    }
                case DisplayMode.Pattern:
                    {
                        // Reset comes first, so an unknown pattern type leaves a blank frame. Each
                        // generator writes into the original buffer, with millimetres and
                        // nanometres converted to metres.
                        imageService.Reset();
                        switch (patternType)
                        {
                            case PatternType.FresnelLens:
                                {
                                    dataService.GenerateFresnelLens(imageService.ScreenWidth, imageService.ScreenHeight, pixelPitch,
                                        flFocalLength * 0.001, flWaveLength * 1e-9, !isHalfWaveMode ? designFullWavelength * 1e-9 : designHalfWavelength * 1e-9,
                                        !isHalfWaveMode ? designFullWavelengthCount : designHalfWavelengthCount, imageService.OriginalImageData.SingleChannelData);
                                    // For example, a 633 nm wavelength and a 250 mm focal length
                                    // give FresnelLens_633_250_P.
                                    imageService.CurrentImageName = $"FresnelLens_{flWaveLength}_{flFocalLength}_P";
                                    break;
                                }

                            case PatternType.Diffraction:
                                {
                                    // Unlike the other generators, it receives no design
                                    // wavelength. Deviation and rotation are passed as stored.
                                    dataService.GenerateDiffraction(imageService.ScreenWidth, imageService.ScreenHeight, pixelPitch, dWaveLength * 1e-9, dDeviation, dRotation, imageService.OriginalImageData.SingleChannelData);
                                    imageService.CurrentImageName = $"Diffraction_{dWaveLength}_{dDeviation}_{dRotation}_P";
                                    break;
                                }

                            case PatternType.Vortex:
                                {
                                    // Unlike the other generators, it receives no pixel pitch.
                                    dataService.GenerateVortex(imageService.ScreenWidth, imageService.ScreenHeight, vOrder, vWaveLength * 1e-9, !isHalfWaveMode ? designFullWavelength * 1e-9 : designHalfWavelength * 1e-9,
                                        !isHalfWaveMode ? designFullWavelengthCount : designHalfWavelengthCount, imageService.OriginalImageData.SingleChannelData);
                                    imageService.CurrentImageName = $"Vortex_{vWaveLength}_{vOrder}_P";
                                    break;
                                }

                            case PatternType.CubicPhase:
                                {
                                    dataService.GenerateCubicPhase(imageService.ScreenWidth, imageService.ScreenHeight, pixelPitch, cpAlpha, cpWaveLength * 1e-9,
                                        !isHalfWaveMode ? designFullWavelength * 1e-9 : designHalfWavelength * 1e-9, !isHalfWaveMode ? designFullWavelengthCount : designHalfWavelengthCount, imageService.OriginalImageData.SingleChannelData);
                                    imageService.CurrentImageName = $"CubicPhase_{cpWaveLength}_{cpAlpha}_P";
                                    break;
                                }

                            default:
                                {
                                    imageService.CurrentImageName = "Blank image";
                                    break;
                                }
                        }

                        imageService.UpdateTransformedImageData();
                        break;
                    }
            }

            // Tells listeners that the frame changed.
            eventAggregator.GetEvent<ImageSourceChangedEvent>().Publish();

        }

        private void OnUpdatePreviewImage()
        {
            // The preview shows the transformed data, so rotation and flips are visible while the
            // original buffer stays unchanged.
            ImageData? imageData = imageService.TransformedImageData;

            if (imageData?.SingleChannelData == null) return;

            int xSize = imageData.XSize;
            int ySize = imageData.YSize;
            byte[] data = imageData.SingleChannelData;

            // Skips empty or short buffers, which BitmapSource.Create would reject. For example,
            // 1920 x 1080 needs at least 2,073,600 bytes.
            if (xSize <= 0 || ySize <= 0 || data.Length < xSize * ySize) return;

            // This handler may run on the publisher's thread, so the bitmap and bound properties
            // are updated on the UI dispatcher. AutoFit then fits the view to the new image.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var source = BitmapSource.Create(xSize, ySize, 96d, 96d, PixelFormats.Gray8, null, data, xSize);
                ImageSource = source;
                Images[0].Image = source;
                Images[0].Rect = ImageDataRect;
                _coordinate.AutoFit();
            });
        }

        private void OnUpdateExpanderState(bool expanded)
        {
            IsExpanded = expanded;
        }

        /// <summary>
        /// Reacts only when the display size changes. It reinitialises the image service and
        /// resizes the coordinate mapping to the new screen.
        /// </summary>
        private void OnCreateD2DDisplayer()
        {
            int preScreenWidth = imageService.ScreenWidth;
            int preScreenHeight = imageService.ScreenHeight;

            int screenWidth = 0;
            int screenHeight = 0;
            imageService.GetDisplayerSize(ref screenWidth, ref screenHeight);

            if (screenWidth != preScreenWidth || screenHeight != preScreenHeight)
            {
                imageService.Init();
                _coordinate.PixelSize = new Size(imageService.ScreenWidth, imageService.ScreenHeight);
                _coordinate.PhysicalRect = new Rect(0, 0, imageService.ScreenWidth, imageService.ScreenHeight);
                ImageDataRect = _coordinate.PhysicalRect;

                // An existing preview is carried over. It is converted back to Gray8, resized to
                // the new screen and stored as the new original data.
                if (imageSource != null)
                {
                    var imageData = ImageHelper.ConvertToGray8(imageSource);
                    imageData.Resize(imageService.ScreenWidth, imageService.ScreenHeight);
                    imageService.UpdateOriginalImageData(imageData);
                }
            }
        }

        private void OnSequenceStateUpdated(bool isRunning)
        {
            IsSequenceRunning = isRunning;
        }

        /// <summary>
        /// Allocates bufferSize + alignment bytes and rounds the raw address up to the next
        /// multiple of alignment. A raw address of 0x1004 with alignment 32 gives 0x1020, and the
        /// 28-byte gap fits inside the extra space. The caller must free RawPointer.
        /// </summary>
        private AlignedPointerStruct GetAlignedPointer(int bufferSize, int alignment)
        {
            var result = new AlignedPointerStruct();
            result.RawPointer = Marshal.AllocHGlobal(bufferSize + alignment);
            result.AlignedPointer = new IntPtr((alignment * (((long)result.RawPointer + alignment - 1) / alignment)));
            return result;
        }

        private BitmapSource CutImage(BitmapSource source, Int32Rect cut)
        {
            // The stride is computed from the source format. For the Gray8 sources used here, it
            // equals the cut width.
            int stride = source.Format.BitsPerPixel * cut.Width / 8;
            byte[] data = new byte[cut.Height * stride];
            source.CopyPixels(cut, data, stride, 0);
            // The result is Gray8 with 0 DPI. Callers pass the full image size, so this acts as a
            // standalone copy.
            return BitmapSource.Create(cut.Width, cut.Height, 0, 0, PixelFormats.Gray8, null, data, stride);
        }

        private BitmapSource Invert(BitmapSource source)
        {
            // The stride is rounded up to whole bytes. Every byte, not every pixel, is inverted,
            // so in multi-byte formats each channel is flipped.
            int stride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
            int bufferSize = stride * source.PixelHeight;
            byte[] pixels = new byte[bufferSize];

            source.CopyPixels(pixels, stride, 0);
            for (int i = 0; i < bufferSize; i++)
            {
                pixels[i] = (byte)(255 - pixels[i]);
            }

            // Keeps the source's size, DPI and format. Only the pixel values change.
            return BitmapSource.Create(
                source.PixelWidth,
                source.PixelHeight,
                source.DpiX,
                source.DpiY,
                source.Format,
                null,
                pixels,
                stride);
        }

    }
}
