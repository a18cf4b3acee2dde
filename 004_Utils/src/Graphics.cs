using System;
using System.Linq;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows;
using System.Runtime.InteropServices;

namespace Utils
{
  /// <summary> 
  ///  class providing various graphical functions.
  /// </summary>
  public class Graphics
  {
    /// <summary> 
    ///  Converts a System.Drawing.Icon instance into an ImageSource instance that can be used
    ///  in Wpf programs.
    /// </summary>
    /// <param name="icon"> System.Drawing.Icon to convert into an instance of ImageSource.</param>
    /// <returns> An instance of ImageSource </returns>
    public static System.Windows.Media.ImageSource SystemIconGetSource(System.Drawing.Icon icon)
    {
      using (System.Drawing.Bitmap bmp = icon.ToBitmap())
      {
        // GetHbitmap creates a GDI handle the garbage collector does not free; the finally block
        // deletes it even when conversion throws.
        IntPtr hBitmap = bmp.GetHbitmap();
        try
        {
          return Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                                 IntPtr.Zero,
          Int32Rect.Empty,
          System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }
        finally
        {
          DeleteObject(hBitmap);
        }
      }
    }

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(IntPtr hObject);

    public static System.Windows.Media.Imaging.BitmapImage Image2BitmapImage(
      System.Drawing.Image img)
    {
      System.IO.MemoryStream strm = new System.IO.MemoryStream();
      img.Save(strm, System.Drawing.Imaging.ImageFormat.Bmp);

      System.Windows.Media.Imaging.BitmapImage bi =
        new System.Windows.Media.Imaging.BitmapImage();
      bi.BeginInit();
      // Save leaves the position at the end; rewinding lets the decoder read from the start.
      strm.Seek(0, System.IO.SeekOrigin.Begin);
      bi.StreamSource = strm;
      bi.EndInit();
      return bi;
    }

    public static BitmapImage BitmapSource2BitmapImage(BitmapSource bs)
    {
      // JPEG encoding is lossy and drops transparency, so the result is not pixel-identical to bs.
      JpegBitmapEncoder encoder = new JpegBitmapEncoder();
      System.IO.MemoryStream fmstrm = new System.IO.MemoryStream();
      BitmapImage fmbmi = new BitmapImage();

      encoder.Frames.Add(BitmapFrame.Create(bs));
      encoder.Save(fmstrm);

      fmbmi.BeginInit();
      // The image reads from a separate copy of the bytes, so closing fmstrm below does not affect
      // it.
      fmbmi.StreamSource = new System.IO.MemoryStream(fmstrm.ToArray());
      fmbmi.EndInit();
      fmstrm.Close();

      // fmbmi is your final BitmapImage object
      return fmbmi;
    }
  }
}
