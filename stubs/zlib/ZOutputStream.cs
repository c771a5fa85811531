// Stand-in for the zlib library's ZOutputStream (inflating side), written from how ZipandUnZip
// uses it: zlib data written to it comes out inflated into the wrapped stream. The inflating is
// handed on to SharpZipLib.
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace zlib
{
    /// <summary>
    /// Inflates written zlib data with a SharpZipLib Inflater, copying output through a 4096-byte
    /// buffer into the wrapped stream until input runs out; disposing flushes and disposes the
    /// wrapped stream.
    /// </summary>
    public class ZOutputStream : Stream
    {
        private readonly Stream mOut;
        private readonly Inflater mInflater = new Inflater();
        private readonly byte[] mBuffer = new byte[4096];

        public ZOutputStream(Stream output)
        {
            mOut = output;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            mInflater.SetInput(buffer, offset, count);
            Drain();
        }

        private void Drain()
        {
            while (true)
            {
                int n = mInflater.Inflate(mBuffer);
                if (n > 0)
                    mOut.Write(mBuffer, 0, n);
                else if (mInflater.IsFinished || mInflater.IsNeedingInput)
                    return;
                else if (mInflater.IsNeedingDictionary)
                    throw new IOException("zlib data needs a preset dictionary");
            }
        }

        public override void Flush()
        {
            mOut.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Flush();
                mOut.Dispose();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
