using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using cs_net_lib.Loc;
using Localization = cs_net_lib.Loc.Localization;

namespace FenraVik.AssemblyViewer.Converters
{
    /// <summary>
    /// Конвертер для получения локализованной подписи поля
    /// </summary>
    public class ConvertToMain : IValueConverter
    {
        /// <summary>
        /// Возвращает локализованную подпись по названию поля
        /// </summary>
        /// <param name="value"> Название поля </param>
        /// <returns> Локализованная подпись </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The checks go in order and use substring matching, so a value containing several of
            // these names gets the first match.
            if (value.ToString().Contains("AssemblyName"))
            {
                return Localization.GetText("STR_ASSEMBLY_NAME"); // Имя
            }

            if (value.ToString().Contains("AssemblyPosition"))
            {
                return Localization.GetText("STR_ASSEMBLY_POSITION"); // Позиция
            }

            if (value.ToString().Contains("AssemblyLevel"))
            {
                return Localization.GetText("STR_ASSEMBLY_LEVEL"); // Уровень
            }

            // Any value that matches none of the names falls back to the part layer label; a null
            // value throws before reaching this.
            return Localization.GetText("STR_PART_INFO_LAYER"); // Слой
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The reverse conversion returns the label text unchanged, and the cast throws for
            // non-string values.
            return (string)value;
        }
    }
}
