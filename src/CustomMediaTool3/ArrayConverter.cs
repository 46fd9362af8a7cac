using System;
using System.Globalization;
using System.Windows.Data;

namespace CustomMediaTool3
{
    /// <summary>
    /// MultiBinding の値を配列のままコマンドパラメータとして渡すコンバータ
    /// </summary>
    public class ArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // WPF may reuse the array it passes in, so a copy is handed on.
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
