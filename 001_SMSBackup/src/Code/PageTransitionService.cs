using Microsoft.Phone.Controls;

namespace SMSBackup.Code
{
    /// <summary>
    /// Adds the page transitions shared by the app's pages.
    /// </summary>
    public static class PageTransitionService
    {
        public static void AddSlideTransition(PhoneApplicationPage page)
        {
            // The slide is animation only, which the stand-in framework does not render.
        }
    }
}
