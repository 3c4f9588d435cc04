/*
 * Builds a Windows Phone page from its XAML layout, then registers a slide transition on it.
 */
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using SMSBackup.Code;

namespace SMSBackup {
    public partial class StatPage : PhoneApplicationPage {
        public StatPage() {
            InitializeComponent();
            PageTransitionService.AddSlideTransition (this);
        }
    }
}
