// Stand-in for the Unity.IO.Compression gzip plug-in: hands on to System.IO.Compression.
using System.IO;
using Gzip = System.IO.Compression.GZipStream;
using Level = System.IO.Compression.CompressionLevel;

namespace Unity.IO.Compression
{
	public enum CompressionMode
	{
		Decompress = 0,
		Compress = 1,
	}

	public class GZipStream : Stream
	{
		readonly Gzip m_inner;

		// The plug-in takes a compression level from 0 (none) to 9 (smallest) as its third argument.
		public GZipStream(Stream stream, CompressionMode mode, int level)
		{
			m_inner = mode == CompressionMode.Compress
				? new Gzip(stream, level <= 0 ? Level.NoCompression : level < 6 ? Level.Fastest : level < 9 ? Level.Optimal : Level.SmallestSize)
				: new Gzip(stream, System.IO.Compression.CompressionMode.Decompress);
		}

		public override bool CanRead { get { return m_inner.CanRead; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return m_inner.CanWrite; } }
		public override long Length { get { throw new System.NotSupportedException(); } }
		public override long Position { get { throw new System.NotSupportedException(); } set { throw new System.NotSupportedException(); } }
		public override void Flush() { m_inner.Flush(); }
		public override int Read(byte[] buffer, int offset, int count) { return m_inner.Read(buffer, offset, count); }
		public override void Write(byte[] buffer, int offset, int count) { m_inner.Write(buffer, offset, count); }
		public override long Seek(long offset, SeekOrigin origin) { throw new System.NotSupportedException(); }
		public override void SetLength(long value) { throw new System.NotSupportedException(); }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
