using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BelveVo.Controller.Settings;

namespace BelveVo.Controller.SynoRiaService
{
    /// <summary>
    /// Wraps a request (upload) or response (download) stream, holds it to the kB/s limit set in
    /// Preferences when limiting is on, and reports the bytes moved so far after each read or write.
    /// </summary>
    public class BwLimitedStream : Stream
    {
        public const int _readBufferSize = 8192;

        private readonly Stream _stream;
        private readonly long _bytesPerSecond;
        private readonly Action<long> _progress;
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        private long _count;

        public BwLimitedStream(Stream stream, bool upload, Action<long> progress)
        {
            _stream = stream;
            _progress = progress;
            if (upload ? Preferences.IsUploadBandwidthLimited : Preferences.IsDownloadBandwidthLimited)
                _bytesPerSecond = (upload ? Preferences.UploadBandwidth : Preferences.DownloadBandwidth) * 1024L;
        }

        /// <summary>
        /// Sleeps until the bytes moved so far fit the limit, e.g. 100 kB at 50 kB/s are due after
        /// 2 seconds.
        /// </summary>
        private void Moved(int count)
        {
            _count += count;
            if (_bytesPerSecond > 0)
            {
                long wait = _count * 1000 / _bytesPerSecond - _watch.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep((int)wait);
            }
            if (_progress != null)
                _progress(_count);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = _stream.Read(buffer, offset, count);
            if (read > 0)
                Moved(read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
            Moved(count);
        }

        public override bool CanRead { get { return _stream.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return _stream.CanWrite; } }
        public override long Length { get { return _stream.Length; } }

        public override long Position
        {
            get { return _count; }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _stream.Dispose();
            base.Dispose(disposing);
        }
    }
}
