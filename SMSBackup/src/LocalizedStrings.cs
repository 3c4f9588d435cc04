/*
 * Hands out one static AppResources instance, shared by every LocalizedStrings object.
 */
using System.Resources;

namespace SMSBackup
{
    public class LocalizedStrings
    {
        public LocalizedStrings()
        {
        }

        private static AppResources localizedResources = new AppResources();

        public AppResources LocalizedResources { get { return localizedResources; } }
    }
}
