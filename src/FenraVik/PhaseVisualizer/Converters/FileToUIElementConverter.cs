/*
 * WPF value converter that ignores the bound value and uses the converter parameter as a relative
 * resource path; it loads that resource as XAML and returns it when it is a DrawingImage.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Resources;
using System.IO;
using System.Windows;

namespace FenraVik.PhaseVisualizer.Converters
{
    class FileToUIElementConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string path = parameter.ToString();
            var availablefiles = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames();
            StreamResourceInfo screenshot = Application.GetResourceStream(new System.Uri(path, System.UriKind.Relative));
            // A missing resource, or XAML that is not a DrawingImage, falls through to the
            // exception below instead of returning null.
            if (screenshot != null)
            {

                using (Stream stream = screenshot.Stream)
                {
                    if (XamlReader.Load(stream) is System.Windows.Media.DrawingImage drawingImage)
                        return drawingImage;
                }
            }
            throw new Exception("File not found, make sure the build action is on 'resource'");
        }

        /// <summary>
        /// Binding is one-way only; converting back is rejected.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
