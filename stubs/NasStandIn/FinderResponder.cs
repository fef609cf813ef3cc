// Stand-in for the NAS's finder answer: on UDP port 8097 of one address it answers each finder request
// (ZalroVo's StartSearchNAS) with the NAS's name, firmware version, workgroup, MAC address, ports and model.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace NasStandIn
{
	public partial class NasServer
	{
		public const int FinderPort = 8097;

		static readonly byte[] FinderPreamble = { 0, 0, 0, 0, 0, 0, (byte)'C', (byte)'l' };

		UdpClient finder;

		/// <summary>Answers finder requests arriving on UDP address:8097. The finder takes the NAS's IP from the answer's sender, i.e. address.</summary>
		public void StartFinder(string address)
		{
			var udp = new UdpClient(AddressFamily.InterNetwork);
			udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			udp.Client.Bind(new IPEndPoint(IPAddress.Parse(address), FinderPort));
			finder = udp;
			Task.Run(() => Finder(udp));
		}

		public void StopFinder()
		{
			finder?.Dispose();
		}

		async Task Finder(UdpClient udp)
		{
			while (true)
			{
				UdpReceiveResult request;
				try { request = await udp.ReceiveAsync(); }
				catch (Exception) { return; }
				if (!IsFinderRequest(request.Buffer))
					continue;
				try { await udp.SendAsync(FinderAnswer(request.Buffer), request.RemoteEndPoint); }
				catch (SocketException) { }
			}
		}

		/// <summary>The 16-byte request: 6 zero bytes, "Cl", then little-endian ushorts SeqNum, Cmd = 1, Result, pad.</summary>
		static bool IsFinderRequest(byte[] request)
		{
			return request.Length == 16 && request.AsSpan(0, 8).SequenceEqual(FinderPreamble) && BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(10)) == 1;
		}

		/// <summary>The request's 16-byte header, then the tags the finder reads.</summary>
		byte[] FinderAnswer(byte[] request)
		{
			// firmware "5.1.2": major and minor in one byte (0x51), then the rest (".2") as characters, 8 bytes in all
			string[] v = FirmwareVersion.Split('.');
			var version = new byte[8];
			version[0] = (byte)(int.Parse(v[0]) << 4 | int.Parse(v[1]));
			byte[] rest = Encoding.ASCII.GetBytes(FirmwareVersion.Substring(v[0].Length + 1 + v[1].Length));
			Array.Copy(rest, 0, version, 1, Math.Min(rest.Length, 7));

			var answer = new List<byte>(request);
			AddTag(answer, 0x01, Encoding.UTF8.GetBytes(ServerName));
			AddTag(answer, 0x02, version);
			AddTag(answer, 0x09, Encoding.UTF8.GetBytes(Workgroup));
			AddTag(answer, 0x0C, PhysicalAddress.Parse(MacAddress).GetAddressBytes());
			AddTag(answer, 0x20, Int(1)); // configured
			AddTag(answer, 0x35, Int(Port)); // admin web port
			AddTag(answer, 0x49, Encoding.UTF8.GetBytes(Model));
			AddTag(answer, 0x105, Int(Port)); // web server port: the same HTTP server here
			AddTag(answer, 0x106, Int(SslPort));
			AddTag(answer, 0x107, Int(SslPort));
			return answer.ToArray();
		}

		/// <summary>Adds [id][len][data], or for ids above 0xFF the extension tag [0xCA][5 + len][id: 4 bytes LE][len][data].</summary>
		static void AddTag(List<byte> answer, int id, byte[] data)
		{
			if (id > 0xFF)
				answer.AddRange(new byte[] { 0xCA, checked((byte)(5 + data.Length)) }.Concat(Int(id)));
			else
				answer.Add((byte)id);
			answer.Add(checked((byte)data.Length));
			answer.AddRange(data);
		}

		static byte[] Int(int value)
		{
			var bytes = new byte[4];
			BinaryPrimitives.WriteInt32LittleEndian(bytes, value);
			return bytes;
		}
	}
}
