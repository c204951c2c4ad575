/*
 * Writes a message body as one Binary element of base64 text, taken from an in-memory byte segment
 * or read in chunks from a stream, depending on which constructor was used.
 */
namespace ServiceBase.JsonSupport
{
	using System;
	using System.IO;
	using System.Linq;
	using System.ServiceModel.Channels;
	using System.Xml;

	public class RawBodyWriter : BodyWriter
	{
		private ArraySegment<byte> _buffer;
		private readonly Stream _stream;

		public RawBodyWriter(ArraySegment<byte> buffer)
			: base(true)
		{
			_buffer = buffer;
		}

		public RawBodyWriter(byte[] buffer, int offset, int count)
			: base(true)
		{
			_buffer = new ArraySegment<byte>(buffer, offset, count);
		}
		public RawBodyWriter(byte[] buffer) : this(buffer, 0, buffer.Length) { }

		/// <summary>
		/// Constructor. Body will be streamed.
		/// </summary>
		public RawBodyWriter(Stream stream)
			: base(false)
		{
			_stream = stream;
		}

		/// <summary>
		/// Only the stream constructor sets the stream, so the byte-array constructors always take
		/// the buffered path.
		/// </summary>
		private bool IsStreamed { get { return _stream != null; } }

		protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
		{
			writer.WriteStartElement("Binary");
			if (IsStreamed)
			{
				// Stream rather than buffer.
				const int bufferSize = 1000;
				var buffer = new byte[bufferSize];
				int nbytes;

				do
				{
					// Reads until Read returns zero, so a 2500-byte stream is written as chunks of
					// 1000, 1000 and 500.
					nbytes = _stream.Read(buffer, 0, buffer.Length);
					if (nbytes > 0)
					{
						writer.WriteBase64(buffer, 0, nbytes);
					}
				} while (nbytes > 0);
			}
			else
			{
				writer.WriteBase64(_buffer.Array, _buffer.Offset, _buffer.Count);
			}
			writer.WriteEndElement();
		}
	}
}
