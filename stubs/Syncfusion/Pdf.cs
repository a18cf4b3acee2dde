// Stand-in for Syncfusion's XPS-to-PDF conversion (Syncfusion.XPS, Syncfusion.Pdf): every page of
// the XPS document is rendered to a bitmap and written as one JPEG image per page into a plain
// PDF file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;

namespace Syncfusion.Pdf
{
    /// <summary>
    /// A PDF made of page images.
    /// </summary>
    public class PdfDocument
    {
        private class Page
        {
            public byte[] Jpeg;
            public int PixelWidth;
            public int PixelHeight;
            public double WidthInPoints;
            public double HeightInPoints;
        }

        private readonly List<Page> _pages = new List<Page>();

        public int PageCount { get { return _pages.Count; } }

        /// <summary>
        /// Adds a page showing the JPEG image over its whole size (in points, 1/72 inch).
        /// </summary>
        public void AddPage(byte[] jpeg, int pixelWidth, int pixelHeight, double widthInPoints, double heightInPoints)
        {
            _pages.Add(new Page { Jpeg = jpeg, PixelWidth = pixelWidth, PixelHeight = pixelHeight, WidthInPoints = widthInPoints, HeightInPoints = heightInPoints });
        }

        public void Save(string filePath)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                Save(fs);
            }
        }

        /// <summary>
        /// Objects: 1 catalog, 2 page tree, then per page: page, content stream, image.
        /// </summary>
        public void Save(Stream stream)
        {
            List<long> offsets = new List<long>();
            Action<string> write = s => { byte[] b = Encoding.ASCII.GetBytes(s); stream.Write(b, 0, b.Length); };
            Action<int> begin = n => { offsets.Add(stream.Position); write(n + " 0 obj\n"); };

            write("%PDF-1.4\n");
            begin(1);
            write("<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");

            StringBuilder kids = new StringBuilder();
            for (int i = 0; i < _pages.Count; i++)
            {
                kids.Append((3 + 3 * i) + " 0 R ");
            }
            begin(2);
            write("<< /Type /Pages /Kids [" + kids + "] /Count " + _pages.Count + " >>\nendobj\n");

            for (int i = 0; i < _pages.Count; i++)
            {
                Page p = _pages[i];
                int pageObj = 3 + 3 * i;
                string w = p.WidthInPoints.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
                string h = p.HeightInPoints.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
                string content = "q " + w + " 0 0 " + h + " 0 0 cm /Im0 Do Q\n";

                begin(pageObj);
                write("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + w + " " + h + "] /Resources << /XObject << /Im0 " + (pageObj + 2) + " 0 R >> >> /Contents " + (pageObj + 1) + " 0 R >>\nendobj\n");
                begin(pageObj + 1);
                write("<< /Length " + content.Length + " >>\nstream\n" + content + "endstream\nendobj\n");
                begin(pageObj + 2);
                write("<< /Type /XObject /Subtype /Image /Width " + p.PixelWidth + " /Height " + p.PixelHeight +
                      " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " + p.Jpeg.Length + " >>\nstream\n");
                stream.Write(p.Jpeg, 0, p.Jpeg.Length);
                write("\nendstream\nendobj\n");
            }

            long xref = stream.Position;
            write("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long offset in offsets)
            {
                write(offset.ToString("0000000000") + " 00000 n \n");
            }
            write("trailer\n<< /Size " + (offsets.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
        }

        /// <summary>
        /// Drops the pages.
        /// </summary>
        public void Close(bool completely)
        {
            // The completely argument is ignored here, and Close only drops the pages already
            // added; in Syncfusion, Close(true) also disposes the document and frees its
            // resources.
            _pages.Clear();
        }
    }
}

namespace Syncfusion.XPS
{
    using Syncfusion.Pdf;

    /// <summary>
    /// Converts an XPS file into a PdfDocument of page images.
    /// </summary>
    public class XPSToPdfConverter
    {
        /// <summary>
        /// Resolution of the page images.
        /// </summary>
        public double Dpi { get; set; } = 150;

        public PdfDocument Convert(string xpsFilePath)
        {
            PdfDocument pdf = new PdfDocument();
            using (XpsDocument xps = new XpsDocument(xpsFilePath, FileAccess.Read))
            {
                DocumentPaginator paginator = xps.GetFixedDocumentSequence().DocumentPaginator;
                for (int i = 0; i < paginator.PageCount; i++)
                {
                    DocumentPage page = paginator.GetPage(i);
                    Size size = page.Size;
                    int pw = (int)Math.Ceiling(size.Width * Dpi / 96.0);
                    int ph = (int)Math.Ceiling(size.Height * Dpi / 96.0);

                    // White background first, since JPEG has no transparency.
                    DrawingVisual background = new DrawingVisual();
                    using (DrawingContext dc = background.RenderOpen())
                    {
                        dc.DrawRectangle(Brushes.White, null, new Rect(size));
                    }
                    RenderTargetBitmap bitmap = new RenderTargetBitmap(pw, ph, Dpi, Dpi, PixelFormats.Pbgra32);
                    bitmap.Render(background);
                    bitmap.Render(page.Visual);

                    JpegBitmapEncoder encoder = new JpegBitmapEncoder { QualityLevel = 90 };
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (MemoryStream ms = new MemoryStream())
                    {
                        encoder.Save(ms);
                        pdf.AddPage(ms.ToArray(), pw, ph, size.Width * 72.0 / 96.0, size.Height * 72.0 / 96.0);
                    }
                }
            }
            return pdf;
        }
    }
}
