// Stands in for the Windows Runtime members ZalroVo's finder calls from Windows.Storage.Streams
// (IInputStream, IOutputStream, DataWriter) and System.IO.WindowsRuntimeStreamExtensions.AsStreamForRead,
// over byte arrays and .NET's own streams.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage.Streams
{
	public interface IInputStream
	{
	}

	public interface IOutputStream : IDisposable
	{
	}

	/// <summary>The bytes of one received datagram.</summary>
	internal class InputStream : IInputStream
	{
		internal readonly byte[] Data;

		internal InputStream(byte[] data)
		{
			Data = data;
		}
	}

	/// <summary>Sends each stored buffer as one datagram.</summary>
	internal class OutputStream : IOutputStream
	{
		internal readonly Func<byte[], Task> Send;

		internal OutputStream(Func<byte[], Task> send)
		{
			Send = send;
		}

		public void Dispose()
		{
		}
	}

	public class DataWriter : IDisposable
	{
		readonly IOutputStream stream;
		readonly MemoryStream buffer = new MemoryStream();

		public DataWriter(IOutputStream outputStream)
		{
			stream = outputStream;
		}

		public void WriteBytes(byte[] value)
		{
			buffer.Write(value, 0, value.Length);
		}

		public async Task<uint> StoreAsync()
		{
			byte[] bytes = buffer.ToArray();
			buffer.SetLength(0);
			await ((OutputStream)stream).Send(bytes);
			return (uint)bytes.Length;
		}

		public void Dispose()
		{
			stream.Dispose();
		}
	}
}

namespace System.IO
{
	public static class WindowsRuntimeStreamExtensions
	{
		public static Stream AsStreamForRead(this global::Windows.Storage.Streams.IInputStream windowsRuntimeStream, int bufferSize)
		{
			return new MemoryStream(((global::Windows.Storage.Streams.InputStream)windowsRuntimeStream).Data, false);
		}
	}
}
