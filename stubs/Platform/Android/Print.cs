// Stand-in for Android's print framework (Android.Print) as PdfDocumentAdapter uses it: the adapter
// base class, its layout/write callbacks, the document info builder and page ranges. Android.Graphics.Pdf
// is imported by the adapter; nothing in it is called.
using Android.OS;

namespace Android.Print
{
    public class PrintAttributes
    {
    }

    public enum PrintContentType
    {
        Document = 0,
        Photo = 1,
    }

    public class PageRange
    {
        public PageRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public static PageRange AllPages { get; } = new(0, int.MaxValue);

        public int Start { get; }
        public int End { get; }
    }

    public class PrintDocumentInfo
    {
        private PrintDocumentInfo(string name) => Name = name;

        public string Name { get; }
        public PrintContentType ContentType { get; private set; }
        public int PageCount { get; private set; }

        public class Builder
        {
            private readonly PrintDocumentInfo _info;

            public Builder(string name) => _info = new PrintDocumentInfo(name);

            public Builder SetContentType(PrintContentType type)
            {
                _info.ContentType = type;
                return this;
            }

            public Builder SetPageCount(int pageCount)
            {
                _info.PageCount = pageCount;
                return this;
            }

            public PrintDocumentInfo Build() => _info;
        }
    }

    // The print system's callbacks; it overrides them to learn the adapter's results.
    public abstract class LayoutResultCallback
    {
        public virtual void OnLayoutCancelled()
        {
        }

        public virtual void OnLayoutFinished(PrintDocumentInfo? info, bool changed)
        {
        }
    }

    public abstract class WriteResultCallback
    {
        public virtual void OnWriteFailed(string? error)
        {
        }

        public virtual void OnWriteFinished(PageRange[]? pages)
        {
        }
    }

    public abstract class PrintDocumentAdapter
    {
        public abstract void OnLayout(PrintAttributes? oldAttributes, PrintAttributes? newAttributes,
            CancellationSignal? cancellationSignal, LayoutResultCallback? callback, Bundle? extras);

        public abstract void OnWrite(PageRange[]? pages, ParcelFileDescriptor? destination,
            CancellationSignal? cancellationSignal, WriteResultCallback? callback);
    }
}

namespace Android.Graphics.Pdf
{
    // Android's PDF canvas; the adapter imports its namespace and draws nothing with it.
    public class PdfDocument
    {
    }
}
