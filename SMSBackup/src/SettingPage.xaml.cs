/*
 * Binds the settings page controls to SMSSetting.Instance in both directions. Each control is
 * first loaded from the stored value, then a handler writes every user change straight back, with
 * no separate save step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using SMSBackup.Core;

namespace SMSBackup
{
    public partial class SettingPage : PhoneApplicationPage
    {
        public SettingPage()
        {
            InitializeComponent();
            PageTransitionService.AddSlideTransition(this);

            // Each control's starting value is set before its handler is attached, so loading the
            // stored value does not write it back. The picker index is cast to SMSSortingOption,
            // so the picker's item order must match the enum.
            this.LPSortingOption.SelectedIndex = (int)SMSSetting.Instance.SortingOption;
            this.LPSortingOption.SelectionChanged += (o, e) =>
            {
                SMSSetting.Instance.SortingOption = (SMSSortingOption)this.LPSortingOption.SelectedIndex;
            };

            // The language is stored as the raw picker index, not as an enum.
            this.LPLanguages.SelectedIndex = SMSSetting.Instance.DisplayLanguage;
            this.LPLanguages.SelectionChanged += (o, e) =>
            {
                SMSSetting.Instance.DisplayLanguage = this.LPLanguages.SelectedIndex;
            };

            this.tsExportOption.IsChecked = SMSSetting.Instance.ApplyFilterWhenExport;
            this.tsExportOption.Checked += (o, e) =>
                {
                    SMSSetting.Instance.ApplyFilterWhenExport = true;
                };
            this.tsExportOption.Unchecked += (o, e) =>
                {
                    SMSSetting.Instance.ApplyFilterWhenExport = false;
                };

            this.cbTryFixTime.IsChecked = SMSSetting.Instance.TryFixTime;
            this.cbTryFixTime.Checked += (o, e) =>
                {
                    SMSSetting.Instance.TryFixTime = true;
                };
            this.cbTryFixTime.Unchecked += (o, e) =>
                {
                    SMSSetting.Instance.TryFixTime = false;
                };

            this.sliderMaxFileOperationTime.Value = SMSSetting.Instance.MaxFileOperationTime;
            this.tbMaxFileOperationTime.Text = SMSSetting.Instance.MaxFileOperationTime.ToString();
            // The slider value is truncated to int before it is stored, so 12.7 becomes 12, and
            // the text box shows the stored int rather than the raw slider value.
            this.sliderMaxFileOperationTime.ValueChanged += (o, e) =>
                {
                    SMSSetting.Instance.MaxFileOperationTime = (int)sliderMaxFileOperationTime.Value;
                    this.tbMaxFileOperationTime.Text = SMSSetting.Instance.MaxFileOperationTime.ToString();
                };

            this.sliderUpdateFrequency.Value = SMSSetting.Instance.UpdateFrequency;
            this.tbUpdateFrequency.Text = SMSSetting.Instance.UpdateFrequency.ToString();
            // Same truncation and display as the file operation slider.
            this.sliderUpdateFrequency.ValueChanged += (o, e) =>
                {
                    SMSSetting.Instance.UpdateFrequency = (int)sliderUpdateFrequency.Value;
                    this.tbUpdateFrequency.Text = SMSSetting.Instance.UpdateFrequency.ToString();
                };
        }
    }
}
