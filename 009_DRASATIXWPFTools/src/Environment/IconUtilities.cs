/*
 * Extension method that turns a System.Drawing icon into a WPF ImageSource by rendering it to a
 * GDI bitmap handle and building a BitmapSource from that handle.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
namespace DRASATIX.WPF.Tools.Environment
{
    internal static class IconUtilities
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        public static System.Windows.Media.ImageSource ToImageSource(this Icon icon)
                {
                    IntPtr hBitmap = icon.ToBitmap().GetHbitmap();
                    System.Windows.Media.ImageSource wpfBitmap =
                        System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                            hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty,
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                    // GetHbitmap creates a GDI object that has to be freed with DeleteObject; the
                    // call comes only after the BitmapSource has been built from it.
                    DeleteObject(hBitmap);

                    return wpfBitmap;
                }
    }
}
