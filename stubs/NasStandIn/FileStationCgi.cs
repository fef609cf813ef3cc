// Stand-in for the QNAP-style NAS: the File Station answers (filemanager/wfm2Login.cgi, wfm2Logout.cgi and the
// utilRequest.cgi funcs get_tree, get_list, stat, search, createdir, delete, copy, move, get_copy_status,
// get_move_status, rename, get_viewer, get_thumb), doing the real work on the local folder.
// Status values: 1 done, 2 bad or existing name, 4 not allowed (a share itself), 5 the path does not exist.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace NasStandIn
{
	public partial class NasServer
	{
		int fsLastPid;

		[Handles("/cgi-bin/filemanager/wfm2Login.cgi")]
		void FsLogin(NasCall call)
		{
			string sid = LoginSid(call);
			if (sid == null)
			{
				call.Json(new { status = 0 });
				return;
			}
			call.Json(new
			{
				status = 1,
				sid = sid,
				servername = ServerName,
				username = User,
				admingroup = 1,
				supportACL = 0,
				enableACL = 0,
				dateFormat = 1,
				timeFormat = 24,
				genericModel = 0,
				supportRTT = 0
			});
		}

		[Handles("/cgi-bin/filemanager/wfm2Logout.cgi")]
		void FsLogout(NasCall call)
		{
			Sessions.TryRemove(call["sid"] ?? "", out _);
			call.Json(new { status = 1, success = "true" });
		}

		/// <summary>A bare JSON array: the shares for node=share_root, otherwise the sub-folders of node.</summary>
		[Handles("get_tree")]
		void FsGetTree(NasCall call)
		{
			string node = call["node"] ?? "share_root";
			string nasPath = node == "share_root" ? "" : node.TrimEnd('/');
			string local = LocalPath(nasPath);
			if (!Directory.Exists(local))
			{
				call.Json(new object[0]);
				return;
			}
			call.Json(new DirectoryInfo(local).GetDirectories()
				.OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase)
				.Select(d => new { text = d.Name, id = nasPath + "/" + d.Name, cls = nasPath == "" ? "r" : "", draggable = 0, iconCls = "folder" })
				.ToArray());
		}

		/// <summary>A folder's entries sorted by file name, start/limit applied; type=2 is the transcode list.</summary>
		[Handles("get_list")]
		void FsGetList(NasCall call)
		{
			if (call["type"] == "2")
			{
				MediaTranscodeList(call);
				return;
			}
			string local = LocalPath(call["path"]);
			if (!Directory.Exists(local))
			{
				call.Json(new { status = 5, total = 0, datas = new object[0] });
				return;
			}
			var entries = FsSorted(new DirectoryInfo(local).EnumerateFileSystemInfos(), call["dir"]);
			call.Json(new { status = 1, total = entries.Count, datas = FsPage(entries, call).Select(FsRecord).ToArray() });
		}

		/// <summary>The stat records of file_name in path; with settime=1 it first sets the modify time to mtime (unix seconds).</summary>
		[Handles("stat")]
		void FsStat(NasCall call)
		{
			string path = call["path"];
			long mtime = 0;
			bool setTime = call["settime"] == "1";
			if (setTime && !FsParseSeconds(call["mtime"], out mtime))
			{
				call.Json(new { status = 2, datas = new object[0] });
				return;
			}
			int status = 1;
			var datas = new List<object>();
			foreach (string name in call.All("file_name"))
			{
				var entry = FsBadName(name) ? null : FsInfo(LocalPath(FsJoin(path, name)));
				if (entry == null)
				{
					status = 5;
					continue;
				}
				if (setTime)
				{
					entry.LastWriteTimeUtc = DateTimeOffset.FromUnixTimeSeconds(mtime).UtcDateTime;
					entry.Refresh();
				}
				datas.Add(FsRecord(entry));
			}
			if (datas.Count == 0)
				status = 5;
			call.Json(new { status = status, datas = datas });
		}

		/// <summary>The entries under source_path (recursively) whose names contain keyword, ignoring case.</summary>
		[Handles("search")]
		void FsSearch(NasCall call)
		{
			string sourcePath = call["source_path"];
			string keyword = call["keyword"] ?? "";
			string local = LocalPath(sourcePath);
			if (!Directory.Exists(local))
			{
				call.Json(new { status = 5, total = 0, datas = new object[0] });
				return;
			}
			if (keyword == "")
			{
				call.Json(new { status = 2, total = 0, datas = new object[0] });
				return;
			}
			var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 };
			var hits = FsSorted(new DirectoryInfo(local).EnumerateFileSystemInfos("*", options)
				.Where(e => e.Name.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0), call["dir"]);
			call.Json(new
			{
				status = 1,
				total = hits.Count,
				datas = FsPage(hits, call).Select(FsRecord).ToArray()
			});
		}

		[Handles("createdir")]
		void FsCreateDir(NasCall call)
		{
			string parent = call["dest_path"];
			string name = call["dest_folder"];
			string local = LocalPath(parent);
			int status;
			if (!Directory.Exists(local))
				status = 5;
			else if (FsBadName(name))
				status = 2;
			else if (FsIsRoot(local))
				status = 4;
			else if (FsInfo(Path.Combine(local, name)) != null)
				status = 2;
			else
			{
				Directory.CreateDirectory(Path.Combine(local, name));
				status = 1;
			}
			call.Json(new { status = status, success = status == 1 ? "true" : "false" });
		}

		[Handles("delete")]
		void FsDelete(NasCall call)
		{
			string path = call["path"];
			int status = 1;
			var names = call.All("file_name");
			if (names.Count == 0)
				status = 2;
			foreach (string name in names)
			{
				if (FsBadName(name))
				{
					status = 2;
					continue;
				}
				string local = LocalPath(FsJoin(path, name));
				var entry = FsInfo(local);
				if (entry == null)
					status = 5;
				else if (FsIsRoot(Path.GetDirectoryName(local)))
					status = 4;
				else if (entry is DirectoryInfo)
					Directory.Delete(local, true);
				else
					File.Delete(local);
			}
			call.Json(new { status = status, success = status == 1 ? "true" : "false" });
		}

		/// <summary>Copies source_file from source_path into dest_path; mode 1 overwrites an existing name, any other mode refuses it with 2.</summary>
		[Handles("copy")]
		void FsCopy(NasCall call)
		{
			FsCopyOrMove(call, false);
		}

		/// <summary>Moves source_file from source_path into dest_path; mode as for copy.</summary>
		[Handles("move")]
		void FsMove(NasCall call)
		{
			FsCopyOrMove(call, true);
		}

		void FsCopyOrMove(NasCall call, bool move)
		{
			string sourcePath = call["source_path"];
			string destLocal = LocalPath(call["dest_path"]);
			bool overwrite = call["mode"] == "1";
			int status = 1;
			var names = call.All("source_file");
			if (names.Count == 0)
				status = 2;
			foreach (string name in names)
			{
				status = FsCopyOrMoveOne(FsBadName(name) ? null : LocalPath(FsJoin(sourcePath, name)), destLocal, overwrite, move);
				if (status != 1)
					break;
			}
			if (status == 1)
				call.Json(new { status = 1, pid = Interlocked.Increment(ref fsLastPid) });
			else
				call.Json(new { status = status });
		}

		int FsCopyOrMoveOne(string source, string destFolder, bool overwrite, bool move)
		{
			var entry = source == null ? null : FsInfo(source);
			if (entry == null || !Directory.Exists(destFolder))
				return 5;
			if (FsIsRoot(destFolder) || (move && FsIsRoot(Path.GetDirectoryName(source))))
				return 4;
			string target = Path.Combine(destFolder, entry.Name);
			if (entry is DirectoryInfo && (destFolder + Path.DirectorySeparatorChar).StartsWith(source + Path.DirectorySeparatorChar))
				return 0;
			if ((source + Path.DirectorySeparatorChar).StartsWith(target + Path.DirectorySeparatorChar) && target != source)
				return 0;
			var existing = FsInfo(target);
			if (existing != null)
			{
				if (!overwrite || target == source)
					return 2;
				if (existing is DirectoryInfo)
					Directory.Delete(target, true);
				else
					File.Delete(target);
			}
			if (entry is DirectoryInfo)
			{
				if (move)
					Directory.Move(source, target);
				else
					FsCopyFolder(source, target);
			}
			else if (move)
				File.Move(source, target);
			else
				File.Copy(source, target);
			return 1;
		}

		static void FsCopyFolder(string source, string target)
		{
			Directory.CreateDirectory(target);
			foreach (string file in Directory.GetFiles(source))
				File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
			foreach (string folder in Directory.GetDirectories(source))
				FsCopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
		}

		/// <summary>Copy and move are done before their answer, so every pid is complete.</summary>
		[Handles("get_copy_status")]
		void FsCopyStatus(NasCall call)
		{
			call.Json(new { status = 1, percent = 100 });
		}

		[Handles("get_move_status")]
		void FsMoveStatus(NasCall call)
		{
			call.Json(new { status = 1, percent = 100 });
		}

		[Handles("rename")]
		void FsRename(NasCall call)
		{
			string path = call["path"];
			string sourceName = call["source_name"];
			string destName = call["dest_name"];
			int status;
			if (FsBadName(sourceName) || FsBadName(destName))
				status = 2;
			else
			{
				string source = LocalPath(FsJoin(path, sourceName));
				string dest = LocalPath(FsJoin(path, destName));
				var entry = FsInfo(source);
				if (entry == null)
					status = 5;
				else if (FsIsRoot(Path.GetDirectoryName(source)))
					status = 4;
				else if (FsInfo(dest) != null)
					status = 2;
				else
				{
					if (entry is DirectoryInfo)
						Directory.Move(source, dest);
					else
						File.Move(source, dest);
					status = 1;
				}
			}
			call.Json(new { status = status, success = status == 1 ? "true" : "false" });
		}

		/// <summary>The file's bytes (the client also puts the file name after utilRequest.cgi/ in the URL path).</summary>
		[Handles("get_viewer")]
		void FsGetViewer(NasCall call)
		{
			FsSendFile(call, call["source_path"], call["source_file"]);
		}

		/// <summary>The file's own bytes stand in for its thumbnail; size is ignored.</summary>
		[Handles("get_thumb")]
		void FsGetThumb(NasCall call)
		{
			FsSendFile(call, call["path"], call["name"]);
		}

		void FsSendFile(NasCall call, string path, string name)
		{
			string local = FsBadName(name) ? null : LocalPath(FsJoin(path, name));
			if (local == null || !File.Exists(local))
			{
				call.Json(new { status = 5, success = "false" });
				return;
			}
			call.Answer = File.ReadAllBytes(local);
			call.ContentType = FsContentType(name);
		}

		static string FsContentType(string name)
		{
			switch (Path.GetExtension(name).ToLowerInvariant())
			{
				case ".jpg":
				case ".jpeg":
					return "image/jpeg";
				case ".png":
					return "image/png";
				case ".gif":
					return "image/gif";
				case ".bmp":
					return "image/bmp";
				case ".txt":
					return "text/plain";
				case ".mp4":
					return "video/mp4";
				default:
					return "application/octet-stream";
			}
		}

		/// <summary>One entry as the NAS lists it (GetFileStatusResponse / GetFileListResponse DataItems).</summary>
		object FsRecord(FileSystemInfo e)
		{
			bool dir = e is DirectoryInfo;
			string ext = Path.GetExtension(e.Name).ToLowerInvariant();
			string privilege;
			try { privilege = Convert.ToString((int)e.UnixFileMode & 0x1FF, 8); }
			catch (Exception) { privilege = "777"; }
			var local = e.LastWriteTime;
			return new
			{
				filename = e.Name,
				isfolder = dir ? 1 : 0,
				filesize = dir ? "0" : ((FileInfo)e).Length.ToString(CultureInfo.InvariantCulture),
				isCommpressed = !dir && (ext == ".zip" || ext == ".7z" || ext == ".rar" || ext == ".tar" || ext == ".gz" || ext == ".tgz") ? 1 : 0,
				privilege = privilege,
				group = "administrators",
				owner = User,
				mt = local.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture),
				epochmt = new DateTimeOffset(e.LastWriteTimeUtc).ToUnixTimeSeconds(),
				path = FsNasPath(Path.GetDirectoryName(e.FullName))
			};
		}

		/// <summary>Sorted by file name; dir=DESC reverses.</summary>
		static List<FileSystemInfo> FsSorted(IEnumerable<FileSystemInfo> entries, string dir)
		{
			var sorted = entries.OrderBy(e => e.Name, StringComparer.OrdinalIgnoreCase).ThenBy(e => e.Name, StringComparer.Ordinal).ToList();
			if (string.Equals(dir, "DESC", StringComparison.OrdinalIgnoreCase))
				sorted.Reverse();
			return sorted;
		}

		/// <summary>start/limit paging; a missing, zero or unreadable limit means all.</summary>
		static IEnumerable<FileSystemInfo> FsPage(List<FileSystemInfo> entries, NasCall call)
		{
			long.TryParse(call["start"], out long start);
			long.TryParse(call["limit"], out long limit);
			var page = entries.Skip((int)Math.Min(Math.Max(start, 0), int.MaxValue));
			return limit > 0 ? page.Take((int)Math.Min(limit, int.MaxValue)) : page;
		}

		/// <summary>True for the root (the list of shares) itself.</summary>
		bool FsIsRoot(string local)
		{
			return local.TrimEnd(Path.DirectorySeparatorChar) == Root.TrimEnd(Path.DirectorySeparatorChar);
		}

		static FileSystemInfo FsInfo(string local)
		{
			if (Directory.Exists(local))
				return new DirectoryInfo(local);
			if (File.Exists(local))
				return new FileInfo(local);
			return null;
		}

		/// <summary>Empty, "." and "..", path separators and the characters a share cannot hold are refused.</summary>
		static bool FsBadName(string name)
		{
			return string.IsNullOrWhiteSpace(name) || name == "." || name == ".."
				|| name.IndexOfAny(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }) >= 0
				|| name.Any(char.IsControl);
		}

		static string FsJoin(string folder, string name)
		{
			return (folder ?? "").TrimEnd('/') + "/" + name;
		}

		/// <summary>The NAS path of a local path under Root.</summary>
		string FsNasPath(string local)
		{
			string rel = Path.GetRelativePath(Root, local);
			return rel == "." ? "/" : "/" + rel.Replace(Path.DirectorySeparatorChar, '/');
		}

		/// <summary>Unix seconds, possibly fractional, with '.' or ',' as decimal mark.</summary>
		static bool FsParseSeconds(string text, out long seconds)
		{
			seconds = 0;
			if (!double.TryParse((text ?? "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
				return false;
			if (value < 0 || value > 253402300799)
				return false;
			seconds = (long)value;
			return true;
		}
	}
}
