// Stands in for the Windows Runtime members ZalroVo's finder calls from Windows.Networking.Sockets,
// Windows.Networking and Windows.Foundation: DatagramSocket, its MessageReceived event and arguments,
// HostName and TypedEventHandler, over .NET's own UDP socket.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
	public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Networking
{
	public class HostName
	{
		public HostName(string hostName)
		{
			CanonicalName = hostName;
		}

		public string CanonicalName { get; }
	}
}

namespace Windows.Networking.Sockets
{
	public class DatagramSocketMessageReceivedEventArgs
	{
		readonly byte[] data;

		internal DatagramSocketMessageReceivedEventArgs(HostName remoteAddress, byte[] data)
		{
			RemoteAddress = remoteAddress;
			this.data = data;
		}

		public HostName RemoteAddress { get; }

		public IInputStream GetDataStream()
		{
			return new InputStream(data);
		}
	}

	/// <summary>A UDP socket bound to port serviceName of every address, sending broadcasts too.</summary>
	public class DatagramSocket : IDisposable
	{
		readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		bool disposed;

		public event TypedEventHandler<DatagramSocket, DatagramSocketMessageReceivedEventArgs> MessageReceived;

		public DatagramSocket()
		{
			socket.EnableBroadcast = true;
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
		}

		public Task BindServiceNameAsync(string localServiceName)
		{
			// Unlike the Windows Runtime, which also takes a service name here, this stub accepts
			// only a port number and throws on anything int.Parse rejects.
			socket.Bind(new IPEndPoint(IPAddress.Any, int.Parse(localServiceName)));
			_ = Receive();
			return Task.CompletedTask;
		}

		public Task<IOutputStream> GetOutputStreamAsync(HostName remoteHostName, string remoteServiceName)
		{
			// The Windows Runtime resolves a host name given here; this stub needs an IP address
			// literal and throws otherwise.
			var remote = new IPEndPoint(IPAddress.Parse(remoteHostName.CanonicalName), int.Parse(remoteServiceName));
			return Task.FromResult<IOutputStream>(new OutputStream(bytes => socket.SendToAsync(bytes, SocketFlags.None, remote)));
		}

		async Task Receive()
		{
			var buffer = new byte[65536];
			while (!disposed)
			{
				SocketReceiveFromResult r;
				try
				{
					r = await socket.ReceiveFromAsync(buffer, SocketFlags.None, new IPEndPoint(IPAddress.Any, 0));
				}
				catch (SocketException) when (!disposed)
				{
					continue;
				}
				catch (Exception)
				{
					return;
				}
				var remote = new HostName(((IPEndPoint)r.RemoteEndPoint).Address.ToString());
				MessageReceived?.Invoke(this, new DatagramSocketMessageReceivedEventArgs(remote, buffer.AsSpan(0, r.ReceivedBytes).ToArray()));
			}
		}

		public void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			socket.Dispose();
		}
	}
}
