#nullable enable
using System;
using System.Windows.Data;

namespace ZalnoNia;

public class MyRealToDateTimeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null)
        {
            return null;
        }

        DateTime defaultDateTime = DateTime.SpecifyKind(new DateTime(2000, 1, 1, 0, 0, 0), DateTimeKind.Unspecified);

        double secondsOfDay = 0.0;
        try
        {
            secondsOfDay = System.Convert.ToDouble(value);
        }
        catch (Exception)
        {
            return defaultDateTime;
        }

        if (double.IsNaN(secondsOfDay) || double.IsInfinity(secondsOfDay))
        {
            return defaultDateTime;
        }

        // Shifts the result by half a second, so 3600 gives the base time plus 1 hour 0.5 seconds.
        secondsOfDay += 0.5;

        // Clamp to DateTime bounds so an out-of-range value can't surface as
        // ArgumentOutOfRangeException from AddSeconds.
        double maxSeconds = (DateTime.MaxValue - defaultDateTime).TotalSeconds;
        double minSeconds = (DateTime.MinValue - defaultDateTime).TotalSeconds;
        // The clamp is applied after the half-second shift, so very large values such as 1e300 end
        // at DateTime.MaxValue.
        if (secondsOfDay > maxSeconds)
        {
            secondsOfDay = maxSeconds;
        }
        else if (secondsOfDay < minSeconds)
        {
            secondsOfDay = minSeconds;
        }

        defaultDateTime = defaultDateTime.AddSeconds(secondsOfDay);
        return defaultDateTime;
    }

    /// <summary>
    /// Always throws, so a binding that uses this converter can never write back to its source.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
