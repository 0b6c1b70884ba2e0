using System;
using System.Globalization;
using System.Windows.Data;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// The tool window's height less its 80 px top bar: the height left to the chat and to the
    /// panels laid over it (MyToolWindowControl.UpdateRtbChatHeight adds the 80 back for those).
    /// </summary>
    public class HeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value - 80;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value + 80;
        }
    }
}
