/*
 * Feeds an already generated PDF file to the Android print framework, which calls OnLayout first
 * to learn about the document and then OnWrite to receive its bytes. Both callbacks read the same
 * file path captured at construction. The file is passed through byte for byte and is never
 * re-rendered.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Print;
using Android.Graphics.Pdf;
using Java.IO;
using System;

namespace solver.mandi.app.ui.Platforms.Android
{
    public class PdfDocumentAdapter : PrintDocumentAdapter
    {
        private readonly Context _context;
        private readonly string _path;

        public PdfDocumentAdapter(Context context, string path)
        {
            _context = context;
            _path = path;
        }

        public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, 
                                    CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
        {
            if (cancellationSignal?.IsCanceled == true)
            {
                callback?.OnLayoutCancelled();
                return;
            }

            // The job name is the bare file name, and -1 is the framework's unknown page count, so
            // no page total is computed from the file.
            var info = new PrintDocumentInfo.Builder(Path.GetFileName(_path))
                                            .SetContentType(PrintContentType.Document)
                                            .SetPageCount(-1)
                                            .Build();

            // Passing true reports the layout as changed on every call, so the framework goes on
            // to request the content.
            callback?.OnLayoutFinished(info, true);
        }

        public override void OnWrite(PageRange[] pages, ParcelFileDescriptor destination,
                                     CancellationSignal cancellationSignal, WriteResultCallback callback)
        {
            try
            {
                using var input = new FileInputStream(_path);
                using var output = new FileOutputStream(destination?.FileDescriptor);
                // Copies the whole file, from offset 0 up to its size, straight into the
                // destination descriptor. The requested page ranges play no part in this, which is
                // why completion reports AllPages.
                input.Channel.TransferTo(0, input.Channel.Size(), output.Channel);
                callback?.OnWriteFinished(new PageRange[] { PageRange.AllPages });
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file, is reported back to the print system as the
                // exception message rather than thrown.
                callback?.OnWriteFailed(ex.Message);
            }
        }
    }
}
