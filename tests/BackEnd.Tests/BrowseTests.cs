/*
 * Checks the read-only calls against the NAS fixture: firmware version, shares, folder listing and
 * counts, file status, search, file and thumbnail URLs, and cancelling requests in flight. Most
 * calls are tried two ways: the awaited method that returns its result, and its …Async twin, whose
 * result is read back from ctx.fsRequest through the Response… helpers once the callback fires.
 * Tests that need a request kept open install nas.Nas.Answering to block the fixture's reply for
 * one func until a semaphore is released. They clear it in finally so other tests sharing the
 * fixture are not held.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.FileStaion;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>Jobs 3-8 and 24: firmware version, shares, folder lists, file status, search, file URLs, cancel.</summary>
	public class BrowseTests : IClassFixture<NasFixture>
	{
		/// <summary>
		/// Upper bound on every wait in this class, so a lost answer fails a test instead of
		/// hanging it.
		/// </summary>
		static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
		readonly NasFixture nas;

		public BrowseTests(NasFixture nas) { this.nas = nas; }

		/// <summary>Runs an …Async member and waits for its callback.</summary>
		static async Task<ResponseCTX> Answer(Func<AsyncResponseCallback, Task<IRequestBase>> start)
		{
			// Unlike the archive tests' Done, this takes the first callback whatever its status,
			// so it suits calls that answer once.
			var done = new TaskCompletionSource<ResponseCTX>();
			// The …Async call must hand back a request object, as Abort and DestroyRequest need
			// one.
			Assert.NotNull(await start(ctx => done.TrySetResult(ctx)));
			var answer = await done.Task.WaitAsync(Wait);
			// Any first answer other than Success fails the calling test here.
			Assert.Equal(APIResult.Success, answer.lResult);
			return answer;
		}

		[Fact]
		public async Task FirmwareVersion()
		{
			var fs = await nas.OpenFileStation();
			Assert.Equal(NasFixture.Firmware, await fs.GetFirmwareVersion(null));
			var answer = await Answer(cb => fs.GetFirmwareVersionAsync(null, cb));
			Assert.Equal(NasFixture.Firmware, answer.fsRequest.ResponseFirmwareVersion());
		}

		[Fact]
		public async Task ListFolder()
		{
			nas.Put("/Public/list/a.txt", new byte[3]);
			nas.Put("/Public/list/b.txt", new byte[5]);
			nas.Put("/Public/list/sub/c.txt", new byte[1]);
			var fs = await nas.OpenFileStation();

			// The count is 3: a.txt, b.txt and the folder sub. sub/c.txt sits inside sub and is
			// not counted.
			Assert.Equal(3, await fs.GetFileListCount("/Public/list", null));
			// Start 1 and count 2 over a.txt, b.txt, sub skip a.txt and return b.txt and sub.
			var page = await fs.GetFileList("/Public/list", 1, 2, null);
			Assert.Equal(new[] { "b.txt", "sub" }, page.Select(e => e.FileName));
			// A folder such as sub reports size 0.
			Assert.Equal(new[] { 5L, 0L }, page.Select(e => e.FileSize));
			Assert.Equal(new[] { false, true }, page.Select(e => e.IsDir));
			// Each entry's FilePath is the folder that was listed, not the entry's own path.
			Assert.All(page, e => Assert.Equal("/Public/list", e.FilePath));

			var count = await Answer(cb => fs.GetFileListCountAsync("/Public/list", null, cb));
			Assert.Equal(3, count.fsRequest.ResponseFileListCount());
			var list = await Answer(cb => fs.GetFileListAsync("/Public/list", 0, 10, null, cb));
			Assert.Equal(new[] { "a.txt", "b.txt", "sub" }, list.fsRequest.ResponseFileList().Select(e => e.FileName));

			// a folder name with query-reserved characters
			nas.Put("/Public/r&d=1 #2+/x.txt", new byte[2]);
			// "/Public/r&d=1 #2+" holds &, =, space, # and +. Each would cut or change a query
			// string if not escaped, so every call below must reach the same folder.
			var reserved = await Answer(cb => fs.GetFileListAsync("/Public/r&d=1 #2+", 0, 10, null, cb));
			Assert.Equal(new[] { "x.txt" }, (await fs.GetFileList("/Public/r&d=1 #2+", 0, 10, null)).Select(e => e.FileName));
			Assert.Equal(1, await fs.GetFileListCount("/Public/r&d=1 #2+", null));
			Assert.Equal(2L, (await fs.GetFileStatus("/Public/r&d=1 #2+/x.txt", null)).FileSize);
			Assert.Equal(2L, (await Answer(cb => fs.GetFileStatusAsync("/Public/r&d=1 #2+/x.txt", null, cb))).fsRequest.ResponseFileStatus().FileSize);
			Assert.Equal(new[] { "x.txt" }, reserved.fsRequest.ResponseFileList().Select(e => e.FileName));
			Assert.All(reserved.fsRequest.ResponseFileList(), e => Assert.Equal("/Public/r&d=1 #2+", e.FilePath));
		}

		[Fact]
		public async Task FileStatus()
		{
			string local = nas.Put("/Public/stat/status.zip", new byte[7]);
			var time = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Local);
			// The time is set in local time because MT is compared as local time, formatted
			// yyyy/MM/dd HH:mm:ss.
			System.IO.File.SetLastWriteTime(local, time);
			var fs = await nas.OpenFileStation();

			var status = await fs.GetFileStatus("/Public/stat/status.zip", null);
			Assert.Equal(("status.zip", "/Public/stat", 7L, false, true), (status.FileName, status.FilePath, status.FileSize, status.IsDir, status.IsCompressed));
			Assert.Equal("2021/03/04 05:06:07", status.MT);
			Assert.Equal(NasFixture.User, status.Owner);
			Assert.False(string.IsNullOrEmpty(status.Group));
			// FolderPermission must be three octal digits, such as 755.
			Assert.Matches("^[0-7]{3}$", status.FolderPermission);

			var answer = await Answer(cb => fs.GetFileStatusAsync("/Public/stat", null, cb));
			Assert.True(answer.fsRequest.ResponseFileStatus().IsDir);
			// An empty path is refused with ArgumentException by the …Async call itself.
			await Assert.ThrowsAsync<ArgumentException>(() => fs.GetFileStatusAsync("", null, ctx => { }));

			// the session has timed out on the NAS: its "not logged in" answer is reported to the callback as a failure
			nas.Nas.Sessions.Clear();
			// The callback is written out here because Answer would reject the Failure this step
			// expects.
			var expired = new TaskCompletionSource<ResponseCTX>();
			await fs.GetFileStatusAsync("/Public/stat/status.zip", null, ctx => expired.TrySetResult(ctx));
			Assert.Equal(APIResult.Failure, (await expired.Task.WaitAsync(Wait)).lResult);
		}

		[Fact]
		public async Task SearchFile()
		{
			nas.Put("/Multimedia/find/one-hit.txt", new byte[1]);
			nas.Put("/Multimedia/find/deep/two-HIT.txt", new byte[2]);
			nas.Put("/Multimedia/find/miss.txt", new byte[1]);
			var fs = await nas.OpenFileStation();

			var hits = await fs.SearchFile("/Multimedia/find", "hit", 10, null);
			// The search reaches into the deep subfolder and ignores case, so "hit" finds
			// "two-HIT.txt" and leaves out miss.txt.
			Assert.Equal(new[] { "one-hit.txt", "two-HIT.txt" }, hits.Select(e => e.FileName).OrderBy(n => n));
			var answer = await Answer(cb => fs.SearchFileAsync("/Multimedia/find", "HIT", 10, null, cb));
			// Sizes 1 and 2 show that the async search with "HIT" finds the same two files.
			Assert.Equal(new[] { 1L, 2L }, answer.fsRequest.ResponseFileList().Select(e => e.FileSize).OrderBy(n => n));
		}

		[Fact]
		public async Task FileAndThumbnailUrls()
		{
			byte[] photo = Encoding.UTF8.GetBytes("photo bytes");
			byte[] note = Encoding.UTF8.GetBytes("note bytes");
			nas.Put("/Multimedia/pics/my photo.jpg", photo);
			nas.Put("/Multimedia/pics/note.txt", note);
			// This test uses its own server and session, because it closes them at the end.
			var server = nas.NewServer();
			await server.Login(StationType.FileStation);
			var fs = server.OpenFileStation();
			// The HttpClient has no sign-in of its own, so each URL alone must be enough to fetch
			// the file.
			using var http = new HttpClient();

			Assert.Equal(photo, await http.GetByteArrayAsync(fs.GetFileURL("/Multimedia/pics/my photo.jpg")));
			Assert.Equal(note, await http.GetByteArrayAsync(fs.GetFileURL("/Multimedia/pics/note.txt")));
			// The thumbnail URL is checked to return the photo's own bytes.
			Assert.Equal(photo, await http.GetByteArrayAsync(fs.GetImgThumbURL("/Multimedia/pics/my photo.jpg")));
			// reserved characters in the folder and the file name
			nas.Put("/Multimedia/a&b #1/c&d=e.jpg", note);
			Assert.Equal(note, await http.GetByteArrayAsync(fs.GetFileURL("/Multimedia/a&b #1/c&d=e.jpg")));
			Assert.Equal(note, await http.GetByteArrayAsync(fs.GetImgThumbURL("/Multimedia/a&b #1/c&d=e.jpg")));

			// signed out, there is no URL to hand out
			await server.CloseFileStation(fs);
			// After CloseFileStation, GetFileURL returns an empty string.
			Assert.Equal("", fs.GetFileURL("/Multimedia/pics/note.txt"));
		}

		[Fact]
		public async Task CancelRunningRequests()
		{
			var fs = await nas.OpenFileStation();
			var arrived = new SemaphoreSlim(0);
			// each held request waits for its own release, so a release cannot answer a later request
			var held = new System.Collections.Generic.List<SemaphoreSlim>();
			nas.Nas.Answering = call =>
			{
				if (call["func"] != "get_list") return;
				// The hook runs on the fixture's side for each call, so held is locked wherever it
				// is read or changed.
				var own = new SemaphoreSlim(0);
				lock (held) held.Add(own);
				arrived.Release();
				own.Wait(Wait);
			};
			try
			{
				// The same check runs twice, once cancelling through request.Abort and once
				// through fs.DestroyRequest.
				foreach (bool destroy in new[] { false, true })
				{
					var done = new TaskCompletionSource<ResponseCTX>();
					var request = await fs.GetFileListAsync("/Public", 0, 10, null, ctx => done.TrySetResult(ctx));
					Assert.True(await arrived.WaitAsync(Wait));
					Assert.True(destroy ? fs.DestroyRequest(request) : request.Abort());
					Assert.Equal(APIResult.SuccessAbort, (await done.Task.WaitAsync(Wait)).lResult);
					// Frees the request just cancelled so the fixture's held reply can return.
					lock (held) held[held.Count - 1].Release();
				}

				// Task.Run lets the awaited call block while the test waits for arrived and then
				// aborts everything.
				var plain = Task.Run(() => fs.GetFileList("/Public", 0, 10, null));
				Assert.True(await arrived.WaitAsync(Wait));
				// AbortAllOperation is reached through a cast to QtsHttpFileStation, and it turns
				// the blocked awaited call into an OperationCanceledException.
				Assert.Equal(APIResult.Success, ((QtsHttp.ServerAPI.QtsHttpFileStation)fs).AbortAllOperation());
				await Assert.ThrowsAnyAsync<OperationCanceledException>(() => plain.WaitAsync(Wait));
			}
			finally
			{
				nas.Nas.Answering = null;
				lock (held) held.ForEach(own => own.Release());
			}

			// an upload aborted midway is not sent: SuccessAbort, and no file, whole or cut off, on the NAS
			var inProgress = new TaskCompletionSource<bool>();
			var final = new TaskCompletionSource<ResponseCTX>();
			// 20,000,000 bytes keep the upload running long enough that it is still going when the
			// first progress answer arrives.
			var upload = await fs.UploadFileByPathAsync("local.bin", "/Public/cut.bin", new System.IO.MemoryStream(new byte[20_000_000]), null,
				ctx => { if (ctx.lResult == APIResult.SuccessInprogress) inProgress.TrySetResult(true); else final.TrySetResult(ctx); });
			await inProgress.Task.WaitAsync(Wait);
			Assert.True(upload.Abort());
			Assert.Equal(APIResult.SuccessAbort, (await final.Task.WaitAsync(Wait)).lResult);
			var cancel = new CancellationTokenSource();
			// The awaited flavour is cancelled through its token from the progress callback once
			// more than 2,000,000 bytes are reported.
			await Assert.ThrowsAnyAsync<OperationCanceledException>(() => fs.UploadFileByPath("local.bin", "/Public/cut.bin", null,
				new System.IO.MemoryStream(new byte[20_000_000]), (o, bytes) => { if (bytes > 2_000_000) cancel.Cancel(); }, cancel));
			// Neither cancelled upload may leave /Public/cut.bin behind.
			Assert.False(System.IO.File.Exists(nas.Local("/Public/cut.bin")));
			// later calls on the same File Station still work: the shares, one folder entry each
			var shares = await Answer(cb => fs.GetShareFolderListAsync(null, cb));
			Assert.Equal(new[] { "Multimedia", "Public" }, shares.fsRequest.ResponseFileList().Where(e => e.IsDir).Select(e => e.FileName).OrderBy(n => n));
		}
	}
}
