/*
 * Maps a nullable bool to WPF Visibility in inverted form, so true hides the bound element while
 * false or null shows it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Installer
{
    [ValueConversion(typeof(bool?), typeof(Visibility))]
    public sealed class NullableBoolToVisibilityConverter : IValueConverter
    {
        public NullableBoolToVisibilityConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value casts to a null bool?, and null == true is false, so it gives Visible;
            // a non-bool value makes the cast throw.
            return(bool?)value == true ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                return true;
            }

            // Collapsed and Hidden both map back to true.
            return(Visibility)value != Visibility.Visible;
        }
    }
}
