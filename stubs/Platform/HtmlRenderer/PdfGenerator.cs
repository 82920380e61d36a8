// Stand-in for HtmlRenderer.PdfSharp's PdfGenerator (its package draws through System.Drawing, which
// fails on Linux): GeneratePdf lays out the HTML's text — tags stripped, blocks and table rows as
// lines, cells side by side, headings in bold — on pages of the given size through PDFsharp.
using System.Net;
using System.Text.RegularExpressions;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace TheArtOfDev.HtmlRenderer.PdfSharp;

public static class PdfGenerator
{
    private const double Margin = 40;
    private const double FontSize = 10;

    /// <summary>
    /// Only the HTML's text is drawn here, in black and in one sans font at two fixed sizes;
    /// images, links, colours and CSS styling are dropped, unlike HtmlRenderer, which lays them out
    /// as a browser would.
    /// </summary>
    public static PdfDocument GeneratePdf(string html, PageSize pageSize)
    {
        Handset.PhoneFonts.Install();
        var document = new PdfDocument();
        var options = new XPdfFontOptions(PdfFontEncoding.Unicode);
        var regular = new XFont("Sans", FontSize, XFontStyleEx.Regular, options);
        var bold = new XFont("Sans", FontSize + 2, XFontStyleEx.Bold, options);

        PdfPage? page = null;
        XGraphics? graphics = null;
        double y = 0;
        foreach (var (text, heading) in Lines(html))
        {
            var font = heading ? bold : regular;
            foreach (var line in Wrap(graphics ??= NewPage(), text, font))
            {
                if (y + font.GetHeight() > page!.Height.Point - Margin)
                {
                    graphics.Dispose();
                    graphics = NewPage();
                }
                graphics.DrawString(line, font, XBrushes.Black, new XPoint(Margin, y), XStringFormats.TopLeft);
                y += font.GetHeight();
            }
        }
        (graphics ?? NewPage()).Dispose();
        return document;

        XGraphics NewPage()
        {
            page = document.AddPage();
            page.Size = pageSize;
            y = Margin;
            return XGraphics.FromPdfPage(page);
        }

        List<string> Wrap(XGraphics g, string text, XFont font)
        {
            var width = page!.Width.Point - 2 * Margin;
            var lines = new List<string>();
            var line = "";
            foreach (var word in text.Split(' '))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && g.MeasureString(candidate, font).Width > width)
                {
                    lines.Add(line);
                    candidate = word;
                }
                line = candidate;
            }
            lines.Add(line);
            return lines;
        }
    }

    // The HTML's text as lines: one for each block (paragraph, heading, list item, table row, <br>).
    private static IEnumerable<(string Text, bool Heading)> Lines(string html)
    {
        var text = Regex.Replace(html, @"<(head|style|script)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"\s+", " ");
        text = Regex.Replace(text, @"<h[1-6]\b[^>]*>", "\n\u0001", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"</t[dh]\s*>", "   ", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"<br\s*/?>|</?(p|div|h[1-6]|tr|li|ul|ol|table|hr|title|body)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"<[^>]*>", "");
        foreach (var raw in WebUtility.HtmlDecode(text).Split('\n'))
        {
            var line = raw.Trim();
            var heading = line.StartsWith('\u0001');
            line = line.TrimStart('\u0001').Trim();
            if (line.Length > 0)
                yield return (line, heading);
        }
    }
}
