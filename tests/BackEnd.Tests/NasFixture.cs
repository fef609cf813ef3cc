using System;
using System.IO;
using NasStandIn;

namespace BackEnd.Tests
{
	/// <summary>Starts the stand-in NAS in-process on a free port of 127.0.0.1 over a temporary folder with two shares.</summary>
	public class NasFixture : IDisposable
	{
		public const string User = "admin";
		public const string Password = "p+ss/w=rd";
		public const string ServerName = "StandInNAS";
		public const string Firmware = "5.1.2";

		public readonly string Root = Path.Combine(Path.GetTempPath(), "nas-" + Guid.NewGuid().ToString("N"));
		public readonly NasServer Nas;

		public NasFixture()
		{
			Directory.CreateDirectory(Path.Combine(Root, "Public"));
			Directory.CreateDirectory(Path.Combine(Root, "Multimedia"));
			Nas = new NasServer(0, Root, User, Password, ServerName, Firmware);
			Nas.Start();
		}

		public void Dispose()
		{
			Nas.Dispose();
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}
}
