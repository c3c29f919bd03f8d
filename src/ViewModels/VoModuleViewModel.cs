/*
 * Drives the picture-capture module screen: it creates the test view model that holds the pictures
 * and cameras, makes it the selected test, and builds the toolbar actions and the capture tool
 * control bound to it. Save and open choose between a single picture and a whole session file by
 * the chosen file's extension alone. Module commands for capture, pause, delete and side flipping
 * go to the test view model or the ear side, and unhandled ones go to the base class.
 */
using Common.Config.TestSettings.Vo;
using Common.Data.Vo;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SuiteTools;
using Microsoft.Win32;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Modules.VoModule.Views;
using System;
using System.IO;
using System.Linq;
using System.Windows.Data;
using Common.Interfaces.Data;


namespace Modules.VoModule.ViewModels
{
    public class VoModuleViewModel : BaseModuleViewModel
    {
        /// <summary>
        /// Separate controller that starts at Undefined; Activate copies a side into it from the
        /// base controller each time the module becomes active.
        /// </summary>
        private readonly EarsideController m_earsideController = new EarsideController(null, Earside.Undefined);
        /// <summary>
        /// Also decides whether a chosen file is a picture: see IsPictureFile.
        /// </summary>
        internal const string PictureExtensions = "*.jpg;*.jpeg;*.bmp;*.png;*.gif;*.tif;*.tiff";
        private readonly VoSettings m_settings;
        private readonly VoTestViewModel m_voTestViewModel;

        public VoModuleViewModel(Module module)
            : base(module)
        {
            m_settings = m_moduleController.SettingsManager.GetSetting<VoSettings>();
            // The test view model must exist before the actions below, whose bindings use it as
            // their source.
            m_voTestViewModel = new VoTestViewModel(m_moduleController, this);
            SelectedTest = m_voTestViewModel;
            // Both camera actions share one toggle command and differ only in icon and in the test
            // view model flag each binds to.
            m_actions.Add(new BaseAction(null, VoTestViewModel.ToggleCamerasCommand, new VoCamera1Icon(), null, new Binding(nameof(VoTestViewModel.CanToggleCamera1)) { Source = VoTestViewModel }));
            m_actions.Add(new BaseAction(null, VoTestViewModel.ToggleCamerasCommand, new VoCamera2Icon(), null, new Binding(nameof(VoTestViewModel.CanToggleCamera2)) { Source = VoTestViewModel }));
            m_extraActions.Add(new BaseAction(null, VoTestViewModel.ShowWdmPropsCommand, new VoAdjustmentsIcon(), new Binding(nameof(VoTestViewModel.IsValidCamera)) { Source = VoTestViewModel }, null));
            m_toolControls = new VideoCaptureControl(m_voTestViewModel);
        }

        public override IEarsideController EarsideController
        {
            get { return m_earsideController; }
        }


        #region Properties

        public VoSettings Settings
        {
            get { return m_settings; }
        }

        public VoTestViewModel VoTestViewModel
        {
            get { return m_voTestViewModel; }
        }

        #endregion

        public override void Activate()
        {
            // The side is copied before base.Activate runs, with Left passed as the fallback
            // value.
            m_earsideController.Earside = base.EarsideController.Earside.SingleOrDefault(Earside.Left);
            base.Activate();
        }

        protected override void SaveToFile()
        {
            try
            {
                IFileExportImport fileExportImport = SuiteProps.Resolve<IFileExportImport>();
                var dlg = new SaveFileDialog
                {
                    DefaultExt = fileExportImport.DefaultExtension,
                    OverwritePrompt = true,
                    AddExtension = true,
                    ValidateNames = true,
                };

                // The picture filter is offered only while a picture is selected; with none, the
                // dialog lists the default filter alone, replaced by an empty string when it is
                // null.
                var image = VoTestViewModel.SelectedImage?.DataImage?.Image;
                if (image != null)
                {
                    // Filter entries come in description|pattern pairs, so the image files text is
                    // paired with the whole semicolon list of PictureExtensions as one pattern.
                    dlg.Filter = $"{fileExportImport.DefaultFilter}|{Resources.File_ImageFiles}|{PictureExtensions}";
                }
                else
                {
                    dlg.Filter = fileExportImport.DefaultFilter ?? "";
                }

                // Add allfiles filter
                dlg.Filter = $"{dlg.Filter}|{Resources.File_AllFiles} (*.*)|*";

                var result = dlg.ShowDialog();
                if (result == true)
                {
                    // A picture's extension saves the selected picture; anything else, no
                    // extension too, saves the whole session.
                    if (IsPictureFile(dlg.FileName))
                    {
                        VoTestViewModel.SavePicture(dlg.FileName);
                    }
                    else
                    {
                        fileExportImport.Save(dlg.FileName, GetSessionBasedOnTestsShown(), null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from resolving the exporter to saving, ends in an error box with
                // the exception message instead of propagating.
                SuiteProps.ErrorMessageBox(ex.Message);
            }
        }

        protected override void OpenFromFile()
        {
            try
            {
                IFileExportImport fileExportImport = SuiteProps.Resolve<IFileExportImport>();
                var dlg = new OpenFileDialog
                {
                    DefaultExt = fileExportImport.DefaultExtension,
                    Filter = $"{fileExportImport.DefaultFilter}|{Resources.File_ImageFiles}|{PictureExtensions}|{Resources.File_AllFiles} (*.*)|*",
                    CheckFileExists = true
                };
                var result = dlg.ShowDialog();

                if (result == true)
                {
                    // Same extension test as in SaveToFile.
                    if (IsPictureFile(dlg.FileName))
                    {
                        // Opened pictures start with no ear side assigned.
                        VoTestViewModel.LoadPicture(dlg.FileName, Earside.Undefined);
                    }
                    else
                    {
                        fileExportImport.Load(dlg.FileName, GetSessionBasedOnTestsShown());
                    }
                }
            }
            catch (Exception ex)
            {
                SuiteProps.ErrorMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// True when the name's extension is one of PictureExtensions, ignoring case.
        /// </summary>
        private static bool IsPictureFile(string fileName)
        {
            // Example: photo.JPG gives *.JPG, which matches *.jpg ignoring case; a name with no
            // extension gives just *, and archive.tar.gz gives *.gz, so both of those are false.
            var pattern = "*" + Path.GetExtension(fileName);
            return PictureExtensions.Split(';').Any(p => string.Equals(p, pattern, StringComparison.OrdinalIgnoreCase));
        }

        protected override bool CommandExecuter(Commands command)
        {
            // Returns true for each command handled here; any other goes to the base class, and
            // its result is returned.
            switch (command)
            {
                case Commands.VoCapture:
                    m_voTestViewModel.CaptureImage();
                    break;
                case Commands.VoCaptureCam1:
                    // Camera 1 captures are tagged Left and camera 2 captures are tagged Right.
                    m_voTestViewModel.CaptureImageEx(Earside.Left);
                    break;
                case Commands.VoCaptureCam2:
                    m_voTestViewModel.CaptureImageEx(Earside.Right);
                    break;
                case Commands.VoPause:
                    m_voTestViewModel.PauseCamera = !m_voTestViewModel.PauseCamera;
                    break;
                case Commands.VoDelete:
                    m_voTestViewModel.DeleteImage();
                    break;

                case Commands.FlipEars:
                    // Anything but Left, Undefined included, becomes Left, and Left becomes Right.
                    Earside = Earside == Earside.Left ? Earside.Right : Earside.Left;
                    break;

                default:
                    return base.CommandExecuter(command);
            }
            return true;
        }
    }
}
