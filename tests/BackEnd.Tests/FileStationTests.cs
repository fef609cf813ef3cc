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
