using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NasStandIn;
using Xunit;
using ZalroVo;
using ZalroVo.protocols;

namespace BackEnd.Tests
{
	/// <summary>ZalroVo's finder against the stand-in NAS answering on 127.0.0.2:8097; the finder listens on 8097 of every address.</summary>
	[Collection("finder")]
	public class FinderTests : IDisposable
	{
		const string NasAddress = "127.0.0.2";

		readonly NasServer nas = new NasServer(0, Path.GetTempPath(), "admin", "secret", "StandInNAS", "5.1.2");

		public FinderTests()
		{
			nas.MacAddress = "24:5E:BE:12:DA:34"; // DA lands at an odd offset: the old Unicode round trip garbled it
			nas.StartFinder(NasAddress);
			// This static setting is shared by every Service. The "finder" collection keeps these
			// tests from running at the same time.
			ProtocolDefine.DEVICE_BCCLIENT_ADDRESS = NasAddress;
		}

		public void Dispose()
		{
			// The finder is stopped before the server is disposed.
			nas.StopFinder();
			nas.Dispose();
		}

		RemoteNAS Search(Service service)
		{
			// Continuations run asynchronously, so nothing waiting on the task runs on the
			// finder's receive thread.
			var found = new TaskCompletionSource<RemoteNAS>(TaskCreationOptions.RunContinuationsAsynchronously);
			service.StartSearchNAS(this, ctx => found.TrySetResult(ctx.RemoteNASInfo));
			bool answered = found.Task.Wait(TimeSpan.FromSeconds(10));
			// The search is stopped before the answer is checked, so it is stopped even when
			// nothing answered.
			Assert.True(service.StopSearchNAS());
			Assert.True(answered, "no NAS answered");
			return found.Task.Result;
		}

		[Fact]
		public void SearchFindsTheStandInAgainAfterStop()
		{
			var service = new Service();
			// The second pass checks that the same Service finds the NAS again after
			// StopSearchNAS.
			for (int i = 0; i < 2; i++)
			{
				RemoteNAS found = Search(service);
				Assert.Equal("StandInNAS", found.ServerName);
				Assert.Equal(NasAddress, found.IPAddress);
				Assert.Equal(nas.Port, found.WebServerPort);
				Assert.Equal(nas.Port, found.AdminWebPort);
				// The MAC comes back in lower case with no separators.
				Assert.Equal("245ebe12da34", found.MACAddress);
				Assert.Equal("5.1.2", found.Version);
				Assert.Equal(nas.Model, found.DisplayModelName);
			}
		}

		[Fact]
		public async Task AnswerWithoutServerNameIsIgnored()
		{
			var answers = new BlockingCollection<RemoteNAS>();
			var service = new Service();
			service.StartSearchNAS(this, ctx => answers.Add(ctx.RemoteNASInfo));
			try
			{
				// This takes the NAS's own answer, so only later answers remain.
				Assert.True(answers.TryTake(out _, 10000), "no NAS answered");
				using (var other = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.3"), 0)))
				{
					// a bare request carries no server name; sent just before a real answer from the same sender
					byte[] request = { 0, 0, 0, 0, 0, 0, (byte)'C', (byte)'l', 0, 0, 1, 0, 0, 0, 0, 0 };
					// The NAS answers this request with real answer bytes, which are forwarded
					// below.
					other.Send(request, request.Length, NasAddress, NasServer.FinderPort);
					UdpReceiveResult answer = await other.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(10));
					var finder = new IPEndPoint(IPAddress.Loopback, ProtocolDefine.DEVICE_BCCLIENT_PORT);
					// a datagram shorter than the 8-byte header is dropped, not read past its end
					other.Send(new byte[3], 3, finder);
					other.Send(request, request.Length, finder);
					other.Send(answer.Buffer, answer.Buffer.Length, finder);
				}
				Assert.True(answers.TryTake(out RemoteNAS next, 10000), "the real answer did not arrive");
				Assert.Equal("127.0.0.3", next.IPAddress);
				Assert.Equal("StandInNAS", next.ServerName);
				// Neither the 3-byte datagram nor the bare request produced an answer.
				Assert.Empty(answers);
			}
			finally
			{
				service.StopSearchNAS();
			}
		}
	}
}
