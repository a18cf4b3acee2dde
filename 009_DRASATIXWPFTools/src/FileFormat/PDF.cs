/*
 * Exports a WPF FlowDocument to PDF. It paginates the document into an in-memory XPS package,
 * writes that out as a temporary XPS file next to the target, converts it with Syncfusion's
 * XPSToPdfConverter, and then deletes the XPS file. Any exception is swallowed, and the method
 * returns whether the PDF file exists.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Windows.Xps.Serialization;
using System.Windows.Xps.Packaging;
using Syncfusion.XPS;
using Syncfusion.Pdf;
namespace DRASATIX.WPF.Tools.FileFormat
{
    public class PDF
    {
        public static bool Export(ref FlowDocument doc, string pdfFilePath)
        {
            bool saved = false;
            try
			{
				string dir = Path.GetDirectoryName(pdfFilePath);
				string fileName = Path.GetFileNameWithoutExtension(pdfFilePath);
				string xpsFilePath = Path.Combine(dir, fileName + ".xps");
				if (System.IO.File.Exists(xpsFilePath)) System.IO.File.Delete(xpsFilePath);
				// Deleting an existing PDF first means a failed export leaves no PDF behind, so
				// the final Exists check reflects only this run.
				if (System.IO.File.Exists(pdfFilePath)) System.IO.File.Delete(pdfFilePath);
				var paginator = ((IDocumentPaginatorSource)doc).DocumentPaginator;
				MemoryStream ms = new MemoryStream();
				var package = Package.Open(ms, FileMode.Create, FileAccess.ReadWrite);
				var packageUri = new Uri("pack://temp.xps");
				// PackageStore.AddPackage throws if the URI is already registered, so any earlier
				// package under that URI is removed first.
				PackageStore.RemovePackage(packageUri);
				PackageStore.AddPackage(packageUri, package);
				var xpsDoc = new XpsDocument(package, CompressionOption.NotCompressed, packageUri.ToString());
				XpsDocument.CreateXpsDocumentWriter(xpsDoc).Write(paginator);
				XpsDocument xd = new XpsDocument(xpsFilePath, FileAccess.ReadWrite);
				var xpsDocumentWriter = XpsDocument.CreateXpsDocumentWriter(xd);
				xpsDocumentWriter.Write(xpsDoc.GetFixedDocumentSequence());
				xd.Close();
				if (System.IO.File.Exists(xpsFilePath))
				{
					XPSToPdfConverter pdfConverter = new XPSToPdfConverter();
					PdfDocument pdfDocument = pdfConverter.Convert(xpsFilePath);
					pdfDocument.Save(pdfFilePath);
					pdfDocument.Close(true);
					System.IO.File.Delete(xpsFilePath);
				}
				saved = System.IO.File.Exists(pdfFilePath);
			}
            catch (Exception)
            {

            }
            return saved;


        }


    }
}
