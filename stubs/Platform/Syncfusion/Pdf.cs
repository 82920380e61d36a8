// Stand-in for Syncfusion's PDF library (Syncfusion.Pdf, .Graphics, .Grid, Syncfusion.Drawing) with
// the members PdfHelper calls: a document of A4 pages, strings drawn on a page's graphics, and grids
// of header and data rows (cells wrap, rows go on to the next page) whose drawing tells the page and
// bounds where they ended, saved as a real PDF through PDFsharp.
// Points are MAUI's PointF: PdfHelper names PointF with both Syncfusion.Drawing and MAUI's graphics in scope.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Handset;
using MauiPointF = Microsoft.Maui.Graphics.PointF;
using RectF = Microsoft.Maui.Graphics.RectF;
using SharpDocument = PdfSharp.Pdf.PdfDocument;
using SharpPage = PdfSharp.Pdf.PdfPage;

namespace Syncfusion.Drawing
{
    public readonly struct Color
    {
        private Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color Black => new(0, 0, 0);
        public static Color White => new(255, 255, 255);
        public static Color DarkBlue => new(0, 0, 139);

        internal XColor ToX() => XColor.FromArgb(R, G, B);
    }
}

namespace Syncfusion.Pdf
{
    using Syncfusion.Pdf.Graphics;

    public class PdfDocument : IDisposable
    {
        internal const double Margin = 40;

        public PdfDocument()
        {
            PhoneFonts.Install();
            Pages = new PdfPageCollection(this);
        }

        internal SharpDocument Document { get; } = new();

        public PdfPageCollection Pages { get; }

        public void Save(Stream stream)
        {
            foreach (var page in Pages)
                page.Graphics.Finish();
            Document.Save(stream, false);
        }

        public void Dispose() => Document.Dispose();
    }

    public class PdfPageCollection : IEnumerable<PdfPage>
    {
        private readonly PdfDocument _document;
        private readonly List<PdfPage> _pages = new();

        internal PdfPageCollection(PdfDocument document) => _document = document;

        public int Count => _pages.Count;

        public PdfPage this[int index] => _pages[index];

        public PdfPage Add()
        {
            var page = _document.Document.AddPage();
            page.Size = PdfSharp.PageSize.A4;
            var added = new PdfPage(_document, page);
            _pages.Add(added);
            return added;
        }

        internal int IndexOf(PdfPage page) => _pages.IndexOf(page);

        public IEnumerator<PdfPage> GetEnumerator() => _pages.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfPage
    {
        internal PdfPage(PdfDocument document, SharpPage page)
        {
            Document = document;
            Graphics = new PdfGraphics(page);
        }

        internal PdfDocument Document { get; }

        public PdfGraphics Graphics { get; }
    }
}

namespace Syncfusion.Pdf.Graphics
{
    using Syncfusion.Drawing;

    public enum PdfFontFamily
    {
        Helvetica,
    }

    [Flags]
    public enum PdfFontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
    }

    public abstract class PdfFont
    {
        internal abstract XFont ToX();

        public float Size { get; protected set; }
    }

    public class PdfStandardFont : PdfFont
    {
        private readonly PdfFontFamily _family;
        private readonly PdfFontStyle _style;

        public PdfStandardFont(PdfFontFamily fontFamily, float size, PdfFontStyle style = PdfFontStyle.Regular)
        {
            _family = fontFamily;
            Size = size;
            _style = style;
        }

        internal PdfStandardFont WithStyle(PdfFontStyle style) => new(_family, Size, style);

        /// <summary>
        /// Syncfusion writes Helvetica as one of PDF's standard fonts with that font's metrics;
        /// here the family name goes to PDFsharp's global font resolver (PhoneFonts, which
        /// PdfDocument installs when no resolver is set), so text is drawn and measured in DejaVu
        /// Sans, and widths, and with them where grid cells wrap, can differ from Syncfusion's.
        /// </summary>
        internal override XFont ToX()
        {
            var style = (_style.HasFlag(PdfFontStyle.Bold) ? XFontStyleEx.Bold : 0)
                | (_style.HasFlag(PdfFontStyle.Italic) ? XFontStyleEx.Italic : 0);
            return new XFont(_family.ToString(), Size, style, new XPdfFontOptions(PdfFontEncoding.Unicode));
        }
    }

    public abstract class PdfBrush
    {
        internal abstract XBrush ToX();
    }

    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(Color color) => Color = color;

        public Color Color { get; }

