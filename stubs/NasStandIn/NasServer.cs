// Stand-in for the QNAP-style NAS that QtsHttp talks to: an HTTP server on 127.0.0.1 that answers
// the NAS's CGI requests over a local folder, whose top-level folders are the NAS's shares.
// It is not the NAS's firmware; it does the real work each request asks for on that folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace NasStandIn
{
	/// <summary>Marks a method that answers one CGI path (e.g. "/cgi-bin/authLogin.cgi") or one utilRequest.cgi func.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class HandlesAttribute : Attribute
	{
		public string Name;
		public HandlesAttribute(string name) { Name = name; }
	}

	/// <summary>One request: its merged query and form values, and the answer being built.</summary>
	public class NasCall
	{
		public HttpListenerRequest Request;
		public string Path;
		public Dictionary<string, List<string>> Values = new Dictionary<string, List<string>>();
		public byte[] Body;
		public int StatusCode = 200;
		public string ContentType = "text/plain";
		public byte[] Answer = new byte[0];

		public string this[string key] => Values.TryGetValue(key, out var v) ? v[0] : null;
		public List<string> All(string key) => Values.TryGetValue(key, out var v) ? v : new List<string>();

		public void Json(object value) { ContentType = "application/json"; Answer = JsonSerializer.SerializeToUtf8Bytes(value); }
		public void Xml(string inner) { ContentType = "text/xml"; Answer = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><QDocRoot version=\"1.0\">" + inner + "</QDocRoot>"); }
		public void Text(string text) { Answer = Encoding.UTF8.GetBytes(text); }

		/// <summary>Adds "a=b&amp;c=d" pairs, percent-decoding only (a '+' stays a '+').</summary>
		public void AddValues(string pairs)
		{
			foreach (var pair in (pairs ?? "").TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string key = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
				string value = eq < 0 ? "" : Unescape(pair.Substring(eq + 1));
				if (!Values.TryGetValue(key, out var list)) Values[key] = list = new List<string>();
				list.Add(value);
			}
		}

		static string Unescape(string s) { try { return Uri.UnescapeDataString(s); } catch { return s; } }
	}

	public partial class NasServer : IDisposable
	{
		public int Port;
		public string Root;
		public string User;
		public string Password;
		public string ServerName;
		public string FirmwareVersion;
		public string Model = "TS-453D";
		public string MacAddress = "00:08:9B:12:34:56";
		public string Workgroup = "NAS";
		public int SslPort = 443;

		/// <summary>Session ids handed out by the logins that have not logged out.</summary>
		public readonly ConcurrentDictionary<string, string> Sessions = new ConcurrentDictionary<string, string>();

		/// <summary>Called with each signed-in utilRequest.cgi call before it is answered: a test can hold it there (a request still running).</summary>
		public Action<NasCall> Answering;

		readonly HttpListener listener = new HttpListener();
		readonly Dictionary<string, MethodInfo> handlers = new Dictionary<string, MethodInfo>();

		public NasServer(int port, string root, string user, string password, string serverName, string firmwareVersion)
		{
			Port = port == 0 ? FreePort() : port;
			Root = Path.GetFullPath(root);
			User = user;
			Password = password;
			ServerName = serverName;
			FirmwareVersion = firmwareVersion;
			foreach (var m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				foreach (var h in m.GetCustomAttributes<HandlesAttribute>())
					handlers[h.Name] = m;
		}

		public static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>Serves on 127.0.0.1 and on each further address given (e.g. the finder's loopback address).</summary>
		public void Start(params string[] addresses)
		{
			listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			foreach (string address in addresses)
				listener.Prefixes.Add("http://" + address + ":" + Port + "/");
			listener.Start();
			Task.Run(Loop);
		}

		public void Dispose()
		{
			try { listener.Close(); } catch (ObjectDisposedException) { }
			StopFinder();
		}

		async Task Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Serve(ctx));
			}
		}

		void Serve(HttpListenerContext ctx)
		{
			var call = new NasCall { Request = ctx.Request, Path = ctx.Request.Url.AbsolutePath };
			try
			{
				using (var ms = new MemoryStream())
				{
					ctx.Request.InputStream.CopyTo(ms);
					call.Body = ms.ToArray();
				}
				call.AddValues(ctx.Request.Url.Query);
				if ((ctx.Request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
					call.AddValues(Encoding.UTF8.GetString(call.Body));
				Handle(call);
			}
			catch (Exception e)
			{
				call.Json(new { status = 0, error = e.Message });
			}
			try
			{
				ctx.Response.StatusCode = call.StatusCode;
				ctx.Response.ContentType = call.ContentType;
				ctx.Response.ContentLength64 = call.Answer.Length;
				ctx.Response.OutputStream.Write(call.Answer, 0, call.Answer.Length);
				ctx.Response.Close();
			}
			catch (Exception) { }
		}

		void Handle(NasCall call)
		{
			bool util = call.Path.EndsWith("/utilRequest.cgi") || call.Path.Contains("/utilRequest.cgi/");
			string name = util ? call["func"] : call.Path;
			if (name == null || !handlers.TryGetValue(name, out var method))
			{
				call.Json(new { status = 0 });
				return;
			}
			if (util && !IsSession(call["sid"]))
			{
				// the NAS's "not logged in" answer
				call.Json(new { status = 3, success = "false" });
				return;
			}
			Answering?.Invoke(call);
			method.Invoke(this, new object[] { call });
		}

		public bool IsSession(string sid) => sid != null && Sessions.ContainsKey(sid);

		/// <summary>Checks a login's user and base64 password; hands out a new session id when they match.</summary>
		protected string LoginSid(NasCall call)
		{
			string pwd;
			try { pwd = Encoding.UTF8.GetString(Convert.FromBase64String(call["pwd"] ?? "")); }
			catch (FormatException) { return null; }
			if (call["user"] != User || pwd != Password)
				return null;
			string sid = Guid.NewGuid().ToString("N").Substring(0, 16);
			Sessions[sid] = User;
			return sid;
		}

		/// <summary>Maps a NAS path ("/Public/a/b.txt") to the local folder, refusing to leave the root.</summary>
		public string LocalPath(string nasPath)
		{
			string rel = (nasPath ?? "").Replace('\\', '/').Trim('/');
			string full = Path.GetFullPath(Path.Combine(Root, rel));
			if (full != Root && !full.StartsWith(Root + Path.DirectorySeparatorChar))
				throw new UnauthorizedAccessException(nasPath);
			return full;
		}
	}
}
