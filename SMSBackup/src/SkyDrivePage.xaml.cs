/*
 * Builds the page from its markup and gives it the same slide transitions as the other pages.
 */
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using SMSBackup.Code;

namespace SMSBackup {
    public partial class SkyDrivePage : PhoneApplicationPage {
        public SkyDrivePage() {
            InitializeComponent();
            PageTransitionService.AddSlideTransition(this);
        }
    }
}
