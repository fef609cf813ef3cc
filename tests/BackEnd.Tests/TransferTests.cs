/*
 * Tests uploading, downloading and resumable chunked uploading through File Station against the
 * fixture's NAS server. Each runs in the awaited flavour with a progress delegate and in the
 * …Async flavour, whose callback sees in-progress answers before a final one. For chunked uploads
 * a test plants partial data in .upload_<id>/data next to the target and checks that progress
 * counts it. The class shares one fixture, so tests work in separate folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.FileStaion;
using Xunit;

namespace BackEnd.Tests
{
	public class TransferTests : IClassFixture<NasFixture>
	{
		readonly NasFixture nas;

		public TransferTests(NasFixture nas) { this.nas = nas; }

		/// <summary>Content that is not text: every byte value, over more than one 1 MB send buffer when n is large.</summary>
		static byte[] Bytes(int n, int seed) => Enumerable.Range(0, n).Select(i => (byte)(i * 31 + seed)).ToArray();

		/// <summary>
		/// Copies a stream from its current position to its end into an array.
		/// </summary>
		static byte[] ReadAll(Stream s) { using (var ms = new MemoryStream()) { s.CopyTo(ms); return ms.ToArray(); } }

		/// <summary>An async callback that keeps the in-progress answers and completes on the final one.</summary>
		static AsyncResponseCallback Until(TaskCompletionSource<ResponseCTX> done, List<long> progress = null) => ctx =>
		{
			// In-progress answers are recorded and otherwise ignored; any other result, success or
			// failure, completes the task, and TrySetResult drops later answers.
			if (ctx.lResult == APIResult.SuccessInprogress) { progress?.Add(ctx.lTotalBytesTransferred); return; }
			done.TrySetResult(ctx);
		};

		/// <summary>
		/// Fails the test with a TimeoutException if no final answer comes within 10 seconds.
		/// </summary>
		static Task<ResponseCTX> Answer(TaskCompletionSource<ResponseCTX> done) => done.Task.WaitAsync(TimeSpan.FromSeconds(10));

		[Fact]
		public async Task UploadReportsBytesInBothFlavours()
		{
			var fs = await nas.OpenFileStation();
			Directory.CreateDirectory(nas.Local("/Public/up"));
			// Byte i of Bytes is (i * 31 + seed) mod 256, and 31 is odd, so every 256 bytes hold
			// each value once; seed 1 starts 1, 32, 63. Both files exceed two 1 MiB sends.
			byte[] a = Bytes(2_500_000, 1), b = Bytes(2_200_000, 2);

			var synced = new List<long>();
			// The content comes from the stream given, not from the local path.
			await fs.UploadFileByPath(@"C:\local\local a.bin", "/Public/up/wanted a.bin", null, new MemoryStream(a), (o, n) => synced.Add(n));
			Assert.Equal(a, File.ReadAllBytes(nas.Local("/Public/up/wanted a.bin")));
			// The sync delegate gets the running total after every 1 MiB sent and at the end:
			// 1048576, 2097152, then 2500000.
			Assert.Equal(new long[] { 1 << 20, 2 << 20, a.Length }, synced);

			var done = new TaskCompletionSource<ResponseCTX>();
			var progress = new List<long>();
			await fs.UploadFileByPathAsync("local/local b.bin", "/Public/up/wanted b.bin", new MemoryStream(b), "ext", Until(done, progress));
			var answer = await Answer(done);
			Assert.Equal(APIResult.Success, answer.lResult);
			Assert.Equal("ext", answer.lpData);
			Assert.Equal(b.Length, answer.lTotalBytesTransferred);
			// Only full 1 MiB steps are reported as in progress; the final 102848 of the 2200000
			// bytes arrive with the Success answer.
			Assert.Equal(new long[] { 1 << 20, 2 << 20 }, progress);
			Assert.Equal(b, File.ReadAllBytes(nas.Local("/Public/up/wanted b.bin")));
			// stored under the NAS file path given, not under the local file's name
			Assert.Equal(new[] { "wanted a.bin", "wanted b.bin" }, Directory.GetFiles(nas.Local("/Public/up")).Select(Path.GetFileName).OrderBy(n => n));
		}

		[Fact]
		public async Task DownloadFromOffsetInBothFlavours()
		{
			var fs = await nas.OpenFileStation();
			byte[] c = Bytes(70_000, 3), d = Bytes(5_000, 4);
			nas.Put("/Public/down/c.bin", c);
			nas.Put("/Multimedia/d.bin", d);

			int progress = 0;
			using (var s = await fs.DownloadFileByPath("/Public/down/c.bin", "c.bin", 0, null, (o, p) => progress = p))
				Assert.Equal(c, ReadAll(s));
			// The progress delegate gets a percentage, ending at 100.
			Assert.Equal(100, progress);
			// Offset 1234 of 5000 bytes, so the stream yields the last 3766.
			using (var s = await fs.DownloadFile(new FileEntry { FilePath = "/Multimedia", FileName = "d.bin" }, "d.bin", 1234, null, (o, p) => { }))
				Assert.Equal(d.Skip(1234), ReadAll(s));

			var done = new TaskCompletionSource<ResponseCTX>();
			// Offset 60000 of 70000, so the answer's stream holds the last 10000 bytes.
			await fs.DownloadFileByPathAsync("/Public/down/c.bin", "c.bin", 60_000, "ext", Until(done));
			var answer = await Answer(done);
			Assert.Equal(APIResult.Success, answer.lResult);
			Assert.Equal(100, answer.nProgress);
			Assert.Equal(c.Skip(60_000), ReadAll(answer.fsRequest.ResponseDownloadStream()));

			done = new TaskCompletionSource<ResponseCTX>();
			await fs.DownloadFileAsync(new FileEntry { FilePath = "/Multimedia", FileName = "d.bin" }, "d.bin", 0, null, Until(done));
			answer = await Answer(done);
			Assert.Equal(d, ReadAll(answer.fsRequest.ResponseDownloadStream()));
		}

		[Fact]
		public async Task ChunkedUploadResumesAndDeleteLeavesNothing()
		{
			var fs = await nas.OpenFileStation();
			Directory.CreateDirectory(nas.Local("/Public/chunks"));
			byte[] e = Bytes(2_300_000, 5), f = Bytes(1_200_000, 6);

			// sync: the stand-in already holds the first 100 000 bytes, the progress counts them
			string id = await fs.CreateChunkedUploadID("/Public/chunks");
			// Plants the first 100000 bytes as already uploaded under this id; the stream passed
			// below still holds the whole file.
			nas.Put("/Public/chunks/.upload_" + id + "/data", e.Take(100_000).ToArray());
			var synced = new List<long>();
			await fs.ChunkedUploadFileByPath(@"C:\local\e.bin", "/Public/chunks/e.bin", null, id, "/Public/chunks", "2024-01-02T03:04:05", new MemoryStream(e), null, (o, n) => synced.Add(n));
			Assert.Equal(e, File.ReadAllBytes(nas.Local("/Public/chunks/e.bin")));
			// The totals include the 100000 held bytes: 1148576 and 2197152 after each full MiB,
			// then 2300000.
			Assert.Equal(new long[] { 100_000 + (1 << 20), 100_000 + (2 << 20), e.Length }, synced);
			await fs.DeleteChunkedUploadFile(id, "/Public/chunks");

			// async: a new id that holds 30 000 bytes, then a third id deleted halfway
			var done = new TaskCompletionSource<ResponseCTX>();
			await fs.CreateChunkedUploadIDAsync("/Public/chunks", null, Until(done));
			string id2 = (await Answer(done)).fsRequest.ResponseChunkUploadID();
			nas.Put("/Public/chunks/.upload_" + id2 + "/data", f.Take(30_000).ToArray());
			done = new TaskCompletionSource<ResponseCTX>();
			var progress = new List<long>();
			await fs.ChunkedUploadFileByPathAsync("local/f.bin", "/Public/chunks/f.bin", null, id2, "/Public/chunks", "2024-01-02T03:04:05", new MemoryStream(f), "ext", Until(done, progress));
			var answer = await Answer(done);
			Assert.Equal(APIResult.Success, answer.lResult);
			// 30000 held bytes plus 1170000 to send give one full MiB, reported as 1078576; the
			// remaining 121424 bytes come with the final answer.
			Assert.Equal(new long[] { 30_000 + (1 << 20) }, progress);
			Assert.Equal("ext", answer.lpData);
			Assert.Equal(f, File.ReadAllBytes(nas.Local("/Public/chunks/f.bin")));

			string id3 = await fs.CreateChunkedUploadID("/Public/chunks");
			nas.Put("/Public/chunks/.upload_" + id3 + "/data", f.Take(1000).ToArray());
			done = new TaskCompletionSource<ResponseCTX>();
			await fs.DeleteChunkedUploadFileAsync(id3, "/Public/chunks", null, Until(done));
			Assert.Equal(APIResult.Success, (await Answer(done)).lResult);
			// GetFileSystemEntries lists folders too, so no .upload_ folder is left: the first was
			// deleted after finishing, the second went when its upload finished, and the third was
			// deleted halfway.
			Assert.Equal(new[] { "e.bin", "f.bin" }, Directory.GetFileSystemEntries(nas.Local("/Public/chunks")).Select(Path.GetFileName).OrderBy(n => n));
		}

		[Fact]
		public async Task ChunkedUploadKeepsNamesWithQueryCharacters()
		{
			var fs = await nas.OpenFileStation();
			Directory.CreateDirectory(nas.Local("/Public/q&a=1"));
			byte[] g = Bytes(3000, 10), h = Bytes(2000, 11);

			// sync: a destination path with & + =; async: the same path again, stored under the conflict name given
			string id = await fs.CreateChunkedUploadID("/Public/q&a=1");
			// Both the destination folder and the name carry &, + and =; the sync call passes null
			// where the async one below passes a conflict name.
			await fs.ChunkedUploadFileByPath("g.bin", "/Public/q&a=1/g+1&x=2.bin", null, id, "/Public/q&a=1", "2024-01-02T03:04:05", new MemoryStream(g), null, (o, n) => { });
			Assert.Equal(g, File.ReadAllBytes(nas.Local("/Public/q&a=1/g+1&x=2.bin")));
			var done = new TaskCompletionSource<ResponseCTX>();
			await fs.CreateChunkedUploadIDAsync("/Public/q&a=1", null, Until(done));
			string id2 = (await Answer(done)).fsRequest.ResponseChunkUploadID();
			done = new TaskCompletionSource<ResponseCTX>();
			await fs.ChunkedUploadFileByPathAsync("h.bin", "/Public/q&a=1/g+1&x=2.bin", "h&y=3.bin", id2, "/Public/q&a=1", "2024-01-02T03:04:05", new MemoryStream(h), null, Until(done));
			Assert.Equal(APIResult.Success, (await Answer(done)).lResult);
			// The conflict name given replaces the name in the path, which g.bin already holds.
			Assert.Equal(h, File.ReadAllBytes(nas.Local("/Public/q&a=1/h&y=3.bin")));
		}

		[Fact]
		public async Task TransferMistakesFail()
		{
			// Kept as a variable because the sign-out at the end needs this Server.
			var server = nas.NewServer();
			await server.Login(StationType.FileStation);
			var fs = server.OpenFileStation();
			var done = new TaskCompletionSource<ResponseCTX>();
			// upload into a folder that does not exist
			var ex = await Assert.ThrowsAnyAsync<Exception>(() => fs.UploadFileByPath("x.bin", "/Public/missing/x.bin", null, new MemoryStream(Bytes(10, 7)), (o, n) => { }));
			Assert.Equal("QNAPIResultFailException", ex.GetType().Name);
			await fs.UploadFileByPathAsync("x.bin", "/Public/missing/x.bin", new MemoryStream(Bytes(10, 7)), null, Until(done));
			Assert.Equal(APIResult.Failure, (await Answer(done)).lResult);

			// a chunked upload or delete under an upload id the NAS does not know
			ex = await Assert.ThrowsAnyAsync<Exception>(() => fs.ChunkedUploadFileByPath("y.bin", "/Public/y.bin", null, "nosuchid", "/Public", "2024-01-02", new MemoryStream(Bytes(10, 8)), null, (o, n) => { }));
			Assert.Equal("QNAPIResultFailException", ex.GetType().Name);
			done = new TaskCompletionSource<ResponseCTX>();
			await fs.ChunkedUploadFileByPathAsync("y.bin", "/Public/y.bin", null, "nosuchid", "/Public", "2024-01-02", new MemoryStream(Bytes(10, 8)), null, Until(done));
			Assert.Equal(APIResult.Failure, (await Answer(done)).lResult);
			ex = await Assert.ThrowsAnyAsync<Exception>(() => fs.DeleteChunkedUploadFile("nosuchid", "/Public"));
			// On delete, an unknown id names a missing file, unlike the upload, which fails
			// generically.
			Assert.Equal("QNfileNotExistException", ex.GetType().Name);
			done = new TaskCompletionSource<ResponseCTX>();
			await fs.DeleteChunkedUploadFileAsync("nosuchid", "/Public", null, Until(done));
			Assert.Equal(APIResult.FailureFileNotExist, (await Answer(done)).lResult);
			// Neither failed upload left a file behind.
			Assert.False(File.Exists(nas.Local("/Public/missing/x.bin")) || File.Exists(nas.Local("/Public/y.bin")));

			// the NAS holds more of an upload than the local file has: both flavours fail, not read on at its end forever
			string id = await fs.CreateChunkedUploadID("/Public");
			nas.Put("/Public/.upload_" + id + "/data", Bytes(5000, 9));
			// The 5000 held bytes exceed the 1000-byte stream. Task.Run moves the call off the
			// test's thread, so WaitAsync can fail the test after 10 seconds even if the call
			// blocks.
			ex = await Assert.ThrowsAnyAsync<Exception>(() => Task.Run(() => fs.ChunkedUploadFileByPath("z.bin", "/Public/z.bin", null, id, "/Public", "2024-01-02", new MemoryStream(Bytes(1000, 9)), null, (o, n) => { })).WaitAsync(TimeSpan.FromSeconds(10)));
			Assert.Equal("QNAPIResultFailException", ex.GetType().Name);
			done = new TaskCompletionSource<ResponseCTX>();
			var resume = Task.Run(() => fs.ChunkedUploadFileByPathAsync("z.bin", "/Public/z.bin", null, id, "/Public", "2024-01-02", new MemoryStream(Bytes(1000, 9)), null, Until(done)));
			Assert.Equal(APIResult.Failure, (await Answer(done)).lResult);
			// Awaited so that the async call has returned, and any exception it threw surfaces,
			// before the checks go on.
			await resume;
			Assert.False(File.Exists(nas.Local("/Public/z.bin")));

			// a download once signed out
			await server.CloseFileStation(fs);
			ex = await Assert.ThrowsAnyAsync<Exception>(() => fs.DownloadFileByPath("/Public/up/a.bin", "a.bin", 0, null, (o, p) => { }));
			// After CloseFileStation the sync download throws QNnotAuthorizationException, and the
			// async one returns null without sending.
			Assert.Equal("QNnotAuthorizationException", ex.GetType().Name);
			Assert.Null(await fs.DownloadFileByPathAsync("/Public/up/a.bin", "a.bin", 0, null, Until(done)));
		}
	}
}
