using System.Windows.Controls;

namespace SMSBackup.Controls
{
    /// <summary>
    /// A page that can host a dialog on its root panel.
    /// </summary>
    public interface IDialogable
    {
        Panel RootPanel { get; }
    }
}