        internal override XBrush ToX() => new XSolidBrush(Color.ToX());
    }

    // Draws in the page's area inside its margins; y is the top of the text.
    public class PdfGraphics
    {
        private readonly SharpPage _page;
        private XGraphics? _graphics;

        internal PdfGraphics(SharpPage page) => _page = page;

        internal XGraphics X => _graphics ??= XGraphics.FromPdfPage(_page);

        public float ClientWidth => (float)(_page.Width.Point - 2 * PdfDocument.Margin);

        public float ClientHeight => (float)(_page.Height.Point - 2 * PdfDocument.Margin);

        public void DrawString(string s, PdfFont font, PdfBrush brush, MauiPointF point) =>
            DrawText(s, font.ToX(), brush.ToX(), point.X, point.Y);

        internal void DrawText(string s, XFont font, XBrush brush, double x, double y) =>
            X.DrawString(s, font, brush, new XPoint(PdfDocument.Margin + x, PdfDocument.Margin + y), XStringFormats.TopLeft);

        internal void FillRectangle(XBrush brush, double x, double y, double width, double height) =>
            X.DrawRectangle(brush, PdfDocument.Margin + x, PdfDocument.Margin + y, width, height);

        internal void DrawRectangle(XPen pen, double x, double y, double width, double height) =>
            X.DrawRectangle(pen, PdfDocument.Margin + x, PdfDocument.Margin + y, width, height);

        internal void DrawLine(XPen pen, double x1, double y1, double x2, double y2) =>
            X.DrawLine(pen, PdfDocument.Margin + x1, PdfDocument.Margin + y1, PdfDocument.Margin + x2, PdfDocument.Margin + y2);

        internal void Finish()
        {
            _graphics?.Dispose();
            _graphics = null;
        }
    }
}

namespace Syncfusion.Pdf.Grid
{
    using Syncfusion.Pdf.Graphics;

    public enum PdfGridBuiltinStyle
    {
        ListTable3Accent6,
    }

    // Where a drawn grid ended: its last page and its bounds there.
    public class PdfGridLayoutResult
    {
        internal PdfGridLayoutResult(Syncfusion.Pdf.PdfPage page, RectF bounds)
        {
            Page = page;
            Bounds = bounds;
        }

        public Syncfusion.Pdf.PdfPage Page { get; }
        public RectF Bounds { get; }
    }

    public class PdfGridStyle
    {
        public PdfFont? Font { get; set; }
    }

    public class PdfGridCell
    {
        public object? Value { get; set; }
    }

    public class PdfGridCellCollection
    {
        private readonly PdfGrid _grid;
        private readonly List<PdfGridCell> _cells = new();

        internal PdfGridCellCollection(PdfGrid grid) => _grid = grid;

        public int Count => Math.Max(_cells.Count, _grid.Columns.Count);

        public PdfGridCell this[int index]
        {
            get
            {
                while (_cells.Count <= index)
                    _cells.Add(new PdfGridCell());
                return _cells[index];
            }
        }
    }

    public class PdfGridRow
    {
        internal PdfGridRow(PdfGrid grid) => Cells = new PdfGridCellCollection(grid);

        public PdfGridCellCollection Cells { get; }
    }

    public class PdfGridColumnCollection
    {
        public int Count { get; private set; }

        public void Add(int count) => Count += count;
    }

    public class PdfGridRowCollection : IEnumerable<PdfGridRow>
    {
        private readonly PdfGrid _grid;
        private readonly List<PdfGridRow> _rows = new();

        internal PdfGridRowCollection(PdfGrid grid) => _grid = grid;

        public int Count => _rows.Count;

        public PdfGridRow this[int index] => _rows[index];

        public PdfGridRow Add()
        {
            var row = new PdfGridRow(_grid);
            _rows.Add(row);
            return row;
        }

