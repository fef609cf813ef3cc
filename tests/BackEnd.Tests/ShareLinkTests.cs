/*
 * Tests creating, listing and deleting share links through File Station in both flavours, checking
 * results against the ShareLinks dictionary of the fixture's NAS server. Seed writes a file and
 * inserts its link straight into that dictionary, so the list and delete tests do not depend on
 * creation working. Every read or write of the dictionary from the tests locks it. Names differ
 * per test because the fixture, and its links, are shared across the class.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.FileStaion;
using Xunit;

namespace BackEnd.Tests
{
	public class ShareLinkTests : IClassFixture<NasFixture>
	{
		readonly NasFixture nas;

		public ShareLinkTests(NasFixture nas) { this.nas = nas; }

		/// <summary>Puts a link straight into the stand-in, as if it had handed it out.</summary>
		NasStandIn.NasServer.ShareLink Seed(string name)
		{
			nas.Put("/Public/" + name, Encoding.UTF8.GetBytes(name));
			// Twelve hex digits of a fresh Guid give a per-call ssid; the URL follows the
			// share.cgi?ssid= form that created links are checked for.
			string ssid = Guid.NewGuid().ToString("N").Substring(0, 12);
			var link = new NasStandIn.NasServer.ShareLink { Ssid = ssid, Url = "http://127.0.0.1:" + nas.Nas.Port + "/share.cgi?ssid=" + ssid, Folder = "/Public", FileName = name };
			lock (nas.Nas.ShareLinks)
				nas.Nas.ShareLinks[ssid] = link;
			return link;
		}

		/// <summary>
		/// Unlike the MediaTests helper, this does not check for a null request, so a call that
		/// sends nothing fails only after the 10-second wait.
		/// </summary>
		static async Task<ResponseCTX> Answer(Func<AsyncResponseCallback, Task<IRequestBase>> call)
		{
			var done = new TaskCompletionSource<ResponseCTX>();
			await call(ctx => done.TrySetResult(ctx));
			return await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
		}

		bool Listed(string name) { lock (nas.Nas.ShareLinks) return nas.Nas.ShareLinks.Values.Any(l => l.FileName == name); }

		[Fact]
		public async Task CreatesLinks()
		{
			nas.Put("/Public/create-a.txt", Encoding.UTF8.GetBytes("a"));
			nas.Put("/Public/create-b.txt", Encoding.UTF8.GetBytes("b"));
			var fs = await nas.OpenFileStation();

			var link = await fs.CreateShareLink(new ShareLinkInfo("/Public/create-a.txt", "c0de", "0", false), null);
			Assert.Equal("create-a.txt", link.FileName);
			Assert.StartsWith("http://127.0.0.1:" + nas.Nas.Port + "/share.cgi?ssid=", link.URL);

			var answer = await Answer(cb => fs.CreateShareLinkAsync(new ShareLinkInfo("/Public/create-b.txt", "", "2030/01/01", false), null, cb));
			Assert.Equal(APIResult.Success, answer.lResult);
			var made = answer.fsRequest.ResponseShareLink();
			Assert.Equal("create-b.txt", made.FileName);
			// The date 2030/01/01 comes back as Unix seconds of local midnight, because a DateTime
			// of unspecified kind takes the local offset; in UTC that is 1893456000.
			long expire = new DateTimeOffset(new DateTime(2030, 1, 1)).ToUnixTimeSeconds();
			Assert.Equal(expire.ToString(), made.ExpireTime);
			lock (nas.Nas.ShareLinks)
			{
				Assert.Contains(nas.Nas.ShareLinks.Values, l => l.Url == link.URL && l.AccessCode == "c0de");
				// The server holds the expiry as a number, while the answer carries it as a
				// string.
				Assert.Contains(nas.Nas.ShareLinks.Values, l => l.Url == made.URL && l.ExpireTime == expire);
			}

			// names and access codes with form-reserved characters, in both flavours
			nas.Put("/Public/r&d=1 #1+.txt", Encoding.UTF8.GetBytes("c"));
			nas.Put("/Public/r&d=2 #2+.txt", Encoding.UTF8.GetBytes("d"));
			// The name and access code carry &, =, #, + and spaces, and must be stored exactly as
			// given.
			var reserved = await fs.CreateShareLink(new ShareLinkInfo("/Public/r&d=1 #1+.txt", "p&q=1 #+", "0", false), null);
			Assert.Equal("r&d=1 #1+.txt", reserved.FileName);
			answer = await Answer(cb => fs.CreateShareLinkAsync(new ShareLinkInfo("/Public/r&d=2 #2+.txt", "p&q=2 #+", "0", false), null, cb));
			Assert.Equal(APIResult.Success, answer.lResult);
			lock (nas.Nas.ShareLinks)
			{
				Assert.Contains(nas.Nas.ShareLinks.Values, l => l.Url == reserved.URL && l.FileName == "r&d=1 #1+.txt" && l.AccessCode == "p&q=1 #+");
				// The async link is found by name and code, since its URL is not captured.
				Assert.Contains(nas.Nas.ShareLinks.Values, l => l.FileName == "r&d=2 #2+.txt" && l.AccessCode == "p&q=2 #+");
			}
		}

		[Fact]
		public async Task ListsLinks()
		{
			var a = Seed("list-a.txt");
			var b = Seed("list-b.txt");
			var fs = await nas.OpenFileStation();

			// Contains is used rather than an exact list, as other tests of the class may have
			// left links.
			var links = await fs.GetShareLinkList(100, null);
			Assert.Contains(links, l => l.FileName == "list-a.txt" && l.URL == a.Url);
			Assert.Contains(links, l => l.FileName == "list-b.txt" && l.URL == b.Url);

			var answer = await Answer(cb => fs.GetShareLinkListAsync(100, null, cb));
			Assert.Equal(APIResult.Success, answer.lResult);
			Assert.Contains(answer.fsRequest.ResponseShareLinkList(), l => l.FileName == "list-b.txt" && l.URL == b.Url);
		}

		[Fact]
		public async Task DeletesLinks()
		{
			var a = Seed("delete-a.txt");
			var b = Seed("delete-b.txt");
			var fs = await nas.OpenFileStation();

			// The link to delete is given by file name and URL, built from the seeded values.
			await fs.DeleteShareLink(new ShareLink { FileName = a.FileName, URL = a.Url }, null);
			Assert.False(Listed("delete-a.txt"));

			var answer = await Answer(cb => fs.DeleteShareLinkAsync(new ShareLink { FileName = b.FileName, URL = b.Url }, null, cb));
			Assert.Equal(APIResult.Success, answer.lResult);
			Assert.False(Listed("delete-b.txt"));
		}

		[Fact]
		public async Task MissingFileOrLinkFails()
		{
			var fs = await nas.OpenFileStation();
			var ex = await Assert.ThrowsAnyAsync<Exception>(() => fs.CreateShareLink(new ShareLinkInfo("/Public/missing.txt", "", "0", false), null));
			// A link to an absent file throws the generic QNAPIResultFailException, and deleting
			// an unknown ssid reports Failure.
			Assert.Equal("QNAPIResultFailException", ex.GetType().Name);
			var answer = await Answer(cb => fs.DeleteShareLinkAsync(new ShareLink { FileName = "missing.txt", URL = "http://127.0.0.1/share.cgi?ssid=none" }, null, cb));
			Assert.Equal(APIResult.Failure, answer.lResult);
		}
	}
}
