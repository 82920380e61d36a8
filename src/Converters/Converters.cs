/*
 * Value converters for bindings. One turns text into a has-content flag, one turns a subscription
 * flag into a label, one turns a hex colour string into a Color, and one flips a boolean. Only the
 * flip converts back.
 */
using System.Globalization;

namespace solver.mandi.app.ui.Converters
{
    public class StringNotEmptyConverter : IValueConverter
    {
        /// <summary>
        /// Whitespace-only text counts as empty, and a non-string value is read as null, so both
        /// give false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => !string.IsNullOrWhiteSpace(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    public class BoolToSubscriptionTextConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed true gives Premium; null or any other value reads Free.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? "Premium" : "Free";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    public class StringToColorConverter : IValueConverter
    {
        /// <summary>
        /// A null or non-string value falls back to black, #000000.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Color.FromArgb(value as string ?? "#000000");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    public class InverseBoolConverter : IValueConverter
    {
        /// <summary>
        /// Anything other than exactly true, including null or a non-bool, becomes true.
        /// ConvertBack applies the same rule.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is not true;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is not true;
    }
}
