/*
 * Exercises the archive calls against the NAS fixture: compressing to zip and 7z, listing an
 * archive, extracting all of it or part of it, failure answers, names and passwords with form
 * characters, and aborting a compress that is still running. Each test seeds files with nas.Put,
 * opens a session with nas.OpenFileStation, then checks the result two ways. The awaited call
 * returns or throws and reports percent through a (sender, percent) callback. Its …Async twin
 * reports a ResponseCTX to a callback, which Done turns into a Task. All tests share one
 * NasFixture and mostly use separate folders under /Public.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.FileStaion;
using Xunit;

namespace BackEnd.Tests
{
	public class ArchiveTests : IClassFixture<NasFixture>
	{
		/// <summary>
		/// One fixture instance serves every test in this class, as IClassFixture provides, so
		/// files and sessions made by one test are still there for the next.
		/// </summary>
		readonly NasFixture nas;

		public ArchiveTests(NasFixture nas) { this.nas = nas; }

		/// <summary>
		/// Starts an …Async call and returns its final answer, the first callback whose lResult is
		/// not SuccessInprogress.
		/// </summary>
		static async Task<ResponseCTX> Done(Func<AsyncResponseCallback, Task> start)
		{
			var done = new TaskCompletionSource<ResponseCTX>();
			// Progress callbacks are skipped, and TrySetResult ignores any answer after the first
			// final one. Awaiting start lets an exception thrown before any request exists fail
			// here.
			await start(ctx => { if (ctx.lResult != APIResult.SuccessInprogress) done.TrySetResult(ctx); });
			// WaitAsync throws TimeoutException after 10 s, so a missing final callback fails the
			// test instead of hanging it.
			return await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
		}

		/// <summary>A zip made here, under the share root: a.txt, d/b.txt and d/c.txt.</summary>
		string PutZip(string nasPath)
		{
			nas.Put(nasPath + ".src/a.txt", Encoding.UTF8.GetBytes("alpha"));
			nas.Put(nasPath + ".src/d/b.txt", Encoding.UTF8.GetBytes("bravo"));
			nas.Put(nasPath + ".src/d/c.txt", Encoding.UTF8.GetBytes("charlie"));
			// The sources sit in a sibling folder named after the zip plus ".src", so the zip
			// holds exactly these three files. For example "/Public/ex/e.zip" is built from
			// "/Public/ex/e.zip.src", with entries a.txt, d/b.txt and d/c.txt relative to that
			// folder.
			ZipFile.CreateFromDirectory(nas.Local(nasPath + ".src"), nas.Local(nasPath));
			return nasPath;
		}

		[Fact]
		public async Task CompressZipAnd7z()
		{
			nas.Put("/Public/cz/a.txt", Encoding.UTF8.GetBytes("alpha"));
			nas.Put("/Public/cz/b.txt", Encoding.UTF8.GetBytes("bravo"));
			// The entries carry only names, and the folder "/Public/cz" and the count 2 are passed
			// alongside them.
			var files = new List<FileEntry> { new FileEntry { FileName = "a.txt" }, new FileEntry { FileName = "b.txt" } };
			var fs = await nas.OpenFileStation();
			var progress = new List<int>();

			// no password: null, as a caller without one gives it
			await fs.CompressFiles("both.zip", "/Public/cz", 2, files, CompressFormatType.Type_Zip, null, CompressLevel.Fast,
				CompressEncryptType.ZipCrypto, CompressUpdateMode.AddReplace, null, (o, p) => progress.Add(p));
			// By the time the awaited call returns, its last progress report is 100.
			Assert.Equal(100, progress.Last());
			// Entry names are sorted before comparing, so the order inside the archive does not
			// matter.
			using (var zip = ZipFile.OpenRead(nas.Local("/Public/cz/both.zip")))
				Assert.Equal(new[] { "a.txt", "b.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));

			var answer = await Done(cb => fs.CompressFilesAsync("both.7z", "/Public/cz", 2, files, CompressFormatType.Type_7Z, "secret",
				CompressLevel.Large, CompressEncryptType.AES256, CompressUpdateMode.AddReplace, null, cb));
			Assert.Equal(APIResult.Success, answer.lResult);
			// Only the first four bytes are compared, which is enough to show a 7z file was
			// written rather than a zip.
			Assert.Equal(new byte[] { (byte)'7', (byte)'z', 0xBC, 0xAF }, File.ReadAllBytes(nas.Local("/Public/cz/both.7z")).Take(4));
		}

		[Fact]
		public async Task ListArchiveContents()
		{
			// The space and the & in the archive name check that the path reaches the NAS whole.
			string zip = PutZip("/Public/lc/l&1 a.zip");
			var fs = await nas.OpenFileStation();

			var entries = await fs.ListContentsOfExtractedFile(zip, 0, 50);
			// FileSize 5 is the UTF-8 length of "alpha", and entries inside a folder are named
			// with their relative path, as in "d/b.txt".
			Assert.Contains(entries, e => e.FileName == "a.txt" && e.FileSize == 5 && !e.IsDir);
			Assert.Contains(entries, e => e.FileName == "d/b.txt" && e.FileSize == 5);

			var answer = await Done(cb => fs.ListContentsOfExtractedFileAsync(zip, 0, 50, null, cb));
			Assert.Equal(APIResult.Success, answer.lResult);
			// The async answer must list the same names in the same order as the awaited call.
			Assert.Equal(entries.Select(e => e.FileName), answer.fsRequest.ResponseExtractFileList().Select(e => e.FileName));
		}

		[Fact]
		public async Task ExtractAllAndPart()
		{
			string zip = PutZip("/Public/ex/e.zip");
			var fs = await nas.OpenFileStation();

			var progress = new List<int>();
			// ALL mode takes count 0 and no name list, and ExtractPathMode.Full keeps the d
			// folder, so b.txt lands in all/d.
			await fs.ExtractFiles(zip, "/Public/ex/all", null, ExtractMode.ALL, 0, null, OverWrite.OverWrite, ExtractPathMode.Full, null, (o, p) => progress.Add(p));
			Assert.Equal(100, progress.Last());
			Assert.Equal("alpha", File.ReadAllText(nas.Local("/Public/ex/all/a.txt")));
			Assert.Equal("bravo", File.ReadAllText(nas.Local("/Public/ex/all/d/b.txt")));

			var answer = await Done(cb => fs.ExtractFilesAsync(zip, "/Public/ex/part", null, ExtractMode.Part, 2, new List<string> { "d/b.txt", "d/c.txt" },
				OverWrite.Skip, ExtractPathMode.None, null, cb));
			Assert.Equal(APIResult.Success, answer.lResult);
			// ExtractPathMode.None drops the folder part, so d/b.txt and d/c.txt land straight in
			// part. No d folder and no a.txt may appear.
			Assert.Equal(new[] { "b.txt", "c.txt" }, Directory.GetFileSystemEntries(nas.Local("/Public/ex/part")).Select(Path.GetFileName).OrderBy(n => n));
		}

		[Fact]
		public async Task MissingArchiveOrNameFails()
		{
			var fs = await nas.OpenFileStation();
			var missing = await Assert.ThrowsAnyAsync<Exception>(() => fs.ListContentsOfExtractedFile("/Public/none.zip", 0, 50));
			// The exception is checked by type name only, as in the other failure checks here.
			Assert.Equal("QNfileNotExistException", missing.GetType().Name);
			var answer = await Done(cb => fs.ListContentsOfExtractedFileAsync("/Public/none.zip", 0, 50, null, cb));
			Assert.Equal(APIResult.FailureFileNotExist, answer.lResult);
			// An empty archive name is refused with ArgumentException by the …Async call itself,
			// before any callback.
			await Assert.ThrowsAsync<ArgumentException>(() => fs.CompressFilesAsync("", "/Public", 1, new List<FileEntry> { new FileEntry { FileName = "x" } },
				CompressFormatType.Type_Zip, "", CompressLevel.Normal, CompressEncryptType.AES256, CompressUpdateMode.AddReplace, null, ctx => { }));

			// a file or an archive that is not there: the NAS answers with a failure status, in both flavours
			var none = new List<FileEntry> { new FileEntry { FileName = "none.txt" } };
			var notCompressed = await Assert.ThrowsAnyAsync<Exception>(() => fs.CompressFiles("n.zip", "/Public", 1, none, CompressFormatType.Type_Zip, "",
				CompressLevel.Normal, CompressEncryptType.AES256, CompressUpdateMode.AddReplace, null, (o, p) => { }));
			Assert.Equal("QNAPIResultFailException", notCompressed.GetType().Name);
			answer = await Done(cb => fs.CompressFilesAsync("n.zip", "/Public", 1, none, CompressFormatType.Type_Zip, "",
				CompressLevel.Normal, CompressEncryptType.AES256, CompressUpdateMode.AddReplace, null, cb));
			Assert.Equal(APIResult.Failure, answer.lResult);
			var notExtracted = await Assert.ThrowsAnyAsync<Exception>(() => fs.ExtractFiles("/Public/none.zip", "/Public/nx", "", ExtractMode.ALL, 0, null,
				OverWrite.OverWrite, ExtractPathMode.Full, null, (o, p) => { }));
			Assert.Equal("QNAPIResultFailException", notExtracted.GetType().Name);
			answer = await Done(cb => fs.ExtractFilesAsync("/Public/none.zip", "/Public/nx", "", ExtractMode.ALL, 0, null,
				OverWrite.OverWrite, ExtractPathMode.Full, null, cb));
			Assert.Equal(APIResult.Failure, answer.lResult);
			// the session has timed out on the NAS: its "not logged in" answer carries no list, and both flavours fail
			string zip = PutZip("/Public/lc/expired.zip");
			// Clearing the fixture's sessions makes the NAS answer the next call as not logged in.
			nas.Nas.Sessions.Clear();
			var expired = await Assert.ThrowsAnyAsync<Exception>(() => fs.ListContentsOfExtractedFile(zip, 0, 50));
			Assert.Equal("QNAPIResultFailException", expired.GetType().Name);
			Assert.Equal(APIResult.Failure, (await Done(cb => fs.ListContentsOfExtractedFileAsync(zip, 0, 50, null, cb))).lResult);
		}

		[Fact]
		public async Task NamesAndPasswordWithFormCharacters()
		{
			nas.Put("/Public/p&w/a.txt", Encoding.UTF8.GetBytes("alpha"));
			var files = new List<FileEntry> { new FileEntry { FileName = "a.txt" } };
			var fs = await nas.OpenFileStation();

			// The archive name and the password both hold &, + and = (and a space), which would
			// split or change a form field if sent unescaped.
			await fs.CompressFiles("s&1 +.zip", "/Public/p&w", 1, files, CompressFormatType.Type_Zip, "p&w+d=1", CompressLevel.Normal,
				CompressEncryptType.AES256, CompressUpdateMode.AddReplace, null, (o, p) => { });
			Assert.True(File.Exists(nas.Local("/Public/p&w/s&1 +.zip")));

			// only the whole password opens the archive
			await Assert.ThrowsAnyAsync<Exception>(() => fs.ExtractFiles("/Public/p&w/s&1 +.zip", "/Public/p&w/x&1", "p", ExtractMode.ALL, 0, null,
				OverWrite.OverWrite, ExtractPathMode.Full, null, (o, p) => { }));
			// The async extract with the whole password succeeds, while the awaited one with only
			// "p" throws just above.
			var answer = await Done(cb => fs.ExtractFilesAsync("/Public/p&w/s&1 +.zip", "/Public/p&w/x&1", "p&w+d=1", ExtractMode.ALL, 0, null,
				OverWrite.OverWrite, ExtractPathMode.Full, null, cb));
			Assert.Equal(APIResult.Success, answer.lResult);
			Assert.Equal("alpha", File.ReadAllText(nas.Local("/Public/p&w/x&1/a.txt")));
			await fs.ExtractFiles("/Public/p&w/s&1 +.zip", "/Public/p&w/y&1", "p&w+d=1", ExtractMode.ALL, 0, null,
				OverWrite.OverWrite, ExtractPathMode.Full, null, (o, p) => { });
			Assert.Equal("alpha", File.ReadAllText(nas.Local("/Public/p&w/y&1/a.txt")));

			// file names with & + =: each name reaches the NAS whole, in both flavours of compress and of a partial extract
			nas.Put("/Public/p&w/b&c+d=e.txt", Encoding.UTF8.GetBytes("bravo"));
			files.Add(new FileEntry { FileName = "b&c+d=e.txt" });
			// A blank password here, with a file name holding & + =, which must end up as a single
			// zip entry.
			await fs.CompressFiles("t=1.zip", "/Public/p&w", 2, files, CompressFormatType.Type_Zip, "", CompressLevel.Normal,
				CompressEncryptType.AES256, CompressUpdateMode.AddReplace, null, (o, p) => { });
			using (var zip = ZipFile.OpenRead(nas.Local("/Public/p&w/t=1.zip")))
				Assert.Equal(new[] { "a.txt", "b&c+d=e.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
			answer = await Done(cb => fs.CompressFilesAsync("u+1.7z", "/Public/p&w", 2, files, CompressFormatType.Type_7Z, "", CompressLevel.Normal,
				CompressEncryptType.AES256, CompressUpdateMode.AddReplace, null, cb));
			Assert.Equal(APIResult.Success, answer.lResult);
			var part = new List<string> { "b&c+d=e.txt" };
			await fs.ExtractFiles("/Public/p&w/t=1.zip", "/Public/p&w/t&x", "", ExtractMode.Part, 1, part,
				OverWrite.OverWrite, ExtractPathMode.Full, null, (o, p) => { });
			Assert.Equal(new[] { "b&c+d=e.txt" }, Directory.GetFileSystemEntries(nas.Local("/Public/p&w/t&x")).Select(Path.GetFileName));
			answer = await Done(cb => fs.ExtractFilesAsync("/Public/p&w/u+1.7z", "/Public/p&w/u&x", "", ExtractMode.Part, 1, part,
				OverWrite.OverWrite, ExtractPathMode.Full, null, cb));
			Assert.Equal(APIResult.Success, answer.lResult);
			Assert.Equal("bravo", File.ReadAllText(nas.Local("/Public/p&w/u&x/b&c+d=e.txt")));
			// Assert.Single shows that only the one named file was extracted from the 7z, nothing
			// else.
			Assert.Single(Directory.GetFileSystemEntries(nas.Local("/Public/p&w/u&x")));
		}

		[Fact]
		public async Task AbortCompressWhileItRuns()
		{
			nas.Put("/Public/ab/a.txt", Encoding.UTF8.GetBytes("alpha"));
			var files = new List<FileEntry> { new FileEntry { FileName = "a.txt" } };
			var fs = await nas.OpenFileStation();
			// arrived signals that the status poll has reached the NAS, and release holds that
			// poll's answer.
			var arrived = new SemaphoreSlim(0);
			var release = new SemaphoreSlim(0);
			// Only get_compress_status is held, so the compress itself starts and the abort lands
			// while a status poll is still waiting.
			nas.Nas.Answering = call =>
			{
				if (call["func"] != "get_compress_status") return;
				arrived.Release();
				release.Wait(TimeSpan.FromSeconds(10));
			};
			try
			{
				var done = new TaskCompletionSource<ResponseCTX>();
				// The callback is written out here, not through Done, because the returned request
				// is needed for Abort.
				var request = await fs.CompressFilesAsync("ab.zip", "/Public/ab", 1, files, CompressFormatType.Type_Zip, "", CompressLevel.Normal,
					CompressEncryptType.AES256, CompressUpdateMode.AddReplace, null, ctx => { if (ctx.lResult != APIResult.SuccessInprogress) done.TrySetResult(ctx); });
				Assert.True(await arrived.WaitAsync(TimeSpan.FromSeconds(10)));
				Assert.True(request.Abort());
				// After Abort the final answer is SuccessAbort rather than Success or Failure.
				Assert.Equal(APIResult.SuccessAbort, (await done.Task.WaitAsync(TimeSpan.FromSeconds(10))).lResult);
			}
			finally
			{
				// The hook is cleared before the held answer is released, so no later call on the
				// shared fixture gets held.
				nas.Nas.Answering = null;
				release.Release();
			}
		}
	}
}