        public IEnumerator<PdfGridRow> GetEnumerator() => _rows.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfGridHeaderCollection : IEnumerable<PdfGridRow>
    {
        private readonly PdfGrid _grid;
        private readonly List<PdfGridRow> _rows = new();

        internal PdfGridHeaderCollection(PdfGrid grid) => _grid = grid;

        public int Count => _rows.Count;

        public PdfGridRow this[int index] => _rows[index];

        public void Add(int count)
        {
            for (var i = 0; i < count; i++)
                _rows.Add(new PdfGridRow(_grid));
        }

        public IEnumerator<PdfGridRow> GetEnumerator() => _rows.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfGrid
    {
        private const double Padding = 3;
        private PdfGridBuiltinStyle? _builtinStyle;

        public PdfGrid()
        {
            Columns = new PdfGridColumnCollection();
            Headers = new PdfGridHeaderCollection(this);
            Rows = new PdfGridRowCollection(this);
        }

        public PdfGridColumnCollection Columns { get; }
        public PdfGridHeaderCollection Headers { get; }
        public PdfGridRowCollection Rows { get; }
        public PdfGridStyle Style { get; } = new();

        public void ApplyBuiltinStyle(PdfGridBuiltinStyle style) => _builtinStyle = style;

        // Draws the header rows, then the data rows, from the location on; a row that does not fit goes
        // on to the next page of the document (added when missing) under the header rows again.
        public PdfGridLayoutResult Draw(Syncfusion.Pdf.PdfPage page, MauiPointF location)
        {
            var pages = page.Document.Pages;
            var pageIndex = pages.IndexOf(page);
            var graphics = page.Graphics;
            var font = (Style.Font as PdfStandardFont) ?? new PdfStandardFont(PdfFontFamily.Helvetica, 8);
            var bodyFont = font.ToX();
            var headerFont = _builtinStyle != null ? font.WithStyle(PdfFontStyle.Bold).ToX() : bodyFont;
            var columnWidth = (graphics.ClientWidth - location.X) / Math.Max(1, Columns.Count);
            var y = (double)location.Y;
            var top = y;

            foreach (var header in Headers)
                DrawRow(header, true);
            foreach (var row in Rows)
            {
                var height = RowHeight(graphics, row, bodyFont, columnWidth);
                if (y + height > graphics.ClientHeight && y > 0)
                {
                    graphics = NextPage(pages, ref pageIndex);
                    y = top = 0;
                    foreach (var header in Headers)
                        DrawRow(header, true);
                }
                DrawRow(row, false);
            }
            return new PdfGridLayoutResult(pages[pageIndex], new RectF(location.X, (float)top, (float)(columnWidth * Columns.Count), (float)(y - top)));

            void DrawRow(PdfGridRow row, bool isHeader)
            {
                var rowFont = isHeader ? headerFont : bodyFont;
                var height = RowHeight(graphics, row, rowFont, columnWidth);
                var width = columnWidth * Columns.Count;
                var accent = XColor.FromArgb(112, 173, 71);
                if (isHeader && _builtinStyle != null)
                    graphics.FillRectangle(new XSolidBrush(accent), location.X, y, width, height);
                var pen = new XPen(_builtinStyle != null ? accent : XColors.Black, 0.5);
                graphics.DrawRectangle(pen, location.X, y, width, height);
                var textBrush = isHeader && _builtinStyle != null ? XBrushes.White : XBrushes.Black;
                for (var c = 0; c < Columns.Count; c++)
                {
                    var x = location.X + c * columnWidth;
                    if (c > 0 && _builtinStyle == null)
                        graphics.DrawLine(pen, x, y, x, y + height);
                    var lineY = y + Padding;
                    foreach (var line in Wrap(graphics.X, row.Cells[c].Value?.ToString() ?? "", rowFont, columnWidth - 2 * Padding))
                    {
                        graphics.DrawText(line, rowFont, textBrush, x + Padding, lineY);
                        lineY += rowFont.GetHeight();
                    }
                }
                y += height;
            }
        }

        private static PdfGraphics NextPage(Syncfusion.Pdf.PdfPageCollection pages, ref int pageIndex)
        {
            pageIndex++;
            return (pageIndex < pages.Count ? pages[pageIndex] : pages.Add()).Graphics;
        }

        private double RowHeight(PdfGraphics graphics, PdfGridRow row, XFont font, double columnWidth)
        {
            var lines = 1;
            for (var c = 0; c < Columns.Count; c++)
                lines = Math.Max(lines, Wrap(graphics.X, row.Cells[c].Value?.ToString() ?? "", font, columnWidth - 2 * Padding).Count);
            return lines * font.GetHeight() + 2 * Padding;
        }

        // Splits a cell's text into lines that fit the column, at spaces where it can.
        private static List<string> Wrap(XGraphics graphics, string text, XFont font, double width)
        {
            var lines = new List<string>();
            var line = "";
            foreach (var word in text.Split(' '))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                if (graphics.MeasureString(candidate, font).Width <= width)
                {
                    line = candidate;
                    continue;
                }
                if (line.Length > 0)
                    lines.Add(line);
                line = word;
                while (line.Length > 1 && graphics.MeasureString(line, font).Width > width)
                {
                    var fit = line.Length - 1;
                    while (fit > 1 && graphics.MeasureString(line[..fit], font).Width > width)
                        fit--;
                    lines.Add(line[..fit]);
                    line = line[fit..];
                }
            }
            lines.Add(line);
            return lines;
        }
    }
}
