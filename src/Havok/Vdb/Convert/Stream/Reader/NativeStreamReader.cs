/*
 * Exposes a native memory block of a given size as a read-only, seekable Stream that copies bytes
 * out with Marshal.Copy. Read and Seek share one position, which may run past the end. Most
 * members throw ObjectDisposedException once the block is freed, and Dispose frees it only once.
 */
using System;
using System.IO;

namespace Havok.Vdb.Convert.Stream.Reader
{
    /// <summary>
    /// A read-only, seekable stream over a block allocated with hkMalloc. The stream owns the
    /// block and frees it with Module1.FreeHkMemory when disposed or finalized.
    /// </summary>
    internal sealed unsafe class NativeStreamReader : System.IO.Stream
    {
        private byte* m_data;
        private readonly long m_length;
        private long m_position;
        private bool m_disposed;

        internal NativeStreamReader(void* data, int size)
        {
            m_data = (byte*)data;
            m_length = size;
        }

        ~NativeStreamReader()
        {
            Dispose(false);
        }

        public override bool CanRead { get { return !m_disposed; } }
        public override bool CanSeek { get { return !m_disposed; } }
        public override bool CanWrite { get { return false; } }

        public override long Length
        {
            get { CheckOpen(); return m_length; }
        }

        public override long Position
        {
            get { CheckOpen(); return m_position; }
            // Going through Seek makes a negative position throw IOException here too.
            set { Seek(value, SeekOrigin.Begin); }
        }

        /// <summary>
        /// Reads up to count bytes; fewer, or none, once the position nears or passes the end.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            if (offset < 0 || count < 0)
                throw new ArgumentOutOfRangeException(offset < 0 ? nameof(offset) : nameof(count));
            if (buffer.Length - offset < count)
                throw new ArgumentException("Offset and count exceed the buffer.");
            CheckOpen();
            // E.g. length 100, position 90, count 32: Min(32, 10) gives 10 bytes. After a seek to
            // 120, Min gives -20 and Max clamps it to 0, so the read returns 0 and the position
            // stays. The result never exceeds count, so the int cast holds.
            var n = (int)Math.Max(0L, Math.Min(count, m_length - m_position));
            if (n > 0)
                System.Runtime.InteropServices.Marshal.Copy((IntPtr)(m_data + m_position), buffer, offset, n);
            m_position += n;
            return n;
        }

        /// <summary>
        /// The position may pass the end, where reads return nothing, but not precede the start.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            CheckOpen();
            long start;
            switch (origin)
            {
                case SeekOrigin.Begin: start = 0L; break;
                case SeekOrigin.Current: start = m_position; break;
                case SeekOrigin.End: start = m_length; break;
                default: throw new ArgumentException("Unknown seek origin.", nameof(origin));
            }
            // E.g. position 10, Seek(-20, Current) gives -10 and throws; Seek(5, End) on length
            // 100 sets 105, which Read then clamps to nothing.
            if (start + offset < 0L)
                throw new IOException("Cannot seek before the start of the stream.");
            m_position = start + offset;
            return m_position;
        }

        /// <summary>
        /// Nothing is buffered, so Flush only checks that the stream is open.
        /// </summary>
        public override void Flush()
        {
            CheckOpen();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("The stream is read-only.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("The stream is read-only.");
        }

        protected override void Dispose(bool disposing)
        {
            // The flag keeps the block from being freed twice when Dispose runs again or the
            // finalizer runs after it.
            if (!m_disposed)
            {
                m_disposed = true;
                Module1.FreeHkMemory(m_data, (ulong)m_length);
                m_data = null;
            }
            base.Dispose(disposing);
        }

        private void CheckOpen()
        {
            if (m_disposed)
                throw new ObjectDisposedException(GetType().Name);
        }
    }
}
