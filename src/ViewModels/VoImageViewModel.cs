/*
 * Wraps one captured picture for display, turning the data image's ear side and type into a
 * caption and a coloured border. Moving a picture to the other ear also moves it between the test
 * view model's per-side sets. The constructor subscribes to the data image's change events and
 * Dispose unsubscribes, so a disposed wrapper stops reacting to later changes. A side change,
 * whether set here or reported by the data image, goes through UpdateEarside, which must run after
 * the data image already holds the new side.
 */
using Common.Data.Vo;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.Interfaces.Enums;

namespace Modules.VoModule.ViewModels
{
    public class VoImageViewModel : BaseViewModel, IDisposable
    {
        private readonly VoDataImage m_dataImage;
        private Image m_image;
        private readonly VoTestViewModel m_voTestViewModel;
        private Brush m_borderBrush;

        public VoImageViewModel(VoDataImage dataImage, VoTestViewModel voTestViewModel)
        {
            m_dataImage = dataImage;
            m_dataImage.PropertyChanged += OnDataImagePropertyChanged;
            m_voTestViewModel = voTestViewModel;
            UpdateBorderBrush();
        }

        #region IDisposable

        public void Dispose()
        {
            if (m_dataImage != null)
            {
                m_dataImage.PropertyChanged -= OnDataImagePropertyChanged;
            }
        }

        #endregion

        /// <summary>
        /// An Earside change takes the full path in UpdateEarside, which already refreshes the
        /// caption and the border; a VOType change needs only those two refreshed; every other
        /// property is ignored.
        /// </summary>
        private void OnDataImagePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Earside":
                    UpdateEarside();
                    return;
                case "VOType":
                    break;
                default:
                    return;
            }
            UpdateBorderBrush();
            OnPropertyChanged("ImageText");
        }

        private void UpdateBorderBrush()
        {
            switch (m_dataImage.VOType)
            {
                case VoDataType.Ear:
                case VoDataType.HearingAid:
                    // Any side other than Left, Undefined included, gets red.
                    BorderBrush = Earside == Earside.Left ? Brushes.Blue : Brushes.Red;
                    return;
                case VoDataType.Portrait:
                    BorderBrush = Brushes.Green;
                    return;
                // Other types keep whatever brush they had, which is null when this runs from the
                // constructor.
                default:
                    return;
            }
        }

        public VoDataImage DataImage
        {
            get { return m_dataImage; }
        }

        private void UpdateEarside()
        {
            // Remove succeeds only while the picture still sits in the set of the side it left;
            // then it joins the new side's set and its wrapper in Images is reselected, with First
            // throwing if no wrapper holds this data image. When Remove fails, nothing moves and
            // only the notifications below go out.
            if (m_voTestViewModel.GetVoDataSet(m_dataImage.Earside.Opposite()).Remove(m_dataImage))
            {
                m_voTestViewModel.GetVoDataSet(m_dataImage.Earside).Add(m_dataImage);
                // Update selected image
                m_voTestViewModel.SelectedImage = m_voTestViewModel.Images.First(n => n.DataImage == m_dataImage);
            }
            OnPropertyChanged("Earside");
            OnPropertyChanged("ImageText");
            UpdateBorderBrush();
        }

        public Earside Earside
        {
            get { return m_dataImage.Earside; }
            set
            {
                if (value == m_dataImage.Earside)
                    return;
                m_dataImage.Earside = value;
                UpdateEarside();
            }
        }

        public Image Image
        {
            // Converted on first read and cached, so a later change to the data image's bitmap is
            // not shown.
            get { return m_image ?? (m_image = m_dataImage.Image.BitmapToControlImage()); }
        }

        public string ImageText
        {
            get
            {
                if (m_dataImage == null)
                    return null;
                var retVal = string.Empty;
                if (!string.IsNullOrEmpty(m_dataImage.Label))
                {
                    retVal = m_dataImage.Label + "\n";
                }
                switch (m_dataImage.VOType)
                {
                    case VoDataType.Portrait:
                        retVal += Resources.Portrait;
                        break;
                    case VoDataType.Ear:
                        retVal += Resources.Ear + ": ";
                        break;
                    case VoDataType.HearingAid:
                        retVal += Resources.HearingAid + ": ";
                        break;
                    default:
                        retVal += SuiteProps.ResourceEnumString(m_dataImage.VOType, false) + ": ";
                        break;
                }
                if (m_dataImage.VOType != VoDataType.Portrait)
                {
                    retVal +=SuiteProps.ResourceEnumString(m_dataImage.Earside, false);
                }
                // The result is an optional label and newline, then the type text, then for
                // non-portraits a colon and the side, then a comma and the creation time in the
                // general short date and time format.
                retVal += $", {m_dataImage.Created:g}";
                
                return retVal;
            }
        }

        public Brush BorderBrush
        {
            get { return m_borderBrush; }
            set { SetProperty(value, ref m_borderBrush); }
        }
    }
}
