/*
 * Tests signing in to the NAS system station: the reported API version, reading system settings,
 * enabling File Station and signing out, each in sync and async flavours, and a wrong password.
 * Every step is checked against the fixture's server state or the values NasFixture was built
 * with.
 */
using System.Threading.Tasks;
using QtsHttp.FileStaion;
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
			var server = nas.NewServer();
			// NewServer only sets the File Station port, so the system port is set here too.
			server.ServerInfo.PortNumber = nas.Nas.Port;
			await server.Login(StationType.NasSystem);
			Assert.Equal(QtsHttp.System.APIVersion.SystemApiV1, server.QuerySystemVersion());
			var sys = server.OpenSystem();

			var setting = await sys.GetSystemSetting(null);
			Assert.Equal(NasFixture.ServerName, setting.GetServerName);
			Assert.Equal(nas.Nas.Port, setting.GetSysPort);
			Assert.False(setting.IsSSL);

			var done = new TaskCompletionSource<QtsHttp.System.ResponseCTX>();
			await sys.GetSystemSettingAsync(null, ctx => done.TrySetResult(ctx));
			Assert.Equal(QtsHttp.Comm.APIResult.Success, (await done.Task.WaitAsync(System.TimeSpan.FromSeconds(10))).lResult);

			await sys.EnableFileStation(null);
			Assert.True(nas.Nas.FileStationEnabled);

			var enabled = new TaskCompletionSource<QtsHttp.System.ResponseCTX>();
			var request = await sys.EnableFileStationAsync(null, ctx => enabled.TrySetResult(ctx));
			Assert.Equal(QtsHttp.Comm.APIResult.Success, (await enabled.Task.WaitAsync(System.TimeSpan.FromSeconds(10))).lResult);
			// The request returned by the async call can be destroyed after its answer.
			Assert.True(sys.DestroyRequest(request));

			await server.CloseSystem(sys);
			// Closing the system station leaves the server with no sessions.
			Assert.Empty(nas.Nas.Sessions);
			// once signed out, an …Async call is not sent
			Assert.Null(await sys.GetSystemSettingAsync(null, ctx => { }));
			Assert.Null(await sys.EnableFileStationAsync(null, ctx => { }));
		}

		[Fact]
		public async Task WrongPasswordFails()
		{
			var server = nas.NewServer("wrong");
			server.ServerInfo.PortNumber = nas.Nas.Port;
			var ex = await Assert.ThrowsAnyAsync<System.Exception>(() => server.Login(StationType.NasSystem));
			// A rejected password makes Login throw QNauthorizationFailedException.
			Assert.Equal("QNauthorizationFailedException", ex.GetType().Name);
		}
	}
}
