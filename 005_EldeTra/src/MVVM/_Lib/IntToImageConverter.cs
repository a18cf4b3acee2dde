/*
 * Turns an int row status into one of three cached icons for WPF bindings, and uses the red icon
 * for null or unknown values. The constructor loads the icons once into a dictionary keyed by the
 * ReportRowImage enum, and Convert casts the bound value to that enum to look them up. Two helpers
 * build image sources, one from a pack resource path and one from a GDI bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EldeTra.MVVM._Lib
{
    public class IntToImageConverter : IValueConverter
	{
		public enum ReportRowImage
		{
			Yellow = 0,
			Red = 1,
			Green = 2,
			Ok = 3,
			Delete = 4,
			Exclamation= 5,
			New = 6
		}
		/// <summary>
		/// Shared by every Convert call and filled only in the constructor.
		/// </summary>
		readonly Dictionary<ReportRowImage, ImageSource> _rowImageToSource;
		
		public IntToImageConverter()
		{
			// Only Yellow, Red and Green get images; other values such as 3 (Ok) fall back to the
			// red icon.
			_rowImageToSource = new Dictionary<ReportRowImage, ImageSource>();

			string s1 = "pack://application:,,,/EldeTra;component/Images/Button_Blank_Yellow_Icon_16.png";
			string s2 = "pack://application:,,,/EldeTra;component/Images/Button_Blank_Red_Icon_16.png";
			string s3 = "pack://application:,,,/EldeTra;component/Images/Button_Blank_Green_Icon_16.png";

			_rowImageToSource[ReportRowImage.Yellow] = new ImageSourceConverter().ConvertFromString(s1) as ImageSource;
			_rowImageToSource[ReportRowImage.Red] = new ImageSourceConverter().ConvertFromString(s2) as ImageSource;
			_rowImageToSource[ReportRowImage.Green] = new ImageSourceConverter().ConvertFromString(s3) as ImageSource;
		}

		/// <summary>
		/// Builds a pack URI for a resource in the given assembly, or in the caller's assembly when
		/// none is given; a leading slash is dropped, so "/Images/a.png" and "Images/a.png" give
		/// the same URI.
		/// </summary>
		public static ImageSource LoadBitmapFromResource(string pathInApplication, Assembly assembly = null)
		{
			if (assembly == null)
			{
				assembly = Assembly.GetCallingAssembly();
			}
			if (pathInApplication[0] == '/')
			{
				pathInApplication = pathInApplication.Substring(1);
			}
			return new BitmapImage(new Uri(@"pack://application:,,,/" + assembly.GetName().Name + ";component/" + pathInApplication, UriKind.Absolute));
		}

		/// <summary>
		/// Encodes the bitmap as PNG into a memory stream, and ImageSourceConverter then decodes
		/// that stream into a WPF image source.
		/// </summary>
		ImageSource GetImageSourceFromBitmap(System.Drawing.Bitmap bitmap)
		{
			var ms = new MemoryStream();
			bitmap.Save(ms, ImageFormat.Png);
			return new ImageSourceConverter().ConvertFrom(ms) as ImageSource;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return _rowImageToSource[ReportRowImage.Red];
			// The boxed value is unboxed as int before the enum cast, so a long or string value
			// throws InvalidCastException; an int such as 5 (Exclamation) has no entry and shows
			// the red icon.
			if (!_rowImageToSource.ContainsKey((ReportRowImage)(int)value))
				return _rowImageToSource[ReportRowImage.Red];

			return (_rowImageToSource[(ReportRowImage)value]);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The conversion runs only from value to image; writing back throws.
			throw new NotSupportedException();
		}

	}
}
