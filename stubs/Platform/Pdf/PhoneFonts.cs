// Font resolver for PDFsharp under the two PDF stand-ins (Syncfusion.Pdf, HtmlRenderer's PdfGenerator):
// PDFsharp's core build has no fonts of its own on Linux, so every family the stand-ins ask for is
// drawn with Debian's DejaVu Sans (package fonts-dejavu-core).
using PdfSharp.Fonts;

namespace Handset;

internal sealed class PhoneFonts : IFontResolver
{
    private const string Folder = "/usr/share/fonts/truetype/dejavu";
    private static readonly object Gate = new();

    public static void Install()
    {
        lock (Gate)
            GlobalFontSettings.FontResolver ??= new PhoneFonts();
    }

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic) =>
        new((bold, italic) switch
        {
            (true, true) => "DejaVuSans-BoldOblique",
            (true, false) => "DejaVuSans-Bold",
            (false, true) => "DejaVuSans-Oblique",
            _ => "DejaVuSans",
        });

    public byte[]? GetFont(string faceName) => File.ReadAllBytes(Path.Combine(Folder, faceName + ".ttf"));
}
