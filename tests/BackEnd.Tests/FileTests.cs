/*
 * Checks the calls that change files: creating folders, copying, moving, deleting, renaming and
 * setting modification times. Each operation is tried in several forms, by FileEntry or by path,
 * awaited or …Async, and the results are checked straight on disk through nas.Local with File and
 * Directory. Awaited forms are expected to throw an exception named by Fails, and async forms to
 * report an lResult read through Answer.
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
	public class FileTests : IClassFixture<NasFixture>
	{
		readonly NasFixture nas;

		public FileTests(NasFixture nas) { this.nas = nas; }

		/// <summary>Runs an …Async member and waits for its final answer (progress answers come before it).</summary>
		static async Task<ResponseCTX> Answer(Func<AsyncResponseCallback, Task<IRequestBase>> start)
		{
			// Progress answers (SuccessInprogress) are skipped, and the first other answer is
			// returned within 10 s.
			var done = new TaskCompletionSource<ResponseCTX>();
			Assert.NotNull(await start(ctx =>
			{
				if (ctx.lResult != APIResult.SuccessInprogress)
					done.TrySetResult(ctx);
			}));
			return await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
		}

		static async Task Fails(string exception, Func<Task> call)
		{
			// Compares only the exception's type name, such as "QNfileExistException".
			Assert.Equal(exception, (await Assert.ThrowsAnyAsync<Exception>(call)).GetType().Name);
		}

		/// <summary>
		/// A plain file entry, not a folder, with size 0, named by its folder and name, which is
		/// enough for calls that act on an existing file.
		/// </summary>
		static FileEntry Entry(string folder, string name) => new FileEntry(false, 0, folder, name);

		[Fact]
		public async Task CreateFolder()
		{
			var fs = await nas.OpenFileStation();
			// The share's own entry from the share list serves as the parent for the first new
			// folder.
			var share = (await fs.GetShareFolderList(null)).Single(e => e.FileName == "Public");
			await fs.CreateFolder(share, "mk", null);
			var mk = new FileEntry(true, 0, "/Public", "mk");
			Assert.Equal(APIResult.Success, (await Answer(cb => fs.CreateFolderAsync(mk, "a", null, cb))).lResult);
			await fs.CreateFolderByPath("/Public/mk", "b", null);
			Assert.Equal(APIResult.Success, (await Answer(cb => fs.CreateFolderByPathAsync("/Public/mk", "c", null, cb))).lResult);
			// The name holds &, =, space, # and +, and the folder must be created under exactly
			// that name.
			await fs.CreateFolderByPath("/Public/mk", "r&d=1 #2+", null);
			foreach (string name in new[] { "a", "b", "c", "r&d=1 #2+" })
				Assert.True(Directory.Exists(nas.Local("/Public/mk/" + name)), name);

			// Creating "a" a second time is refused with QNparameterInvalidException.
			await Fails("QNparameterInvalidException", () => fs.CreateFolderByPath("/Public/mk", "a", null));
			// A name holding a slash is refused as FailureParameterInvalid.
			Assert.Equal(APIResult.FailureParameterInvalid, (await Answer(cb => fs.CreateFolderByPathAsync("/Public/mk", "x/y", null, cb))).lResult);
		}

		[Fact]
		public async Task CopyOverwritesOrSkipsAndReportsProgress()
		{
			var fs = await nas.OpenFileStation();
			nas.Put("/Public/cp/one.txt", new byte[] { 1 });
			nas.Put("/Public/cp/two.txt", new byte[] { 2 });
			nas.Put("/Public/cpTo/two.txt", new byte[] { 9 });
			var progress = new List<int>();
			await fs.CopyFile(Entry("/Public/cp", "one.txt"), "/Public/cpTo", 0, null, (data, n) => progress.Add(n));
			// The third argument picks what happens when the target exists. cpTo/two.txt holds 9,
			// and copying with 1 replaces it with 2.
			await fs.CopyFileByPath("/Public/cp/two.txt", "/Public/cpTo", 1, null, (data, n) => progress.Add(n));
			Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(nas.Local("/Public/cpTo/two.txt")));
			Assert.Equal(100, progress[progress.Count - 1]);

			nas.Put("/Public/cp/two.txt", new byte[] { 3 });
			// With 0 the copy fails when the target exists, so the new source byte 3 does not
			// reach cpTo, which still holds 2.
			await Fails("QNfileExistException", () => fs.CopyFileByPath("/Public/cp/two.txt", "/Public/cpTo", 0, null, (data, n) => { }));
			Assert.Equal(APIResult.FailureFileExist, (await Answer(cb => fs.CopyFileAsync(Entry("/Public/cp", "two.txt"), "/Public/cpTo", 0, null, cb))).lResult);
			Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(nas.Local("/Public/cpTo/two.txt")));

			// a source that is not there: the NAS answers with a failure status, in both flavours
			await Fails("QNAPIResultFailException", () => fs.CopyFileByPath("/Public/cp/none.txt", "/Public/cpTo", 0, null, (data, n) => { }));
			Assert.Equal(APIResult.Failure, (await Answer(cb => fs.CopyFileAsync(Entry("/Public/cp", "none.txt"), "/Public/cpTo", 0, null, cb))).lResult);

			// without a callback the copy is still made, and its end is not reported to anyone
			Directory.CreateDirectory(nas.Local("/Public/cpQuiet"));
			// With no callback the request is still made. The loop polls up to 100 times 50 ms,
			// about 5 s, for the file.
			Assert.NotNull(await fs.CopyFileAsync(Entry("/Public/cp", "one.txt"), "/Public/cpQuiet", 0, null, null));
			for (int i = 0; i < 100 && !File.Exists(nas.Local("/Public/cpQuiet/one.txt")); i++)
				await Task.Delay(50);
			Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(nas.Local("/Public/cpQuiet/one.txt")));
			var arrived = new System.Threading.SemaphoreSlim(0);
			var held = new System.Threading.SemaphoreSlim(0);
			// Holds the copy's reply so the callback-less request can be aborted while it is still
			// in flight.
			nas.Nas.Answering = call => { if (call["func"] == "copy") { arrived.Release(); held.Wait(TimeSpan.FromSeconds(10)); } };
			try
			{
				var quiet = await fs.CopyFileAsync(Entry("/Public/cp", "two.txt"), "/Public/cpQuiet", 0, null, null);
				Assert.True(await arrived.WaitAsync(TimeSpan.FromSeconds(10)));
				// Abort also works for a request that has no callback.
				Assert.True(quiet.Abort());
			}
			finally
			{
				nas.Nas.Answering = null;
				held.Release();
			}

			var answer = await Answer(cb => fs.CopyFileByPathAsync("/Public/cp/two.txt", "/Public/cpTo", 1, null, cb));
			Assert.Equal(APIResult.Success, answer.lResult);
			// The final answer carries nProgress 100, and copying with 1 now replaces the 2 with
			// 3.
			Assert.Equal(100, answer.nProgress);
			Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(nas.Local("/Public/cpTo/two.txt")));
			Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(nas.Local("/Public/cpTo/one.txt")));
		}

		[Fact]
		public async Task Move()
		{
			var fs = await nas.OpenFileStation();
			foreach (string name in new[] { "m1", "m2", "m3", "m4" })
				nas.Put("/Public/mv/" + name, new byte[] { 4 });
			Directory.CreateDirectory(nas.Local("/Public/mvTo"));
			int last = 0;
			await fs.MoveFile(Entry("/Public/mv", "m1"), "/Public/mvTo", 0, null, (data, n) => last = n);
			await fs.MoveFileByPath("/Public/mv/m2", "/Public/mvTo", 0, null, (data, n) => last = n);
			Assert.Equal(APIResult.Success, (await Answer(cb => fs.MoveFileAsync(Entry("/Public/mv", "m3"), "/Public/mvTo", 0, null, cb))).lResult);
			Assert.Equal(APIResult.Success, (await Answer(cb => fs.MoveFileByPathAsync("/Public/mv/m4", "/Public/mvTo", 0, null, cb))).lResult);
			// last keeps the latest progress value from both awaited moves, and it must end at
			// 100.
			Assert.Equal(100, last);
			Assert.Empty(Directory.GetFileSystemEntries(nas.Local("/Public/mv")));
			Assert.Equal(4, Directory.GetFiles(nas.Local("/Public/mvTo")).Length);

			nas.Put("/Public/mv/m1", new byte[] { 5 });
			// A move onto an existing file fails and leaves the source where it was.
			await Fails("QNfileExistException", () => fs.MoveFileByPath("/Public/mv/m1", "/Public/mvTo", 0, null, (data, n) => { }));
			Assert.True(File.Exists(nas.Local("/Public/mv/m1")));
			await Fails("QNAPIResultFailException", () => fs.MoveFileByPath("/Public/mv/none", "/Public/mvTo", 0, null, (data, n) => { }));
		}

		[Fact]
		public async Task Delete()
		{
			var fs = await nas.OpenFileStation();
			// "d4/in" makes d4 a folder holding one file, so deleting d4 by path removes a folder
			// that is not empty.
			foreach (string name in new[] { "d1", "d2", "d3", "d4/in" })
				nas.Put("/Public/del/" + name, new byte[] { 6 });
			await fs.DeleteFile(Entry("/Public/del", "d1"), null);
			await fs.DeleteFileByPath("/Public/del/d2", null);
			Assert.Equal(APIResult.Success, (await Answer(cb => fs.DeleteFileAsync(Entry("/Public/del", "d3"), null, cb))).lResult);
			Assert.Equal(APIResult.Success, (await Answer(cb => fs.DeleteFileByPathAsync("/Public/del/d4", null, cb))).lResult);
			Assert.Empty(Directory.GetFileSystemEntries(nas.Local("/Public/del")));

			// Deleting a share itself is refused as permission denied.
			await Fails("QNfilePermissionDeniedException", () => fs.DeleteFileByPath("/Public", null));

			// a folder and file names with form-reserved characters, in both flavours
			nas.Put("/Public/del/r&d=1+/a&b+c=d.txt", new byte[] { 6 });
			nas.Put("/Public/del/r&d=1+/e&f+g=h.txt", new byte[] { 6 });
			await fs.DeleteFileByPath("/Public/del/r&d=1+/a&b+c=d.txt", null);
			Assert.Equal(APIResult.Success, (await Answer(cb => fs.DeleteFileAsync(Entry("/Public/del/r&d=1+", "e&f+g=h.txt"), null, cb))).lResult);
			Assert.Empty(Directory.GetFileSystemEntries(nas.Local("/Public/del/r&d=1+")));
		}

		[Fact]
		public async Task Rename()
		{
			var fs = await nas.OpenFileStation();
			nas.Put("/Public/ren/r1", new byte[] { 7 });
			nas.Put("/Public/ren/r2", new byte[] { 7 });
			// RenameFile takes the full path of the file and only the new name, not a new path.
			await fs.RenameFile("/Public/ren/r1", "r1new", null);
			Assert.Equal(APIResult.Success, (await Answer(cb => fs.RenameFileAsync("/Public/ren/r2", "r2new", null, cb))).lResult);
			Assert.Equal(new[] { "r1new", "r2new" }, Array.ConvertAll(Directory.GetFiles(nas.Local("/Public/ren")), Path.GetFileName).OrderBy(n => n));

			// An empty new name is refused as an invalid parameter.
			await Fails("QNparameterInvalidException", () => fs.RenameFile("/Public/ren/r1new", "", null));

			// names with form-reserved characters, in both flavours
			await fs.RenameFile("/Public/ren/r1new", "r&d=1 #1+", null);
			Assert.Equal(APIResult.Success, (await Answer(cb => fs.RenameFileAsync("/Public/ren/r2new", "r&d=2 #2+", null, cb))).lResult);
			Assert.Equal(new[] { "r&d=1 #1+", "r&d=2 #2+" }, Array.ConvertAll(Directory.GetFiles(nas.Local("/Public/ren")), Path.GetFileName).OrderBy(n => n));
		}

		[Fact]
		public async Task SetModifyTime()
		{
			var fs = await nas.OpenFileStation();
			nas.Put("/Public/time/t1", new byte[] { 8 });
			// Times are passed as seconds since the Unix epoch.
			long t1 = 1500000000, t2 = 1600000000;
			var status = await fs.UpdateFileModifyDate("/Public/time/t1", t1, null);
			// The awaited call returns the file's status after the update, with MT formatted by
			// Mt.
			Assert.Equal(Mt(t1), status.MT);
			var answer = await Answer(cb => fs.UpdateFileModifyDateAsync("/Public/time/t1", t2, null, cb));
			Assert.Equal(APIResult.Success, answer.lResult);
			Assert.Equal(Mt(t2), answer.fsRequest.ResponseFileStatus().MT);
			Assert.Equal(Mt(t2), (await fs.GetFileStatus("/Public/time/t1", null)).MT);

			// An empty path is refused with ArgumentException by the …Async call itself.
			await Fails("ArgumentException", () => fs.UpdateFileModifyDateAsync("", t1, null, ctx => { }));
			await Fails("QNAPIResultFailException", () => fs.UpdateFileModifyDate("/Public/time/none", t1, null));
			Assert.Equal(APIResult.Failure, (await Answer(cb => fs.UpdateFileModifyDateAsync("/Public/time/none", t1, null, cb))).lResult);

			// a folder and file name with form-reserved characters, in both flavours
			nas.Put("/Public/time/r&d=1+/a&b #1+", new byte[] { 8 });
			Assert.Equal(Mt(t1), (await fs.UpdateFileModifyDate("/Public/time/r&d=1+/a&b #1+", t1, null)).MT);
			Assert.Equal(APIResult.Success, (await Answer(cb => fs.UpdateFileModifyDateAsync("/Public/time/r&d=1+/a&b #1+", t2, null, cb))).lResult);
			// The file's last write time is compared in UTC, so the local time zone does not
			// matter here.
			Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(t2).UtcDateTime, File.GetLastWriteTimeUtc(nas.Local("/Public/time/r&d=1+/a&b #1+")));
		}

		/// <summary>
		/// Formats Unix seconds as local time in yyyy/MM/dd HH:mm:ss with the invariant culture,
		/// the form MT takes.
		/// </summary>
		static string Mt(long seconds) => DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
	}
}
