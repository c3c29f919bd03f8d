// Stand-in for the suite's data and settings libraries: the video otoscopy data set and picture,
// the module's settings and the localized texts VoModule reads.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using Common.Data.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Vo
{
    public enum VoDataType
    {
        FromCamera,
        LoadedFromDisk,
        Ear,
        HearingAid,
        Portrait
    }

    /// <summary>
    /// One picture with its side, type, label, time and print mark.
    /// </summary>
    public class VoDataImage : BaseViewModel
    {
        private Bitmap m_image;
        private VoDataType m_voType;
        private Earside m_earside;
        private string m_label;
        private DateTime m_created = DateTime.Now;
        private bool m_isSelected;

        public Bitmap Image
        {
            get { return m_image; }
            set { SetProperty(value, ref m_image); }
        }

        public VoDataType VOType
        {
            get { return m_voType; }
            set { SetProperty(value, ref m_voType); }
        }

        public Earside Earside
        {
            get { return m_earside; }
            set { SetProperty(value, ref m_earside); }
        }

        public string Label
        {
            get { return m_label; }
            set { SetProperty(value, ref m_label); }
        }

        public DateTime Created
        {
            get { return m_created; }
            set { SetProperty(value, ref m_created); }
        }

        /// <summary>
        /// Marked for printing.
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }
            set { SetProperty(value, ref m_isSelected); }
        }
    }

    /// <summary>
    /// The pictures of one session side.
    /// </summary>
    public class VoDataSet : ObservableCollection<VoDataImage>, IDataSet
    {
        private bool m_hadData;

        public TestId TestId
        {
            get { return TestId.VideoOtoscopy; }
        }

        public bool HasData
        {
            get { return Count > 0; }
        }

        /// <summary>
        /// Public, so that owners hear when HasData changes.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            base.OnCollectionChanged(args);
            if (HasData != m_hadData)
            {
                m_hadData = HasData;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasData)));
            }
        }
    }
}

namespace Common.Config.TestSettings.Vo
{
    public class CameraSetting
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }

    public class VoSettings
    {
        public CameraSetting MainSetting { get; } = new CameraSetting();
        public CameraSetting SecondarySetting { get; } = new CameraSetting();

        /// <summary>
        /// The camera driver's video quality, as a number.
        /// </summary>
        public int VideoQuality { get; set; } = 1;
    }
}

namespace Common.Localization.Properties
{
    public static class Resources
    {
        public static string Portrait { get { return "Portrait"; } }
        public static string Ear { get { return "Ear"; } }
        public static string HearingAid { get { return "Hearing aid"; } }
        public static string File_ImageFiles { get { return "Image files"; } }
        public static string File_AllFiles { get { return "All files"; } }
        public static string VideoSource { get { return "Video source"; } }
        public static string VideoFormat { get { return "Video format"; } }
        public static string VideoAdjustments { get { return "Video adjustments"; } }
        public static string Setup { get { return "Setup"; } }
    }
}
