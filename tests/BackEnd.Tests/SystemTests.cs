using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.ServerAPI;
using Xunit;

namespace BackEnd.Tests
{
	public class SystemTests : IClassFixture<NasFixture>
	{
		readonly NasFixture nas;

		public SystemTests(NasFixture nas) { this.nas = nas; }

		[Fact]
		public async Task LoginReadsSettingsEnablesFileStationAndLogsOut()
		{
			var sys = new QtsHttpSystem();
			Assert.Equal(APIResult.Success, await sys.Login("127.0.0.1", NasFixture.User, NasFixture.Password, false, nas.Nas.Port));

			var setting = await sys.GetSystemSetting(null);
			Assert.Equal(NasFixture.ServerName, setting.GetServerName);
			Assert.Equal(nas.Nas.Port, setting.GetSysPort);
			Assert.False(setting.IsSSL);

			await sys.EnableFileStation(null);
			Assert.True(nas.Nas.FileStationEnabled);

			Assert.Equal(APIResult.Success, await sys.Logout());
			Assert.Empty(nas.Nas.Sessions);
		}

		[Fact]
		public async Task WrongPasswordFails()
		{
			var sys = new QtsHttpSystem();
			var ex = await Assert.ThrowsAnyAsync<System.Exception>(() => sys.Login("127.0.0.1", NasFixture.User, "wrong", false, nas.Nas.Port));
			Assert.Equal("QNauthorizationFailedException", ex.GetType().Name);
		}
	}
}
