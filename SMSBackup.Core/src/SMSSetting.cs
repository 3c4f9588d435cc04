using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace SMSBackup.Core {
    /// <summary>
    /// The user's settings and the import times, kept in one shared instance and saved to a file in
    /// isolated storage.
    /// </summary>
    public class SMSSetting : INotifyPropertyChanged, ISettingService {
        const string SettingFile = "SMSSetting.xml";

        public static readonly SMSSetting Instance = new SMSSetting();

        SMSSortingOption sortingOption = SMSSortingOption.SortByConversation;
        int displayLanguage;
        bool applyFilterWhenExport;
        bool tryFixTime;
        int maxFileOperationTime = 30;
        int updateFrequency = 10;
        DateTime lastImportTime;
        DateTime lastFileWriteTime;
        DateTime earliestSMSTime;
        DateTime latestSMSTime;
        bool isFullUnlock;

        /// <summary>
        /// Public for the serializer; the app uses Instance.
        /// </summary>
        public SMSSetting() {
        }

        public SMSSortingOption SortingOption {
            get { return sortingOption; }
            set { Set(ref sortingOption, value, "SortingOption"); }
        }
        /// <summary>
        /// 0 English, 1 Chinese.
        /// </summary>
        public int DisplayLanguage {
            get { return displayLanguage; }
            set { Set(ref displayLanguage, value, "DisplayLanguage"); }
        }
        public bool ApplyFilterWhenExport {
            get { return applyFilterWhenExport; }
            set { Set(ref applyFilterWhenExport, value, "ApplyFilterWhenExport"); }
        }
        /// <summary>
        /// Reads the delivery time as the message time.
        /// </summary>
        public bool TryFixTime {
            get { return tryFixTime; }
            set { Set(ref tryFixTime, value, "TryFixTime"); }
        }
        /// <summary>
        /// Seconds to wait for a copied file to become usable.
        /// </summary>
        public int MaxFileOperationTime {
            get { return maxFileOperationTime; }
            set { Set(ref maxFileOperationTime, value, "MaxFileOperationTime"); }
        }
        /// <summary>
        /// Hours after which a copy is made again.
        /// </summary>
        public int UpdateFrequency {
            get { return updateFrequency; }
            set { Set(ref updateFrequency, value, "UpdateFrequency"); }
        }
        public DateTime LastImportTime {
            get { return lastImportTime; }
            set { Set(ref lastImportTime, value, "LastImportTime"); }
        }
        public DateTime LastFileWriteTime {
            get { return lastFileWriteTime; }
            set { Set(ref lastFileWriteTime, value, "LastFileWriteTime"); }
        }
        public DateTime EarliestSMSTime {
            get { return earliestSMSTime; }
            set { Set(ref earliestSMSTime, value, "EarliestSMSTime"); }
        }
        public DateTime LatestSMSTime {
            get { return latestSMSTime; }
            set { Set(ref latestSMSTime, value, "LatestSMSTime"); }
        }
        /// <summary>
        /// True when the phone's store could be read directly.
        /// </summary>
        public bool IsFullUnlock {
            get { return isFullUnlock; }
            set { Set(ref isFullUnlock, value, "IsFullUnlock"); }
        }

        /// <summary>
        /// Reads the saved settings into this instance, or the defaults when none were saved.
        /// </summary>
        public void LoadSetting() {
            SMSSetting saved = new SMSSetting();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) {
                if (store.FileExists(SettingFile)) {
                    using (Stream stream = store.OpenFile(SettingFile, FileMode.Open, FileAccess.Read)) {
                        saved = (SMSSetting)new XmlSerializer(typeof(SMSSetting)).Deserialize(stream);
                    }
                }
            }
            // Through the setters, so listeners see every value that changes.
            SortingOption = saved.SortingOption;
            DisplayLanguage = saved.DisplayLanguage;
            ApplyFilterWhenExport = saved.ApplyFilterWhenExport;
            TryFixTime = saved.TryFixTime;
            MaxFileOperationTime = saved.MaxFileOperationTime;
            UpdateFrequency = saved.UpdateFrequency;
            LastImportTime = saved.LastImportTime;
            LastFileWriteTime = saved.LastFileWriteTime;
            EarliestSMSTime = saved.EarliestSMSTime;
            LatestSMSTime = saved.LatestSMSTime;
            IsFullUnlock = saved.IsFullUnlock;
        }

        public void SaveSetting() {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) {
                using (Stream stream = store.OpenFile(SettingFile, FileMode.Create, FileAccess.Write)) {
                    new XmlSerializer(typeof(SMSSetting)).Serialize(stream, this);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void Set<T>(ref T field, T value, string propertyName) {
            if (EqualityComparer<T>.Default.Equals(field, value)) {
                return;
            }
            field = value;
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
