/*
 * Contract for loading and saving the application's settings.
 */
namespace SMSBackup.Core {
    public interface ISettingService {
        void LoadSetting();
        void SaveSetting();
    }
}
