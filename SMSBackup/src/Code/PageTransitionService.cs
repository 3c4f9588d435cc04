using Microsoft.Phone.Controls;

namespace SMSBackup.Code
{
    /// <summary>
    /// Adds the page transitions shared by the app's pages.
    /// </summary>
    public static class PageTransitionService
    {
        /// <summary>
        /// The page slides in from the right and out to the left going forward, and back the other way.
        /// </summary>
        public static void AddSlideTransition(PhoneApplicationPage page)
        {
            TransitionService.SetNavigationInTransition(page, new NavigationInTransition
            {
                Backward = new SlideTransition { Mode = SlideTransitionMode.SlideRightFadeIn },
                Forward = new SlideTransition { Mode = SlideTransitionMode.SlideLeftFadeIn }
            });
            TransitionService.SetNavigationOutTransition(page, new NavigationOutTransition
            {
                Backward = new SlideTransition { Mode = SlideTransitionMode.SlideRightFadeOut },
                Forward = new SlideTransition { Mode = SlideTransitionMode.SlideLeftFadeOut }
            });
        }
    }
}
