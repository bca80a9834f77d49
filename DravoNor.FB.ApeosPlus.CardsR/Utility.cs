/*
 * Doubles underscores so that text shown in WPF labels is not treated as an access-key marker. The
 * binding converter applies the same escaping in one direction only.
 */
using DravoNor.FB.ApeosPlus.CardsR.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    public static class Utility
    {
        /// <summary>
        /// WPF用のUnderscoreエスケープ文字列を作り出す。
        /// </summary>
        /// <param name="originalString"></param>
        /// <returns></returns>
        public static string GetWpfUnderscoreEscapeString(string originalString)
        {
            // For example "a_b" becomes "a__b"; null becomes "".
            return (originalString ?? "").Replace("_", "__");
        }
    }

    public class WpfDisplayStringConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The cast accepts a string or null; any other value type throws InvalidCastException.
            return Utility.GetWpfUnderscoreEscapeString((string)value);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Conversion back is unsupported, so this converter only works with one-way bindings.
            throw new NotSupportedException();
        }
    }
}
