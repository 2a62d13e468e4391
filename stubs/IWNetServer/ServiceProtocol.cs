// Stand-in for the bgIW4 server's service protocol, not the real server: a frame of its own format,
// the line's and the body's lengths (32-bit, little-endian), then the UTF-8 line and the body.
using System;
using System.IO;
using System.Text;

namespace IWNetServer
{
	public static class ServiceProtocol
	{
		const int MaxLine = 64 * 1024;
		const int MaxBody = 16 * 1024 * 1024;

		public static void WriteFrame(Stream stream, string line, byte[] body)
		{
			var text = Encoding.UTF8.GetBytes(line);
			var length = body?.Length ?? 0;
			var frame = new byte[8 + text.Length + length];
			BitConverter.GetBytes(text.Length).CopyTo(frame, 0);
			BitConverter.GetBytes(length).CopyTo(frame, 4);
			text.CopyTo(frame, 8);
			body?.CopyTo(frame, 8 + text.Length);
			stream.Write(frame, 0, frame.Length);
			stream.Flush();
		}

		/// <summary>
		/// False at a clean end before a frame; EndOfStreamException for a frame cut short,
		/// InvalidDataException for impossible lengths. A frame without a body gives a null body.
		/// </summary>
		public static bool TryReadFrame(Stream stream, out string line, out byte[] body)
		{
			line = null;
			body = null;
			var header = new byte[8];
			var first = stream.Read(header, 0, header.Length);
			if (first == 0)
				return false;
			ReadExactly(stream, header, first, header.Length - first);
			var lineLength = BitConverter.ToInt32(header, 0);
			var bodyLength = BitConverter.ToInt32(header, 4);
			if (lineLength < 0 || lineLength > MaxLine || bodyLength < 0 || bodyLength > MaxBody)
				throw new InvalidDataException("Malformed frame header");
			var text = new byte[lineLength];
			ReadExactly(stream, text, 0, lineLength);
			line = Encoding.UTF8.GetString(text);
			if (bodyLength > 0)
			{
				body = new byte[bodyLength];
				ReadExactly(stream, body, 0, bodyLength);
			}
			return true;
		}

		static void ReadExactly(Stream stream, byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				var read = stream.Read(buffer, offset, count);
				if (read == 0)
					throw new EndOfStreamException("The frame was cut short");
				offset += read;
				count -= read;
			}
		}
	}
}
