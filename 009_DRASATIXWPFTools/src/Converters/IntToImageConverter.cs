/*
 * Maps a row status value to one of three small coloured icons, loaded as pack resources when the
 * converter is built. Convert looks the status up in that dictionary. LoadBitmapFromResource
 * builds a pack URI for any assembly's embedded resource, and GetImageSourceFromBitmap turns a GDI
 * bitmap into a WPF image by encoding it as PNG in memory. Converting back is not supported.
 */
using DRASATIX.WPF.Tools.Environment;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DRASATIX.WPF.Tools.Converters
{
    public class IntToImageConverter : IValueConverter
    {
        public enum ReportRowImage { Yellow, Red, Green, Ok, Delete, Exclamation, New }

        /// <summary>
        /// Filled only in the constructor, with entries for Yellow, Red and Green only.
        /// </summary>
        private readonly Dictionary<ReportRowImage, ImageSource> _rowImageToSource;

        public IntToImageConverter()
        {
            _rowImageToSource = new Dictionary<ReportRowImage, ImageSource>();
            var yellow = "pack://application:,,,/EldeTra;component/Images/Button_Blank_Yellow_Icon_16.png";
            var red = "pack://application:,,,/EldeTra;component/Images/Button_Blank_Red_Icon_16.png";
            var green = "pack://application:,,,/EldeTra;component/Images/Button_Blank_Green_Icon_16.png";

            // ConvertFromString resolves the pack URI to an image; the as-cast yields null for
            // anything that is not an ImageSource.
            _rowImageToSource[ReportRowImage.Yellow] = new ImageSourceConverter().ConvertFromString(yellow) as ImageSource;
            _rowImageToSource[ReportRowImage.Red] = new ImageSourceConverter().ConvertFromString(red) as ImageSource;
            _rowImageToSource[ReportRowImage.Green] = new ImageSourceConverter().ConvertFromString(green) as ImageSource;
        }

        public static ImageSource LoadBitmapFromResource(string pathInApplication, Assembly assembly = null)
        {
            if (assembly == null)
            {
                // GetCallingAssembly here is the assembly whose code called
                // LoadBitmapFromResource, so the resource is looked up there by default.
                assembly = Assembly.GetCallingAssembly();
            }

            // Strips one leading slash: "/Images/a.png" becomes "Images/a.png", which avoids a
            // double slash after "component/".
            if (pathInApplication[0] == '/')
            {
                pathInApplication = pathInApplication.Substring(1);
            }

            return new BitmapImage(new Uri(@"pack://application:,,,/"
                          + assembly.GetName().Name
                          + ";component/" + pathInApplication, UriKind.Absolute));
        }

        ImageSource GetImageSourceFromBitmap(Bitmap bitmap)
        {
            MemoryStream ms = new MemoryStream();
            // The bitmap is encoded as PNG into the memory stream, which the converter then
            // decodes as the image source.
            bitmap.Save(ms, ImageFormat.Png);
            return (ImageSource)new ImageSourceConverter().ConvertFrom(ms);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null values and values without an entry (Ok, Delete, Exclamation, New or undefined)
            // fall back to Red.
            if (value == null || !_rowImageToSource.ContainsKey((ReportRowImage)(int)value))
                return _rowImageToSource[ReportRowImage.Red];

            // A value of 0 maps to Yellow, 1 to Red and 2 to Green, following the enum's
            // declaration order.
            return _rowImageToSource[(ReportRowImage)value];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
