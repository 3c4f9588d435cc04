/*
 * Maps an SMSDirection to one of two shared icons for one-way data binding.
 */
using System;
using System.Windows.Data;
using SMSBackup.Core;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace SMSBackup.Converters
{
    public class SMSDirectionToImageConverter : IValueConverter
    {

        /// <summary>
        /// Both images are created once in static fields and returned to every binding, so each
        /// call hands back one of the same two instances.
        /// </summary>
        private static ImageSource imageSend = new BitmapImage(new Uri("msg_send.png", UriKind.Relative));
        private static ImageSource imageReceive = new BitmapImage(new Uri("msg_receive.png", UriKind.Relative));

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed SMSDirection; null or any other type makes this cast
            // throw.
            SMSDirection dir = (SMSDirection)value;
            // Any direction other than Receive gets the send icon.
            if (dir != SMSDirection.Receive)
            {
                return imageSend;
            }
            else
            {
                return imageReceive;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
