using System.Linq;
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
			Assert.Single(nas.Nas.Sessions);
			var fs = server.OpenFileStation();

			var shares = await fs.GetShareFolderList(null);
			Assert.Equal(new[] { "Multimedia", "Public" }, shares.Select(e => e.FileName).OrderBy(n => n));

			var done = new TaskCompletionSource<ResponseCTX>();
			await fs.GetShareFolderListAsync(null, ctx => done.TrySetResult(ctx));
			var answer = await done.Task.WaitAsync(System.TimeSpan.FromSeconds(10));
			Assert.Equal(APIResult.Success, answer.lResult);
			Assert.Equal(2, answer.fsRequest.ResponseFileList().Count);

			// a timeout set once signed in reaches the File Station in use
			Assert.True(server.SetTimeouts(300));
			nas.Nas.Answering = call => { if (call["func"] == "get_list") System.Threading.Thread.Sleep(2000); };
			try { await Assert.ThrowsAsync<System.TimeoutException>(() => fs.GetFileList("/Public", 0, 10, null)); }
			finally { nas.Nas.Answering = null; }

			await server.CloseFileStation(fs);
			Assert.Empty(nas.Nas.Sessions);
		}

		[Fact]
		public async Task WrongPasswordThrows()
		{
			var server = nas.NewServer("wrong");
			await Assert.ThrowsAnyAsync<System.Exception>(() => server.Login(StationType.FileStation));
			Assert.Null(server.OpenFileStation());
		}
	}
}
