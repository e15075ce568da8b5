/*
 * Two WPF value converters. One inverts a boolean in both directions and treats any non-bool value
 * as false. The other returns a scale factor that, multiplied by the bound value, brings it within
 * Min and Max.
 */
using System.Windows.Data;
using System;
using System.Linq;
using System.Globalization;

namespace ZalnoNia
{
    public sealed class BooleanToNotBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool b = false;
            // A null or non-bool value counts as false, so it converts to true.
            if (value is bool)
            {
                b = (bool)value;
            }
            return !b;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool b = false;
            if (value is bool)
            {
                b = (bool)value;
            }
            return !b;
        }
    }

    public class ZoomClampCompensation : IValueConverter
    {
        public double Min { get; set; } = 0.5;
        public double Max { get; set; } = 1.0;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double natural = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // Zero or a negative value returns 1.0, which avoids dividing by zero.
            if (natural <= 0) return 1.0;
            // With the defaults, 2.0 clamps to 1.0 and returns 1.0 / 2.0 = 0.5, so 2.0 × 0.5 lands
            // on Max; 0.25 returns 0.5 / 0.25 = 2.0.
            return Math.Min(Math.Max(natural, Min), Max) / natural;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
