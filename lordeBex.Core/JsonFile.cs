using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Text;

namespace lordeBex.Core
{
	static class JsonFile
	{
		public static T Read<T>(string path)
		{
			using (var stream = File.OpenRead(path))
				return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
		}

		public static void Write<T>(string path, T value)
		{
			using (var stream = new MemoryStream())
			{
				// ownsStream is false so the MemoryStream stays readable after the writer is
				// disposed; output is indented with two spaces.
				using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, false, true, "  "))
					new DataContractJsonSerializer(typeof(T)).WriteObject(writer, value);
				WriteAtomically(path, stream.ToArray());
			}
		}

		//Write the whole file, then swap it in, so a crash mid-save cannot leave a half file.
		//WriteThrough pushes the bytes past the Windows write cache before the swap.
		public static void WriteAtomically(string path, byte[] content)
		{
			// The temporary file sits beside the target, so the swap stays on one volume. A
			// leftover .tmp from a crash is overwritten by FileMode.Create.
			var temporary = path + ".tmp";
			using (var stream = new FileStream(temporary, FileMode.Create, FileAccess.Write, FileShare.None,
				4096, FileOptions.WriteThrough))
				stream.Write(content, 0, content.Length);
			// File.Replace needs an existing destination, so the first save moves instead.
			if (File.Exists(path))
				File.Replace(temporary, path, null);
			else
				File.Move(temporary, path);
		}
	}
}
