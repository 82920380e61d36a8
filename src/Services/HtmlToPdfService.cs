/*
 * Renders an HTML string to an A4 PDF with the HtmlRenderer PdfSharp generator and writes it to
 * the app cache as fileName plus .pdf, returning the full path. File.Create overwrites an earlier
 * file of that name, and the work runs synchronously even though a Task is returned.
 */
using System.Threading.Tasks;
using Microsoft.Maui.Storage; // FileSystem.CacheDirectory
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using TheArtOfDev.HtmlRenderer.PdfSharp;
using solver.mandi.shared.Services;

namespace solver.mandi.app.ui.Services
{
    public class HtmlToPdfService : IHtmlToPdfService
    {
        public async Task<string> ConvertHtmlToPdfAsync(string htmlContent, string fileName)
        {
            var pdfDoc = PdfGenerator.GeneratePdf(htmlContent, PdfSharp.PageSize.A4);

            string filePath = Path.Combine(FileSystem.CacheDirectory, fileName + ".pdf");

            using (FileStream stream = File.Create(filePath))
            {
                pdfDoc.Save(stream);
            }

            return filePath;
        }
    }
}
