/*
 * Drives the video-otoscopy test screen: it runs a WDM camera stream inside a native window host,
 * captures still images and video, loads, saves and pastes pictures, and files every image under
 * the left or right ear's data set. Each ear's VoDataSet lives in a two-slot array that
 * UpdateDataSet fills from the module's sessions. Those data sets are wrapped into image view
 * models and merged into one collection, with a date-sorted view on top. Activate builds the
 * camera, device watcher and session subscriptions, and Deactivate tears them down. Meanwhile
 * setup, dialog and device-arrival events reopen, start or stop the stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Localization.Properties;
using Microsoft.Win32;
using Modules.BaseModule.ViewModels;
using Modules.VoModule.ViewModels.Setup;
using Modules.VoModule.Views;
using ToolsClr;
using WDM;
using Common.Config.TestSettings.Vo;
using Common.Data.Common;
using Common.Data.Vo;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using AvailableWdmProperty = System.Tuple<string, System.Windows.Input.ICommand>;
using Image = System.Windows.Controls.Image;

namespace Modules.VoModule.ViewModels
{
    public class VoTestViewModel : BaseTestViewModel, IDisposable
    {
        /// <summary>
        /// Read-only view over m_imageVms ordered by each image's Created timestamp, oldest first.
        /// </summary>
        private readonly SortedObservableCollection<VoImageViewModel> m_sortedImages;
        /// <summary>
        /// Merges one collection per ear; UpdateDataSet puts the left and right wrappers into their
        /// own slots so Images shows both ears together.
        /// </summary>
        private readonly MergingObservableCollection<VoImageViewModel> m_imageVms;
        private readonly VoModuleViewModel m_voModuleViewModel;
        private VoImageViewModel m_selectedImage;
        /// <summary>
        /// Remembers the most recent non-null selection so UpdateDataSet can clear IconImage when
        /// that ear's data is reloaded.
        /// </summary>
        private VoImageViewModel m_lastSelectedImage;
        private VoSetupViewModel m_setupViewModel;
        /// <summary>
        /// One data set per ear, indexed by Earside.Index(); a slot stays null until UpdateDataSet
        /// runs for that ear, so StoreImage and GetVoDataSet depend on Activate having filled both.
        /// </summary>
        private readonly VoDataSet[] m_dataSet = new VoDataSet[2];
        private Image m_currentImage;
        private Image m_iconImage;
        private DeviceChangeWatcher m_deviceWatcher;
        private bool m_showCamera = true;
        private double m_scale = 1.0;
        private VoTestView m_voTestView;
        private WdmHwndHost m_wdmHwndHost;
        private WdmDevice m_wdm;
        /// <summary>
        /// Raw requested camera slot (0 main, 1 secondary); the CameraIndex setter rewrites it with
        /// the normalized value.
        /// </summary>
        private int m_cameraIndex;
        private bool m_showImageSettings;
        private bool m_showWdmProps;
        private readonly ObservableCollection<AvailableWdmProperty> m_availableWdmProps = new ObservableCollection<AvailableWdmProperty>();

        public VoTestViewModel(IModuleController moduleController, VoModuleViewModel voModuleViewModel)
            : base(moduleController, TestId.VideoOtoscopy)
        {
            m_voModuleViewModel = voModuleViewModel;
            voModuleViewModel.PropertyChanged += OnVoModuleViewModelPropertyChanged;
            m_imageVms = new MergingObservableCollection<VoImageViewModel>();
            m_sortedImages =
                new SortedObservableCollection<VoImageViewModel>(m_imageVms,
                    (first, second) => first.DataImage.Created.CompareTo(second.DataImage.Created));

            ShowCameraCommand = new ManualCommand(() => { ShowCamera = true; });
            // Capture and video commands are enabled only while a camera is open; the
            // IsValidCamera setter calls Update on them so the UI re-queries this condition.
            CaptureImageCommand = new ManualCommand(CaptureImage, () => IsValidCamera);
            CaptureVideoCommand = new ManualCommand(StartCaptureVideo, () => IsValidCamera);
            StopCaptureVideoCommand = new ManualCommand(() => StopCaptureVideo(), () => IsCapturingVideo);
            // Toggles between Left and Right; any other current value, such as Both or Undefined,
            // becomes Left.
            SwitchEarsideCommand = new ManualCommand(() =>
                                                     VoModuleViewModel.Earside =
                                                         (VoModuleViewModel.Earside == Earside.Left) ? Earside.Right : Earside.Left);
            ShowWdmPropsCommand = new ManualCommand(() => ShowWdmProps = !ShowWdmProps);
            ToggleCamerasCommand = new ManualCommand(ToggleCameras);
            DeleteImageCommand = new GenericManualCommand<VoImageViewModel>(DeleteImage);
            // With an image argument, that image is selected first, which also switches the view
            // away from the live camera; a null argument only toggles the settings panel.
            ShowImageSettingsCommand = new GenericManualCommand<VoImageViewModel>((value) =>
                                                                             {
                                                                                 if (value != null)
                                                                                     SelectedImage = value;
                                                                                 ShowImageSettings = !ShowImageSettings;
                                                                             });
            LoadPictureCommand = new Command(LoadPicture);
            // Saving is offered only when the selected image actually holds a bitmap.
            SavePictureCommand = new Command(SavePicture, () => SelectedImage?.DataImage?.Image != null);
            IsSelectedCommand = new GenericManualCommand<VoImageViewModel>(SelectImageForPrint);
        }


        public override IEarsideController EarsideController
        {
            get { return m_voModuleViewModel.EarsideController; }
        }

        public VoSettings VoSettings
        {
            get { return m_voModuleViewModel.Settings; }
        }

        #region Camera

        /// <summary>
        /// Handles callbacks from the camera device. CaptureLeft goes through CaptureImage, so the
        /// Ctrl key and the current ear side apply to it. CaptureLeftEx and CaptureRight instead
        /// fix the side explicitly.
        /// </summary>
        private void OnWdmStatus(WdmDevice wdm, WdmDevice.Status st, string text)
        {
            switch (st)
            {
                case WdmDevice.Status.Closed:
                    // The device is gone, so any running video capture is ended without offering
                    // the save dialog.
                    StopCaptureVideo(true);
                    return;
                case WdmDevice.Status.MessageBox:
                    // Device messages are shown in the status line only during a video capture;
                    // StopCaptureVideo clears it again.
                    if (IsCapturingVideo)
                        StatusText = text;
                    break;
                case WdmDevice.Status.CaptureLeft:
                    CaptureImage();
                    break;
                case WdmDevice.Status.CaptureLeftEx:
                    CaptureImageEx(Earside.Left);
                    break;
                case WdmDevice.Status.CaptureRight:
                    CaptureImageEx(Earside.Right);
                    break;
                case WdmDevice.Status.IsCapturingLeft:
                case WdmDevice.Status.IsCapturingRight:
                case WdmDevice.Status.Captured:
                case WdmDevice.Status.CapturedLeft:
                case WdmDevice.Status.CapturedRight:
                default:
                    break;
            }
        }

        /// <summary>
        /// Reopens from scratch: any existing device is closed first, so repeated calls are safe to
        /// chain. Returns false when no camera is configured (CameraIndex is -1) or Open fails. On
        /// success it returns whether the stream started. The host window must already exist, which
        /// is why Activate and OnVoHwndCreated are the callers that open.
        /// </summary>
        private bool OpenWdmDevice()
        {
            CloseWdmDevice();
            if (CameraName == null)
                return false;
            using (new WaitCursor())
            {
                if (m_wdm == null)
                {
                    m_wdm = new WdmDevice();
                }
                if (m_wdm.Open(CameraName, CameraId, m_wdmHwndHost,
                               base.Configuration.CompanyName, base.Configuration.DataKey))
                {
                    // Status events are hooked only after a successful Open; CloseWdmDevice
                    // removes the same handler.
                    m_wdm.EStatusEvent += OnWdmStatus;
                    // The assigned value is ignored; setting it only refreshes the commands,
                    // notifications and property-page list from the current device state.
                    IsValidCamera = true;
                    return m_wdm.Start();
                }
            }
            IsValidCamera = false;
            return false;
        }

        private void CloseWdmDevice()
        {
            if (m_wdm != null)
            {
                using (new WaitCursor())
                {
                    // The handler is detached before Close, so a status raised while closing does
                    // not reach OnWdmStatus.
                    m_wdm.EStatusEvent -= OnWdmStatus;
                    m_wdm.Close();
                    m_wdm.Dispose();
                    m_wdm = null;
                    IsValidCamera = false;
                }
            }
        }

        /// <summary>
        /// Adds a bitmap to the data set of one ear and returns the new data item, or null for a
        /// null bitmap. An Undefined side falls back to the current Earside, so after the fallback
        /// the result is always Left or Right. The returned item lets callers find the matching
        /// view model in m_imageVms and select it.
        /// </summary>
        internal VoDataImage StoreImage(Bitmap bmp,
                                        Earside earside = Earside.Undefined,
                                        VoDataType voType = VoDataType.FromCamera)
        {
            if (bmp == null)
                return null;
            if (earside == Earside.Undefined)
                earside = Earside;
            earside = earside.SingleOrDefault(Earside.Left);  // return Left or Right for Undefined or Both

            var imageData = new VoDataImage { Image = bmp, VOType = voType, Earside = earside };
            // Adding to the data set is enough to show the image: the converter collection set up
            // in UpdateDataSet wraps it into a VoImageViewModel for Images.
            m_dataSet[earside.Index()].Add(imageData);
            return imageData;
        }

        /// <summary>
        /// Main entry point for capturing an image.
        /// Uses the current Earside setting; with Ctrl held down, starts a video capture instead.
        /// </summary>
        internal void CaptureImage()
        {
            if (KeyboardHelper.IsCtrlDown)
            {
                StartCaptureVideo();
            }
            else
                CaptureImageEx(VoModuleViewModel.Earside);
        }

        /// <summary>
        /// Explicitly specified earside.
        /// When no earside is provided, it uses the current Earside setting.
        /// </summary>
        internal void CaptureImageEx(Earside side = Earside.Undefined)
        {
            // While video is recording, the capture key acts as a stop (with the save dialog)
            // instead of grabbing a still.
            if (IsCapturingVideo)
            {
                StopCaptureVideo();
                return;
            }
            // When a stored picture is on screen, the first press only returns to the live camera;
            // a second press captures.
            if (m_showCamera)
            {
                if ((m_wdm != null) && m_wdm.IsValid())
                {
                    SuiteProps.StartWaitCursor();
                    try
                    {
                        var img = m_wdm.Capture();
                        if (img != null)
                        {
                            // Rotating 180 degrees and then flipping horizontally amounts to a
                            // vertical flip of the grabbed frame before it is stored.
                            img.RotateFlip(RotateFlipType.Rotate180FlipX);
                            StoreImage(img, side, VoDataType.FromCamera);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Capture failures are logged with their stack trace and shown to the
                        // user; nothing is stored in that case.
                        ErrorLogger.LogWithTime("VO Camera", ex.ToString());
                        SuiteProps.ErrorMessageBox(ex.Message);
                    }
                }
            }
            else
                ShowCamera = true;
        }

        private void ClipboardCopy()
        {
            if (SelectedImage?.DataImage?.Image == null)
                return;

            // Copies the displayed WPF source of the selected image rather than the GDI bitmap.
            var bmp = SelectedImage.Image.Source as System.Windows.Media.Imaging.BitmapSource;
            if (bmp != null)
            {
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        Clipboard.SetImage(bmp);
                    }
                    catch (ExternalException)
                    {
                        // ExternalException is what Clipboard raises when the clipboard cannot be
                        // opened; the loop waits 100 ms before its next call.
                        Thread.Sleep(100);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Tries up to ten times to read an image from the clipboard. A busy clipboard
        /// (ExternalException) waits 100 ms and any other error retries at once. The loop ends
        /// after the first pass that raises nothing, whether or not an image was present.
        /// </summary>
        private void ClipboardPaste()
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    if (Clipboard.ContainsImage())
                    {
                        var bmp = Clipboard.GetImage();
                        if (bmp != null)
                        {
                            // Pasted images go to the current ear side and are tagged as camera
                            // images, not as loaded from disk.
                            var imageData = StoreImage(bmp.BitmapSourceToBitmap(), Earside.Undefined, VoDataType.FromCamera);
                            if (imageData != null)
                            {
                                // If no wrapper matches, SelectedImage becomes null, which
                                // switches back to the live camera.
                                SelectedImage = m_imageVms.FirstOrDefault(vm => vm.DataImage == imageData);
                            }
                        }
                    }
                }
                catch (ExternalException)
                {
                    Thread.Sleep(100);
                    continue;
                }
                catch
                {
                    continue;
                }
                break;
            }
        }

        private void LoadPicture()
        {
            var dialog = new OpenFileDialog
            {
                DefaultExt = ".jpg",
                Filter = Resources.File_ImageFiles + "|" + VoModuleViewModel.PictureExtensions + "|" + Resources.File_AllFiles + " (*.*)|*",
                CheckFileExists = true
            };
            if (dialog.ShowDialog() == true)
                LoadPicture(dialog.FileName);
        }

        private void SavePicture()
        {
            if (SelectedImage?.DataImage?.Image == null)
                return;

            var dialog = new SaveFileDialog
            {
                DefaultExt = ".jpg",
                Filter = Resources.File_ImageFiles + "|" + VoModuleViewModel.PictureExtensions + "|" + Resources.File_AllFiles + " (*.*)|*",
                OverwritePrompt = true,
                AddExtension = true,
                ValidateNames = true
            };
            if (dialog.ShowDialog() == true)
                SavePicture(dialog.FileName);
        }

        /// <summary>
        /// Loads a file into the given ear side (current side when Undefined) and selects it. Any
        /// error, such as an unreadable or non-image file, is reported in a message box and nothing
        /// is stored.
        /// </summary>
        internal void LoadPicture(string path, Earside side = Earside.Undefined)
        {
            try
            {
                using (new WaitCursor())
                {
                    var bitmap = new Bitmap(path);
                    var imageData = StoreImage(bitmap, side, VoDataType.LoadedFromDisk);
                    if (imageData != null)
                    {
                        SelectedImage = m_imageVms.FirstOrDefault(vm => vm.DataImage == imageData);
                    }
                }
            }
            catch (Exception ex)
            {
                SuiteProps.ErrorMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// Writes the selected image to disk in a format picked from the file extension,
        /// case-insensitively. Examples: "ear.TIFF" becomes ".tiff" and saves as TIFF. An unknown
        /// extension like ".webp", or none at all, keeps the PNG default. JPEG goes through
        /// SaveAsJpeq with 90 as its second argument; every other format uses Bitmap.Save. Errors
        /// are shown in a message box.
        /// </summary>
        internal void SavePicture(string path)
        {
            try
            {
                if (SelectedImage?.DataImage?.Image == null)
                    return;

                using (new WaitCursor())
                {
                    var format = ImageFormat.Png;
                    switch(Path.GetExtension(path).ToLower())
                    {
                        case ".bmp":
                            format = ImageFormat.Bmp;
                            break;
                        case ".png":
                            format = ImageFormat.Png;
                            break;
                        case ".jpg":
                        case ".jpeg":
                            format = ImageFormat.Jpeg;
                            break;
                        case ".gif":
                            format = ImageFormat.Gif;
                            break;
                        case ".tif":
                        case ".tiff":
                            format = ImageFormat.Tiff;
                            break;
                    }

                    if (format == ImageFormat.Jpeg)
                        SelectedImage.DataImage.Image.SaveAsJpeq(path, 90);
                    else
                        SelectedImage.DataImage.Image.Save(path, format);
                }
            }
            catch (Exception ex)
            {
                SuiteProps.ErrorMessageBox(ex.Message);
            }
        }
        #endregion Camera

        #region Dataset

        /// <summary>
        /// Only the setup toggle needs action here; session and ear-side changes are listed but
        /// deliberately do nothing, since data sets follow the session collection instead.
        /// </summary>
        private void OnVoModuleViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "LeftSession":
                case "RightSession":
                case nameof(this.Earside):
                    break;
                case nameof(this.VoModuleViewModel.IsShowingSetup):
                    this.OnShowSetup(VoModuleViewModel.IsShowingSetup);
                    break;
            }
        }

        /// <summary>
        /// Showing starts the stream and re-measures the native host so it fits the placeholder.
        /// Hiding collapses the placeholder first and then stops the stream. Setup mode and any
        /// open dialog or message box both route through here.
        /// </summary>
        private void ShowVideoWindow(bool show)
        {
            if (show)
            {
                m_wdm?.Start();
                m_voTestView.VoHwndHostPlaceholder.Visibility = Visibility.Visible;
                m_wdmHwndHost.InvalidateMeasure();
            }
            else
            {
                m_voTestView.VoHwndHostPlaceholder.Visibility = Visibility.Collapsed;
                m_wdm?.Stop();
            }
        }

        /// <summary>
        /// Leaving setup re-applies the camera choice, because the setup may have changed the
        /// configured names. It reopens the device when none is open or when the open device's id
        /// no longer matches MainSetting.Id. Entering setup only hides the video.
        /// </summary>
        private void OnShowSetup(bool isSetup)
        {
            if (!isSetup)
            {
                // Self-assignment runs the setter, which normalizes the index against the possibly
                // edited settings and raises the toggle notifications.
                CameraIndex = CameraIndex;
                if (CameraName != null)
                    CheckWindowsAccess();
                if ((m_wdm == null) || !DeviceChangeWatcher.MatchDevices(m_wdm.GetId(), VoSettings.MainSetting.Id))
                {
                    CloseWdmDevice();
                    OpenWdmDevice();
                }
            }
            ShowVideoWindow(!isSetup);
        }

        public override Earside Earside
        {
            set { VoModuleViewModel.Earside = value; }
            get { return VoModuleViewModel.Earside; }
        }

        private ISession VoSession
        {
            get { return m_voModuleViewModel.Session[Earside.Index()]; }
        }

        /// <summary>
        /// Both and other dual-side values refresh each ear in turn; a single side loads that ear's
        /// session from the module.
        /// </summary>
        private void UpdateDataSet(Earside earside)
        {
            if (earside.IsLikeDualSide())
            {
                UpdateDataSet(Earside.Left);
                UpdateDataSet(Earside.Right);
            }
            else
                UpdateDataSet(m_voModuleViewModel.Session[earside.Index()]);
        }

        /// <summary>
        /// Binds one ear's data set to the given session. A null session falls back to the first
        /// VO-module session of the controller, and with none nothing changes. An existing
        /// VideoOtoscopy data set in the session is reused; otherwise a new empty one is created
        /// and added to the session. The ear's slot in the merged image collection is then replaced
        /// with wrappers over that data set.
        /// </summary>
        public override void UpdateDataSet(ISession session)
        {
            if (session == null)
                session = m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.VoModule);
            if (session == null)
                return;

            int ear = session.Earside.Index();
            var dataSet = (VoDataSet)session.FirstOrDefault(d => d.TestId == TestId.VideoOtoscopy);
            if (dataSet == null)
            {
                m_dataSet[ear] = new VoDataSet();
                session.Add(m_dataSet[ear]);
            }
            else
                m_dataSet[ear] = dataSet;
            m_imageVms.SetCollection(ear, new ConverterObservableCollection<VoDataImage, VoImageViewModel>(m_dataSet[ear], img => new VoImageViewModel(img, this), true));

            // Compares against the current Earside, not the ear just reloaded; when they match,
            // the remembered selection and icon are dropped.
            if (m_lastSelectedImage?.Earside == Earside)
            {
                m_lastSelectedImage = null;
                IconImage = null;
            }
            // Removing before adding keeps exactly one subscription when the same data set is
            // bound again.
            m_dataSet[ear].PropertyChanged -= OnDatasetChanged;
            m_dataSet[ear].PropertyChanged += OnDatasetChanged;
        }

        private void OnDatasetChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only HasData matters: it drives CanClearData.
                case nameof(VoDataSet.HasData):
                    OnPropertyChanged(nameof(CanClearData));
                    break;
            }
        }

        public IObservableCollection<VoImageViewModel> Images
        {
            get { return m_imageVms; }
        }


        public bool IsValidCamera
        {
            set
            {
                CaptureImageCommand.Update();
                CaptureVideoCommand.Update();
                OnPropertyChanged(nameof(IsValidCamera));
                OnPropertyChanged(nameof(IsReadyToCapture));
                OnPropertyChanged(nameof(IsReadyToRunLive));
                UpdateWdmProps();
            }
            // Derived from the device object, so it is false when no device exists or the device
            // reports itself invalid.
            get { return m_wdm != null && m_wdm.IsValid(); }
        }

        public string CameraName
        {
            get
            {
                // Index 0 reads the main camera setting, 1 the secondary one, and -1 means no
                // camera has a name.
                if (CameraIndex == -1)
                    return null;
                return CameraIndex != 0 ? VoSettings.SecondarySetting.Name : VoSettings.MainSetting.Name;
            }
        }

        public string CameraId
        {
            get
            {
                if (CameraIndex == -1)
                    return null;
                return CameraIndex != 0 ? VoSettings.SecondarySetting.Id : VoSettings.MainSetting.Id;
            }
        }

        /// <summary>
        /// The getter normalizes the requested slot to one whose camera has a name, preferring the
        /// request, then main, then secondary. Example: request 1 with an empty secondary name and
        /// main named gives 0. Both names empty gives -1. The setter stores the request, then
        /// overwrites it with that normalized result so m_cameraIndex and the getter agree.
        /// </summary>
        public int CameraIndex
        {
            get
            {
                if ((m_cameraIndex == 0) && !string.IsNullOrEmpty(VoSettings.MainSetting.Name))
                    return 0;
                if ((m_cameraIndex == 1) && !string.IsNullOrEmpty(VoSettings.SecondarySetting.Name))
                    return 1;
                if (!string.IsNullOrEmpty(VoSettings.MainSetting.Name))
                    return 0;
                if (!string.IsNullOrEmpty(VoSettings.SecondarySetting.Name))
                    return 1;
                return -1;
            }
            set
            {
                m_cameraIndex = value;
                m_cameraIndex = CameraIndex;
                OnPropertyChanged(nameof(CameraIndex));
                OnPropertyChanged(nameof(CanToggleCamera1));
                OnPropertyChanged(nameof(CanToggleCamera2));
            }
        }

        /// <summary>
        /// Offered only while the main camera is in use and a real secondary camera (not the "none"
        /// entry) is configured; CanToggleCamera2 is the mirror case.
        /// </summary>
        public bool CanToggleCamera1
        {
            get { return (m_cameraIndex == 0) && !string.IsNullOrEmpty(VoSettings.SecondarySetting.Name) &&
                         (VoSettings.SecondarySetting.Name != VoSetupViewModel.NoneCameraName); }
        }

        public bool CanToggleCamera2
        {
            get { return (m_cameraIndex == 1) && !string.IsNullOrEmpty(VoSettings.MainSetting.Name) &&
                         (VoSettings.MainSetting.Name != VoSetupViewModel.NoneCameraName); }
        }

        /// <summary>
        /// Switches between main and secondary. The setter's normalization can refuse the switch;
        /// for example, with index 0 and no secondary name it falls back to 0, and then no reopen
        /// happens. The device is reopened only when the index really changed.
        /// </summary>
        private void ToggleCameras()
        {
            var old = CameraIndex;
            if (old == 0)
                CameraIndex = 1;
            else if (old == 1)
                CameraIndex = 0;
            if (old != CameraIndex)
                OpenWdmDevice();
        }

        public bool IsReadyToCapture
        {
            // Ready to capture means the live view is shown and a valid camera is open;
            // IsReadyToRunLive is the opposite view with the same camera condition.
            get { return ShowCamera && IsValidCamera; }
        }

        public bool IsReadyToRunLive
        {
            get { return !ShowCamera && IsValidCamera; }
        }

        /// <summary>
        /// True: Show camera picture. False: Show selected picture
        /// </summary>
        public bool ShowCamera
        {
            get { return m_showCamera; }
            set
            {
                // The equality guard also stops recursion with SelectedImage, whose null
                // assignment sets ShowCamera back to true.
                if (value.Equals(m_showCamera)) return;
                m_showCamera = value;
                if (m_showCamera)
                    SelectedImage = null;
                OnPropertyChanged(nameof(ShowCamera));
                OnPropertyChanged(nameof(IsReadyToCapture));
                OnPropertyChanged(nameof(IsReadyToRunLive));
            }
        }

        public bool PauseCamera
        {
            // Reads as paused-off (false) whenever capture is not ready; the setter does nothing
            // in that state.
            get { return IsReadyToCapture && m_wdm.IsStarted(); }
            set
            {
                if (IsReadyToCapture)
                {
                    if (value)
                        m_wdm.Start();
                    else
                        m_wdm.Stop();
                }
            }
        }

        /// <summary>
        /// Selecting an image shows it instead of the live camera and keeps it as the last
        /// selection. CurrentImage gets a new Image element sharing the selected image's source, so
        /// the displayed control is not the one held by the view model. Clearing the selection
        /// returns to the live camera.
        /// </summary>
        public VoImageViewModel SelectedImage
        {
            set
            {
                if (Equals(value, m_selectedImage)) return;
                m_selectedImage = value;
                if (m_selectedImage != null)
                {
                    m_lastSelectedImage = m_selectedImage;
                    ShowCamera = false;
                    CurrentImage = new Image { Source = m_selectedImage.Image.Source };
                }
                else
                {
                    ShowCamera = true;
                }
                OnPropertyChanged(nameof(SelectedImage));
            }
            get { return m_selectedImage; }
        }

        public VoSetupViewModel SetupViewModel
        {
            get { return m_setupViewModel; }
        }

        public Image CurrentImage
        {
            set { SetProperty(value, ref m_currentImage); }
            get { return m_currentImage; }
        }

        public Image IconImage
        {
            set { SetProperty(value, ref m_iconImage); }
            get { return m_iconImage; }
        }

        public double Scale
        {
            set { SetProperty(value, ref m_scale); }
            get { return m_scale; }
        }

        public VoDataSet GetVoDataSet(Earside earside)
        {
            return m_dataSet[earside.Index()];
        }

        public SortedObservableCollection<VoImageViewModel> SortedImages
        {
            get { return m_sortedImages; }
        }

        public bool ShowImageSettings
        {
            set
            {
                if (value == m_showImageSettings)
                    return;
                m_showImageSettings = value;
                // Keyboard overriding is switched off for as long as the image settings panel is
                // open and restored when it closes.
                ModuleController.KeyboardOverrider.Disable = value;
                OnPropertyChanged(nameof(ShowImageSettings));
            }
            get { return m_showImageSettings; }
        }

        public bool ShowWdmProps
        {
            set { SetProperty(value, ref m_showWdmProps); }
            get { return m_showWdmProps; }
        }

        #endregion Dataset

        /// <summary>
        /// HWND of vo video window is created
        /// </summary>
        protected void OnVoHwndCreated(bool Created, IntPtr hWnd, IntPtr hParentWnd)
        {
            m_wdmHwndHost.EWindowCreated -= OnVoHwndCreated;
            if (Created)
                OpenWdmDevice();
            else
                CloseWdmDevice();
        }

        #region BaseTestViewModel

        /// <summary>
        /// Only Add and Replace of VO-module sessions rebind data sets, and only the first new item
        /// of each change is examined; removals and resets are ignored.
        /// </summary>
        private void OnCurrentSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var session = args.NewItems[0] as ISession;
                    if ((session != null) && (session.ModuleId == ModuleId.VoModule))
                        UpdateDataSet(session);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    session = args.NewItems[0] as ISession;
                    if ((session != null) && (session.ModuleId == ModuleId.VoModule))
                        UpdateDataSet(session);
                    break;
            }
        }
        private bool m_isWindowsAccessChecked;

        /// <summary>
        /// Check Window's general permission to access camera devices
        /// </summary>
        private void CheckWindowsAccess()
        {
            if (m_isWindowsAccessChecked) return;
            m_isWindowsAccessChecked = true;
            string path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\webcam";

            string value = (Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
                                                                    Microsoft.Win32.RegistryView.Registry64)?.OpenSubKey(path, false)?.GetValue("Value", "") as string);
            if ((value == "Deny") ||
                (Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, false)?
                                                         .GetValue("Value", "") as string == "Deny") ||
                (Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path + @"\NonPackaged", false)?
                                                         .GetValue("Value", "") as string == "Deny"))
            {
                SuiteProps.WarningMessageBox("Access to cameras is denied by Windows.\n\nPlease enable access in Windows Privacy Settings.");
                return;
            }

            object keyvalue = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
                                                                      Microsoft.Win32.RegistryView.Registry64)
                                                         ?.OpenSubKey(
                                                             @"SOFTWARE\Policies\Microsoft\Windows\AppPrivacy", false)
                                                         ?.GetValue("LetAppsAccessCamera", 0);
            if (keyvalue is int d && d == 2)
            {
                SuiteProps.WarningMessageBox("Access to cameras is disabled by Local Securrity Policies.\n\nContact your administratror.");
            }
        }

        /// <summary>
        /// Order matters. A default camera is preset before the index is set, so normalization can
        /// find a name. The device is opened here only if the native host window already exists;
        /// otherwise OnVoHwndCreated opens it later. Data sets for both ears are bound before the
        /// device watcher starts.
        /// </summary>
        public override void Activate(bool loadDefaults = true)
        {
            base.Activate(loadDefaults);
            PresetDefaultCamera();
            CameraIndex = 0;
            ShowCamera = true;
            if (CameraName != null)
                CheckWindowsAccess();
            if ((m_wdmHwndHost != null) && m_wdmHwndHost.IsValid())
            {
                OpenWdmDevice();
            }
            // Dialog visibility hides and shows the native video; removing first prevents a double
            // subscription across repeated activations.
            m_voModuleViewModel.ModuleController.DialogHelper.IsShowingDialogOrMessageBoxChanged -= DialogHelper_IsShowingDialogOrMessageBoxChanged;
            m_voModuleViewModel.ModuleController.DialogHelper.IsShowingDialogOrMessageBoxChanged += DialogHelper_IsShowingDialogOrMessageBoxChanged;
            // Paired with the removal in Deactivate; each Activate expects a Deactivate before the
            // next.
            m_moduleController.Sessions.CollectionChanged += OnCurrentSessionsCollectionChanged;
            UpdateDataSet(Earside.Both);
            m_deviceWatcher = new DeviceChangeWatcher();
            m_deviceWatcher.DeviceChangedEx += OnDeviceChanged;
            m_deviceWatcher.Start();
        }

        /// <summary>
        /// User moves away from module, when just deactivated
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            StopCaptureVideo(true);
            CloseWdmDevice();
            m_voModuleViewModel.ModuleController.DialogHelper.IsShowingDialogOrMessageBoxChanged -= DialogHelper_IsShowingDialogOrMessageBoxChanged;
            m_moduleController.Sessions.CollectionChanged -= OnCurrentSessionsCollectionChanged;
            if (m_deviceWatcher != null)
            {
                m_deviceWatcher.DeviceChangedEx -= OnDeviceChanged;
                m_deviceWatcher.Dispose();
                m_deviceWatcher = null;
            }
            base.Deactivate(resetTest);
        }

        /// <summary>
        /// Only arrivals are handled. A default camera is preset in case none was configured. The
        /// device is reopened only if one of the arrived ids matches the current CameraId. Both the
        /// reopen and the setup refresh are queued on the application dispatcher with BeginInvoke.
        /// </summary>
        private void OnDeviceChanged(bool arrived, IEnumerable<DeviceChangeWatcher.Device> devices)
        {
            if (arrived)
            {
                PresetDefaultCamera();
                if (string.IsNullOrEmpty(CameraName) || devices == null)
                    return;
                if (devices.Any(d => DeviceChangeWatcher.MatchDevices(d.Id, CameraId)))
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => OpenWdmDevice()));
                if (m_setupViewModel != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => m_setupViewModel.Refresh()));
                }
            }
        }

        private void DialogHelper_IsShowingDialogOrMessageBoxChanged(bool obj)
        {
            ShowVideoWindow(!obj);
        }

        /// <summary>
        /// The position is taken before removal, so after removal the same index points at the
        /// following image. Example: three images, the selected one at index 1 is deleted, and the
        /// former third image (now index 1) is selected. Deleting the last one selects the new
        /// last. Deleting the only one leaves the selection null and shows the camera. A
        /// non-selected image is removed without touching the selection.
        /// </summary>
        public void DeleteImage(VoImageViewModel image)
        {
            int n = m_imageVms.IndexOf(image);
            var old = m_selectedImage;
            // Removal goes through the owning ear's data set; m_imageVms follows through the
            // converter collection.
            m_dataSet[image.DataImage.Earside.Index()].Remove(image.DataImage);
            if (image == old)
            {
                if (n >= m_imageVms.Count)
                    SelectedImage = m_imageVms.LastOrDefault();
                else if (m_imageVms.Count > 0)
                    SelectedImage = m_imageVms[n];
                else
                    SelectedImage = null;
            }
        }

        public void DeleteImage()
        {
            if (m_selectedImage != null)
                DeleteImage(m_selectedImage);
        }

        private void ShowWdmPropPage(WdmDevice.PropPages page)
        {
            m_wdm.ShowProperties(page);
        }

        public ObservableCollection<AvailableWdmProperty> AvailableWdmProps
        {
            get { return m_availableWdmProps; }
        }

        /// <summary>
        /// Rebuilds the list of property pages offered by the current device. The list is cleared
        /// before the null check so it empties when there is no device. Each page appears only if
        /// the device reports it. Its command queues the page dialog on the current dispatcher
        /// instead of opening it inside the command call.
        /// </summary>
        private void UpdateWdmProps()
        {
            void _Add(WdmDevice.PropPages page, string name)
            {
                if (m_wdm.HaveProperties(page))
                    AvailableWdmProps.Add(new AvailableWdmProperty(name, new ManualCommand(() =>
                    {
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => ShowWdmPropPage(page)));
                    })));
            }

            AvailableWdmProps.Clear();
            if (m_wdm == null)
                return;
            _Add(WdmDevice.PropPages.Source, Resources.VideoSource);
            _Add(WdmDevice.PropPages.Format, Resources.VideoFormat);
            _Add(WdmDevice.PropPages.Adjustment, Resources.VideoAdjustments);
            _Add(WdmDevice.PropPages.Setup, Resources.Setup);
        }

        public override bool CanClearData
        {
            // Either ear having data enables clearing; unbound (null) slots count as empty.
            get { return ((m_dataSet[0]?.HasData == true) || (m_dataSet[1]?.HasData == true)); }
        }

        public override void ClearData()
        {
            m_dataSet[0]?.Clear();
            m_dataSet[1]?.Clear();
            OnPropertyChanged(nameof(CanClearData));
        }
        #endregion

        /// <summary>
        /// Toggles the print mark on the underlying data item; it does not change the on-screen
        /// selection.
        /// </summary>
        private void SelectImageForPrint(VoImageViewModel image)
        {
            image.DataImage.IsSelected = !image.DataImage.IsSelected;
        }

        #region Camera Device Selection

        private string[] KnownCameras { get; set; }

        /// <summary>
        /// Loaded at most once; later calls keep the cached array. It reads keys ID1, ID2 and so on
        /// from section "KnownDevices" in WDM.dat until the first missing key. Every value is split
        /// on commas and trimmed. Example: ID1 "A, B" and ID2 "C" with no ID3 give A, B, C.
        /// </summary>
        private void ReadKnownCameras()
        {
            if (KnownCameras != null)
                return;
            var settingsFile = new IniFile(Path.Combine(Configuration.ProtectedSettingsPath, "WDM.dat"));
            List<string> ids = new List<string>();
            int n = 1;
            while (true)
            {
                string value = settingsFile.ReadString("KnownDevices", $"ID{n}", null);
                if (value == null)
                    break;
                var data = value.Split(',');
                if ((data != null) && (data.Length > 0))
                    ids.AddRange(data);
                ++n;
            }
            KnownCameras = ids.Select(s => s.Trim()).ToArray();
        }

        /// <summary>
        /// Only when no main camera name is set (null, not empty), it picks the first known id in
        /// file order that appears, ignoring case, inside an enumerated device id. That device's
        /// name and id are written into the main setting. With no devices or no match the settings
        /// stay unchanged.
        /// </summary>
        private void PresetDefaultCamera()
        {
            if (VoSettings.MainSetting.Name == null)
            {
                ReadKnownCameras();

                var devices = WdmDevice.EnumerateDevices();
                if ((devices == null) || (devices.Count == 0))
                    return;

                if (KnownCameras != null)
                {
                    foreach (var knownId in KnownCameras)
                    {
                        var dev = devices.FirstOrDefault(d => !string.IsNullOrEmpty(d.Id) && d.Id.ContainsNoCase(knownId));
                        if (dev != null)
                        {
                            m_voModuleViewModel.Settings.MainSetting.Name = dev.Name;
                            m_voModuleViewModel.Settings.MainSetting.Id = dev.Id;
                            return;
                        }
                    }
                }
            }
        }
        #endregion Camera Device Selection

        #region Movie Creator

        /// <summary>
        /// Every recording goes to this one temp file; StopCaptureVideo moves it to the user's
        /// chosen path or deletes it.
        /// </summary>
        private string MovieFilePath
        {
            get { return Path.Combine(Path.GetTempPath(), "$MxStudioVideo.wmv"); }
        }

        /// <summary>
        /// A leftover temp file from an earlier recording is deleted first; a failed delete is
        /// ignored. IsCapturingVideo takes the device's own success result, so a refused start
        /// leaves recording off.
        /// </summary>
        private void StartCaptureVideo()
        {
            if (!IsValidCamera || IsCapturingVideo)
                return;
            SuiteProps.StartWaitCursor();
            if (File.Exists(MovieFilePath))
            {
                try
                {
                    File.Delete(MovieFilePath);
                }
                catch { }
            }
            IsCapturingVideo = m_wdm.StartCaptureVideo(MovieFilePath, (WdmDevice.VideoQuality)VoSettings.VideoQuality, true);
        }

        /// <summary>
        /// With doNotSave, used on device close and deactivation, the temp file is simply deleted.
        /// Otherwise the stream is stopped while the save dialog is open. Any existing target is
        /// deleted before the move, and the stream is restarted afterwards. The final delete clears
        /// the temp file if the dialog was cancelled or the move failed; after a successful move
        /// there is nothing left to delete.
        /// </summary>
        private void StopCaptureVideo(bool doNotSave = false)
        {
            if (!IsValidCamera || !IsCapturingVideo)
                return;
            SuiteProps.StartWaitCursor();

            m_wdm.StopCaptureVideo();
            IsCapturingVideo = false;
            StatusText = string.Empty;
            if (File.Exists(MovieFilePath))
            {
                if (!doNotSave)
                {
                    m_wdm.Stop();

                    var dialog = new SaveFileDialog
                    {
                        DefaultExt = ".wmv",
                        Filter = "(WMV)|*.wmv",
                        OverwritePrompt = true,
                        AddExtension = true,
                        ValidateNames = true
                    };
                    if (dialog.ShowDialog() == true)
                    {
                        try
                        {
                            if (File.Exists(dialog.FileName))
                                File.Delete(dialog.FileName);
                            File.Move(MovieFilePath, dialog.FileName);
                        }
                        catch (Exception ex)
                        {
                            SuiteProps.ErrorMessageBox(ex.Message);
                        }
                    }

                    m_wdm.Start();
                }

                try
                {
                    File.Delete(MovieFilePath);
                }
                catch { }
            }
        }

        public bool IsCapturingVideo
        {
            set
            {
                // The stop command is re-queried only when the value actually changed.
                if (SetProperty(value, ref m_isCapturingVideo))
                    StopCaptureVideoCommand.Update();
            }
            get { return m_isCapturingVideo; }
        }

        public string StatusText
        {
            set { SetProperty(value, ref m_statusText); }
            get { return m_statusText; }
        }

        private bool m_isCapturingVideo;
        private string m_statusText;

        #endregion Movie Creator

        #region Public properties

        public VoModuleViewModel VoModuleViewModel
        {
            get { return m_voModuleViewModel; }
        }

        public ManualCommand ShowCameraCommand
        {
            get;
        }
        public ICommand DeleteImageCommand
        {
            get;
        }

        public ManualCommand CaptureImageCommand
        {
            get;
        }

        public ManualCommand CaptureVideoCommand
        {
            get;
        }

        public ManualCommand StopCaptureVideoCommand
        {
            get;
        }

        public ICommand ShowWdmPropsCommand
        {
            get;
        }

        public ICommand ToggleCamerasCommand { get; }

        public ManualCommand SwitchEarsideCommand { get; }

        public ICommand ShowImageSettingsCommand { get; }

        public ICommand IsSelectedCommand { get; }

        public ICommand LoadPictureCommand { get; }

        public ICommand SavePictureCommand { get; }

        #endregion Public properties

        #region Commands

        /// <summary>
        /// Maps module-wide commands to this screen and returns true when handled, false to let
        /// others handle it. PlayStop only stops a running recording and never starts one; Play
        /// starts it.
        /// </summary>
        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                case Commands.PlayStop:
                    if (IsCapturingVideo)
                        StopCaptureVideo();
                    return true;

                case Commands.Play:
                    StartCaptureVideo();
                    return true;

                case Commands.LoadImage:
                    LoadPicture();
                    return true;

                case Commands.SaveImage:
                    SavePicture();
                    return true;

                case Commands.SaveSettings:
                    SavePicture();
                    return true;

                case Commands.ConsoleCopyVisible:
                    ClipboardCopy();
                    return true;

                case Commands.Paste:
                    ClipboardPaste();
                    return true;
            }
            return false;
        }

        #endregion Commands


        /// <summary>
        /// Creates the view and hosts the native video window in its placeholder. The host's
        /// creation event then opens the device. The view is kept so ShowVideoWindow can toggle the
        /// placeholder.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            var control = new VoTestView(this);
            m_wdmHwndHost = new WdmHwndHost(control.VoHwndHostPlaceholder);
            m_wdmHwndHost.EWindowCreated -= OnVoHwndCreated;
            m_wdmHwndHost.EWindowCreated += OnVoHwndCreated;

            m_voTestView = control;
            return control;
        }

        protected override ISetup GenerateSetup()
        {
            // Created on first request and reused afterwards, so later setup sessions share the
            // same instance.
            return m_setupViewModel ?? (m_setupViewModel = new VoSetupViewModel(m_voModuleViewModel.Settings));
        }

        /// <summary>
        /// Releases only the camera device; event subscriptions are undone by Deactivate.
        /// </summary>
        public void Dispose()
        {
            CloseWdmDevice();
        }

    }
}
