using System;
using System.IO;
using System.Threading.Tasks;
using NasStandIn;
using QtsHttp;
using QtsHttp.FileStaion;

namespace BackEnd.Tests
{
	/// <summary>Starts the stand-in NAS in-process on a free port of 127.0.0.1 over a temporary folder with two shares.</summary>
	public class NasFixture : IDisposable
	{
		public const string User = "admin";
		/// <summary>
		/// Holds characters reserved in URLs and form bodies, so signing in exercises their
		/// escaping.
		/// </summary>
		public const string Password = "p+ss/w=rd";
		public const string ServerName = "StandInNAS";
		public const string Firmware = "5.1.2";

		/// <summary>
		/// A new folder for each fixture instance, so test classes and concurrent runs keep
		/// separate files.
		/// </summary>
		public readonly string Root = Path.Combine(Path.GetTempPath(), "nas-" + Guid.NewGuid().ToString("N"));
		public readonly NasServer Nas;

		public NasFixture()
		{
			Directory.CreateDirectory(Path.Combine(Root, "Public"));
			Directory.CreateDirectory(Path.Combine(Root, "Multimedia"));
			// Port 0 lets the system pick a free port; Nas.Port gives the one in use.
			Nas = new NasServer(0, Root, User, Password, ServerName, Firmware);
			Nas.Start();
		}

		/// <summary>A Server for the stand-in, as a caller makes one.</summary>
		public Server NewServer(string password = Password)
		{
			var server = new Server(new ServerInfo("127.0.0.1", User, password, false, "tester"));
			server.SetFileStationPortNum(Nas.Port);
			return server;
		}

		/// <summary>Signs in to File Station and opens it.</summary>
		public async Task<IQtsHttpFileStation> OpenFileStation()
		{
			var server = NewServer();
			await server.Login(StationType.FileStation);
			return server.OpenFileStation();
		}

		/// <summary>Writes a file under the share root and returns its local path.</summary>
		public string Put(string nasPath, byte[] content)
		{
			string local = Path.Combine(Root, nasPath.TrimStart('/'));
			Directory.CreateDirectory(Path.GetDirectoryName(local));
			File.WriteAllBytes(local, content);
			return local;
		}

		public string Local(string nasPath) => Path.Combine(Root, nasPath.TrimStart('/'));

		public void Dispose()
		{
			Nas.Dispose();
			// A file still held open must not fail the run; the temporary folder is then left
			// behind.
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}
}
