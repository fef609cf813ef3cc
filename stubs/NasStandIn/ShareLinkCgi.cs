// Stand-in for the QNAP-style NAS: the File Station share-link answers (utilRequest.cgi get_share_link,
// share_file, get_share_list, delete_share) and the links themselves (/share.cgi?ssid=...), kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NasStandIn
{
	public partial class NasServer
	{
		/// <summary>A share link the stand-in handed out.</summary>
		public class ShareLink
		{
			public string Ssid;
			public string Url;
			public string Folder;
			public string FileName;
			/// <summary>Unix seconds; 0 = never expires.</summary>
			public long ExpireTime;
			/// <summary>Null when the link has no access code.</summary>
			public string AccessCode;
		}

		/// <summary>The links handed out and not deleted, by ssid.</summary>
		public readonly Dictionary<string, ShareLink> ShareLinks = new Dictionary<string, ShareLink>();

		/// <summary>Step 1 of creating a link: makes one link per file_name in path and answers them.</summary>
		[Handles("get_share_link")]
		void ShareGetLink(NasCall call)
		{
			ShareCreate(call, null);
		}

		/// <summary>Step 2 (or the only step): link_url names the link of step 1, which is updated; without a known link_url a new link is made.</summary>
		[Handles("share_file")]
		void ShareFile(NasCall call)
		{
			ShareCreate(call, ShareFind(call["link_url"]));
		}

		void ShareCreate(NasCall call, ShareLink known)
		{
			string folder = known != null ? known.Folder : call["path"];
			var names = known != null ? new List<string> { known.FileName } : call.All("file_name");
			if (names.Count == 0 || names.Any(n => FsBadName(n) || !File.Exists(LocalPath(FsJoin(folder, n)))))
			{
				call.Json(new { status = 5, expire_time = 0, links = new object[0] });
				return;
			}
			long expire = ShareExpireTime(call);
			string code = call["access_enabled"] == "true" && !string.IsNullOrEmpty(call["access_code"]) ? call["access_code"] : null;
			var links = new List<ShareLink>();
			lock (ShareLinks)
			{
				if (known != null)
				{
					known.ExpireTime = expire;
					known.AccessCode = code;
					links.Add(known);
				}
				else
				{
					foreach (string name in names)
					{
						string ssid = Guid.NewGuid().ToString("N").Substring(0, 12);
						var link = new ShareLink
						{
							Ssid = ssid,
							Url = "http://127.0.0.1:" + Port + "/share.cgi?ssid=" + ssid,
							Folder = "/" + (folder ?? "").Trim('/'),
							FileName = name,
							ExpireTime = expire,
							AccessCode = code
						};
						ShareLinks[ssid] = link;
						links.Add(link);
					}
				}
			}
			call.Json(new
			{
				status = 1,
				success = "true",
				expire_time = (int)Math.Min(links[0].ExpireTime, int.MaxValue),
				links = links.Select(l => new { link_url = l.Url, filename = l.FileName, ssid = l.Ssid }).ToArray()
			});
		}

		/// <summary>The live links, sorted by file name (dir=DESC reverses), start/limit applied (a zero limit means all).</summary>
		[Handles("get_share_list")]
		void ShareGetList(NasCall call)
		{
			List<ShareLink> links;
			lock (ShareLinks)
			{
				long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
				foreach (var gone in ShareLinks.Values.Where(l => l.ExpireTime != 0 && l.ExpireTime < now).ToList())
					ShareLinks.Remove(gone.Ssid);
				links = ShareLinks.Values.OrderBy(l => l.FileName, StringComparer.OrdinalIgnoreCase).ThenBy(l => l.Ssid, StringComparer.Ordinal).ToList();
			}
			if (string.Equals(call["dir"], "DESC", StringComparison.OrdinalIgnoreCase))
				links.Reverse();
			long.TryParse(call["start"], out long start);
			long.TryParse(call["limit"], out long limit);
			var page = links.Skip((int)Math.Min(Math.Max(start, 0), int.MaxValue));
			if (limit > 0)
				page = page.Take((int)Math.Min(limit, int.MaxValue));
			call.Json(new
			{
				status = 1,
				total = links.Count,
				datas = page.Select(l => new
				{
					download_link = l.Url,
					expire_time = l.ExpireTime,
					filename = l.FileName,
					path = l.Folder,
					ssid = l.Ssid,
					access_enabled = l.AccessCode != null ? 1 : 0
				}).ToArray()
			});
		}

		/// <summary>Deletes the links named by download_link (by their ssid, or the whole URL); 5 when none of them is known.</summary>
		[Handles("delete_share")]
		void ShareDelete(NasCall call)
		{
			int deleted = 0;
			lock (ShareLinks)
			{
				foreach (string url in call.All("download_link"))
				{
					var link = ShareFind(url);
					if (link != null && ShareLinks.Remove(link.Ssid))
						deleted++;
				}
			}
			int status = deleted > 0 ? 1 : 5;
			call.Json(new { status = status, success = status == 1 ? "true" : "false" });
		}

		/// <summary>The shared file's bytes; a link with an access code needs access_code.</summary>
		[Handles("/share.cgi")]
		void ShareServe(NasCall call)
		{
			ShareLink link;
			lock (ShareLinks)
				ShareLinks.TryGetValue(call["ssid"] ?? "", out link);
			if (link == null || (link.ExpireTime != 0 && link.ExpireTime < DateTimeOffset.UtcNow.ToUnixTimeSeconds()))
			{
				call.Json(new { status = 5, success = "false" });
				return;
			}
			if (link.AccessCode != null && call["access_code"] != link.AccessCode)
			{
				call.Json(new { status = 4, success = "false" });
				return;
			}
			FsSendFile(call, link.Folder, link.FileName);
		}

		/// <summary>The link a URL (or bare ssid) names, by its ssid.</summary>
		ShareLink ShareFind(string url)
		{
			if (string.IsNullOrEmpty(url))
				return null;
			string ssid = url;
			int at = url.IndexOf("ssid=", StringComparison.Ordinal);
			if (at >= 0)
				ssid = url.Substring(at + 5).Split('&')[0];
			lock (ShareLinks)
			{
				if (ShareLinks.TryGetValue(ssid, out var link))
					return link;
				return ShareLinks.Values.FirstOrDefault(l => l.Url == url);
			}
		}

		/// <summary>
		/// Unix seconds the link expires at, 0 for never: expire_time when above 0, else datetime when it parses,
		/// else valid_duration (oneday, threedays, oneweek, onemonth; forever or anything else = never).
		/// </summary>
		static long ShareExpireTime(NasCall call)
		{
			if (long.TryParse(call["expire_time"], out long given) && given > 0)
				return given;
			string text = call["datetime"];
			if (!string.IsNullOrEmpty(text))
			{
				string[] formats = { "yyyyMMddHHmmss", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd HH:mm", "yyyy/MM/dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd" };
				if (DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime at))
					return new DateTimeOffset(at).ToUnixTimeSeconds();
				if (long.TryParse(text, out long seconds) && seconds > 0)
					return seconds;
				if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out at))
					return new DateTimeOffset(at).ToUnixTimeSeconds();
			}
			var now = DateTimeOffset.UtcNow;
			string duration = (call["valid_duration"] ?? "").ToLowerInvariant();
			if (duration.StartsWith("oneday"))
				return now.AddDays(1).ToUnixTimeSeconds();
			if (duration.StartsWith("threedays"))
				return now.AddDays(3).ToUnixTimeSeconds();
			if (duration.StartsWith("oneweek"))
				return now.AddDays(7).ToUnixTimeSeconds();
			if (duration.StartsWith("onemonth"))
				return now.AddMonths(1).ToUnixTimeSeconds();
			return 0;
		}
	}
}
