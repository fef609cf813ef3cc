/*
 * Tests transcode queueing and the domain and IP lookup of File Station against the fixture's
 * in-process NAS server. Each call runs in two flavours: awaited, which returns or throws, and
 * …Async, which reports through a callback whose lResult carries the status. The fixture is shared
 * by all tests in the class, so queue entries and files outlive a test, and each test uses its own
 * file names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.FileStaion;
using QtsHttp.ServerAPI;
using Xunit;

namespace BackEnd.Tests
{
	public class MediaTests : IClassFixture<NasFixture>
	{
		readonly NasFixture nas;

		public MediaTests(NasFixture nas) { this.nas = nas; }

		/// <summary>
		/// Completes on the callback's first answer, or throws TimeoutException after 10 seconds. A
		/// null request from the call means nothing was sent, so it is asserted first rather than
		/// left to time out.
		/// </summary>
		static async Task<ResponseCTX> Answer(Func<AsyncResponseCallback, Task<IRequestBase>> start)
		{
			var done = new TaskCompletionSource<ResponseCTX>();
			Assert.NotNull(await start(ctx => done.TrySetResult(ctx)));
			return await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
		}

		[Fact]
		public async Task TranscodeQueueAddListDelete()
		{
			nas.Put("/Multimedia/clip1.mp4", new byte[] { 1 });
			nas.Put("/Multimedia/clip2.mp4", new byte[] { 2 });
			var fs = await nas.OpenFileStation();
			// Entries to look up; the count passed with them below equals the list length.
			var names = new List<FileEntry> { new FileEntry { FileName = "clip1.mp4" }, new FileEntry { FileName = "clip2.mp4" } };

			await fs.AddVideoTranscode("/Multimedia/clip1.mp4", null);
			var added = await Answer(cb => fs.AddVideoTranscodeAsync("/Multimedia/clip2.mp4", null, cb));
			Assert.Equal(APIResult.Success, added.lResult);
			// Both adds are checked in the server's queue, keyed by the full NAS path.
			Assert.True(nas.Nas.TranscodeQueue.ContainsKey("/Multimedia/clip1.mp4") && nas.Nas.TranscodeQueue.ContainsKey("/Multimedia/clip2.mp4"));

			var queued = await ((QtsHttpFileStation)fs).TranscodeList("/Multimedia", 2, names, null);
			// A queued file reports 1 in Mp4_720, in name order.
			Assert.Equal(new long[] { 1, 1 }, queued.Select(e => e.Mp4_720));

			await fs.DeleteVideoTranscode("/Multimedia/clip1.mp4", null);
			var deleted = await Answer(cb => fs.DeleteVideoTranscodeAsync("/Multimedia/clip2.mp4", null, cb));
			Assert.Equal(APIResult.Success, deleted.lResult);
			Assert.DoesNotContain(nas.Nas.TranscodeQueue.Keys, k => k.Contains("clip"));

			var listed = await Answer(cb => ((QtsHttpFileStation)fs).GetTranscodeListAsync("/Multimedia", 2, names, cb));
			Assert.Equal(APIResult.Success, listed.lResult);
			var entries = listed.fsRequest.ResponseFileList();
			Assert.Equal(new[] { "clip1.mp4", "clip2.mp4" }, entries.Select(e => e.FileName));
			// Deleted files show 0 at every resolution, so the three fields sum to 0.
			Assert.All(entries, e => Assert.Equal(0, e.Mp4_240 + e.Mp4_360 + e.Mp4_720));

			// a name with & + and a space, in both flavours
			nas.Put("/Multimedia/c&1 +.mp4", new byte[] { 4 });
			// The queue key must equal the path exactly, so &, + and the space must not be taken
			// as a field separator or a space on the way.
			await fs.AddVideoTranscode("/Multimedia/c&1 +.mp4", null);
			Assert.True(nas.Nas.TranscodeQueue.ContainsKey("/Multimedia/c&1 +.mp4"));
			var special = new List<FileEntry> { new FileEntry { FileName = "c&1 +.mp4" } };
			Assert.Equal(1, (await ((QtsHttpFileStation)fs).TranscodeList("/Multimedia", 1, special, null)).Single().Mp4_720);
			Assert.Equal(1, (await Answer(cb => ((QtsHttpFileStation)fs).GetTranscodeListAsync("/Multimedia", 1, special, cb))).fsRequest.ResponseFileList().Single().Mp4_720);
			Assert.Equal(APIResult.Success, (await Answer(cb => fs.DeleteVideoTranscodeAsync("/Multimedia/c&1 +.mp4", null, cb))).lResult);
			Assert.Equal(APIResult.Success, (await Answer(cb => fs.AddVideoTranscodeAsync("/Multimedia/c&1 +.mp4", null, cb))).lResult);
			await fs.DeleteVideoTranscode("/Multimedia/c&1 +.mp4", null);
			Assert.Empty(nas.Nas.TranscodeQueue.Keys.Where(k => k.Contains("c&1")));
		}

		[Fact]
		public async Task TranscodeTwiceOrMissingFails()
		{
			nas.Put("/Multimedia/twice.mp4", new byte[] { 3 });
			var fs = await nas.OpenFileStation();
			await fs.AddVideoTranscode("/Multimedia/twice.mp4", null);

			// Exceptions are matched by type name only; a second add of a queued path throws
			// QNfileExistException.
			var exists = await Assert.ThrowsAnyAsync<Exception>(() => fs.AddVideoTranscode("/Multimedia/twice.mp4", null));
			Assert.Equal("QNfileExistException", exists.GetType().Name);
			var again = await Answer(cb => fs.AddVideoTranscodeAsync("/Multimedia/twice.mp4", null, cb));
			// The async flavour reports the same case as FailureFileExist.
			Assert.Equal(APIResult.FailureFileExist, again.lResult);

			// a file that is not there, or is not queued: the NAS's failure status, in both flavours
			var notAdded = await Assert.ThrowsAnyAsync<Exception>(() => fs.AddVideoTranscode("/Multimedia/none.mp4", null));
			// Adding or deleting an absent path gives the generic failure, unlike listing it,
			// which names the missing file.
			Assert.Equal("QNAPIResultFailException", notAdded.GetType().Name);
			Assert.Equal(APIResult.Failure, (await Answer(cb => fs.AddVideoTranscodeAsync("/Multimedia/none.mp4", null, cb))).lResult);
			var notDeleted = await Assert.ThrowsAnyAsync<Exception>(() => fs.DeleteVideoTranscode("/Multimedia/none.mp4", null));
			Assert.Equal("QNAPIResultFailException", notDeleted.GetType().Name);
			Assert.Equal(APIResult.Failure, (await Answer(cb => fs.DeleteVideoTranscodeAsync("/Multimedia/none.mp4", null, cb))).lResult);

			var missing = new List<FileEntry> { new FileEntry { FileName = "none.mp4" } };
			var none = await Assert.ThrowsAnyAsync<Exception>(() => ((QtsHttpFileStation)fs).TranscodeList("/Multimedia", 1, missing, null));
			Assert.Equal("QNfileNotExistException", none.GetType().Name);
			var listed = await Answer(cb => ((QtsHttpFileStation)fs).GetTranscodeListAsync("/Multimedia", 1, missing, cb));
			Assert.Equal(APIResult.FailureFileNotExist, listed.lResult);
		}

		[Fact]
		public async Task DomainIPList()
		{
			var fs = await nas.OpenFileStation();

			var info = await fs.GetDomainIPList(null);
			// The server answers with this machine's host name and the loopback address it listens
			// on.
			Assert.Equal(System.Net.Dns.GetHostName(), info.MyCloudNasName);
			Assert.Equal("127.0.0.1", info.NasLocalIP);

			var answer = await Answer(cb => fs.GetDomainIPListAsync(null, cb));
			Assert.Equal(APIResult.Success, answer.lResult);
			Assert.Equal("127.0.0.1", answer.fsRequest.ResponseNASInfo().NasHostIP);
		}

		[Fact]
		public async Task DomainIPListAfterSignOutFails()
		{
			// Kept as a variable because signing out needs the Server that opened the station.
			var server = nas.NewServer();
			await server.Login(StationType.FileStation);
			var fs = server.OpenFileStation();
			await server.CloseFileStation(fs);

			var signedOut = await Assert.ThrowsAnyAsync<Exception>(() => fs.GetDomainIPList(null));
			Assert.Equal("QNnotAuthorizationException", signedOut.GetType().Name);
			// Once signed out, the async flavour sends nothing and returns null, so no answer is
			// awaited.
			Assert.Null(await fs.GetDomainIPListAsync(null, ctx => { }));
		}
	}
}
