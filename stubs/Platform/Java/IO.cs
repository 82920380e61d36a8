// Stand-in for Java's file streams as the Android print adapter uses them (Java.IO FileInputStream,
// FileOutputStream, FileDescriptor; Java.Nio.Channels FileChannel): a channel's TransferTo copies
// the bytes of one file into another.
namespace Java.IO
{
    public class FileDescriptor
    {
        public FileDescriptor(Stream stream) => Stream = stream;

        internal Stream Stream { get; }
    }

    public class FileInputStream : IDisposable
    {
        private readonly FileStream _stream;

        public FileInputStream(string name)
        {
            _stream = System.IO.File.OpenRead(name);
            Channel = new Java.Nio.Channels.FileChannel(_stream);
        }

        public Java.Nio.Channels.FileChannel Channel { get; }

        public void Dispose() => _stream.Dispose();
    }

    public class FileOutputStream : IDisposable
    {
        private readonly Stream _stream;

        public FileOutputStream(FileDescriptor? fdObj)
        {
            _stream = fdObj?.Stream ?? throw new ArgumentNullException(nameof(fdObj));
            Channel = new Java.Nio.Channels.FileChannel(_stream);
        }

        public Java.Nio.Channels.FileChannel Channel { get; }

        public void Dispose() => _stream.Dispose();
    }
}

namespace Java.Nio.Channels
{
    public class FileChannel
    {
        private readonly Stream _stream;

        internal FileChannel(Stream stream) => _stream = stream;

        public long Size() => _stream.Length;

        public long TransferTo(long position, long count, FileChannel target)
        {
            // Setting the source stream's position leaves it moved past the copied bytes
            // afterwards, whereas Java's transferTo does not change the source channel's position.
            _stream.Position = position;
            var buffer = new byte[81920];
            long done = 0;
            while (done < count)
            {
                var read = _stream.Read(buffer, 0, (int)Math.Min(buffer.Length, count - done));
                if (read == 0)
                    break;
                target._stream.Write(buffer, 0, read);
                done += read;
            }
            target._stream.Flush();
            return done;
        }
    }
}
