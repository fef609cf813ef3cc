/*
 * Covers the server object's session life cycle: agent name, timeouts, sign-in as FileStation or
 * NasSystem, the API version, listing shares and sign-out, plus a wrong password, an unreachable
 * port and a NAS that holds its answer past the timeout. Each test builds its own server with
 * nas.NewServer and watches nas.Nas.Sessions to see sign-in and sign-out take effect on the NAS.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.FileStaion;
using Xunit;

namespace BackEnd.Tests
{
	public class FileStationTests : IClassFixture<NasFixture>
	{
		readonly NasFixture nas;

		public FileStationTests(NasFixture nas) { this.nas = nas; }

		[Fact]
		public async Task SignInListSharesAndSignOut()
		{
			var server = nas.NewServer();
			Assert.True(server.SetAgentName("BackEnd.Tests"));
			Assert.True(server.SetTimeouts(10000));
			await server.Login(StationType.FileStation);
			Assert.Equal(APIVersion.FileStationApiV1, server.QueryFileStationVersion());
			// Exactly one session exists after sign-in, which relies on xUnit running one class's
			// tests one at a time.
			Assert.Single(nas.Nas.Sessions);
			var fs = server.OpenFileStation();

			var shares = await fs.GetShareFolderList(null);
			Assert.Equal(new[] { "Multimedia", "Public" }, shares.Select(e => e.FileName).OrderBy(n => n));

			var done = new TaskCompletionSource<ResponseCTX>();
			await fs.GetShareFolderListAsync(null, ctx => done.TrySetResult(ctx));
			var answer = await done.Task.WaitAsync(System.TimeSpan.FromSeconds(10));
			Assert.Equal(APIResult.Success, answer.lResult);
			Assert.Equal(2, answer.fsRequest.ResponseFileList().Count);

			// a timeout set once signed in reaches the File Station in use, and one set while only NAS System
			// is signed in reaches the File Station signed in after it
			Assert.True(server.SetTimeouts(1000));
			var later = nas.NewServer();
			later.ServerInfo.PortNumber = nas.Nas.Port;
			await later.Login(StationType.NasSystem);
			Assert.True(later.SetTimeouts(1000));
			await later.Login(StationType.FileStation);
			// The 3000 ms hold is longer than the 1000 ms timeout, so both GetFileList calls must
			// throw TimeoutException.
			nas.Nas.Answering = call => { if (call["func"] == "get_list") System.Threading.Thread.Sleep(3000); };
			try
			{
				await Assert.ThrowsAsync<System.TimeoutException>(() => fs.GetFileList("/Public", 0, 10, null));
				await Assert.ThrowsAsync<System.TimeoutException>(() => later.OpenFileStation().GetFileList("/Public", 0, 10, null));
			}
			finally { nas.Nas.Answering = null; }
			await later.CloseFileStation(later.OpenFileStation());
			await later.CloseSystem(later.OpenSystem());

			await server.CloseFileStation(fs);
			// Each session opened here has been closed, so the NAS holds none.
			Assert.Empty(nas.Nas.Sessions);
		}

		[Fact]
		public async Task WrongPasswordThrows()
		{
			var server = nas.NewServer("wrong");
			await Assert.ThrowsAnyAsync<System.Exception>(() => server.Login(StationType.FileStation));
			// After a failed sign-in there is no FileStation to open, and OpenFileStation returns
			// null.
			Assert.Null(server.OpenFileStation());
		}

		[Fact]
		public async Task UnreachableOrSlowNasFailsWithinTheTimeout()
		{
			// nothing listens on the port: the connection error comes back at once, not as a timeout
			var server = nas.NewServer();
			// Nothing listens on FreePort, so sign-in fails at connect, well inside the 20 s
			// timeout.
			server.SetFileStationPortNum(NasStandIn.NasServer.FreePort());
			Assert.True(server.SetTimeouts(20000));
			var clock = Stopwatch.StartNew();
			var ex = await Assert.ThrowsAnyAsync<Exception>(() => server.Login(StationType.FileStation));
			Assert.IsNotType<TimeoutException>(ex);
			Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), clock.Elapsed.ToString());

			// the NAS holds its answer past the 1 s timeout: both flavours report the timeout once it is over
			server = nas.NewServer();
			Assert.True(server.SetTimeouts(1000));
			await server.Login(StationType.FileStation);
			var fs = server.OpenFileStation();
			var release = new SemaphoreSlim(0);
			nas.Nas.Answering = call => { if (call["func"] == "get_tree") release.Wait(TimeSpan.FromSeconds(10)); };
			try
			{
				var plain = fs.GetShareFolderList(null);
				await Task.WhenAny(plain, Task.Delay(5000));
				// The plain call must finish within 5 s, while the held answer would not come for
				// 10 s.
				Assert.True(plain.IsCompleted, "the plain call still waits for the held answer");
				await Assert.ThrowsAsync<TimeoutException>(() => plain);

				var done = new TaskCompletionSource<ResponseCTX>();
				await fs.GetShareFolderListAsync(null, ctx => done.TrySetResult(ctx));
				await Task.WhenAny(done.Task, Task.Delay(5000));
				Assert.True(done.Task.IsCompleted, "the async call still waits for the held answer");
				// The async call reports the timeout as FailureNetworkTimeout instead of throwing.
				Assert.Equal(APIResult.FailureNetworkTimeout, done.Task.Result.lResult);
			}
			finally
			{
				nas.Nas.Answering = null;
				// Two releases, one for each get_tree call held above.
				release.Release(2);
			}
			await server.CloseFileStation(fs);
		}
	}
}
