// Stand-in for the QNAP-style NAS: the NAS's File Station answers for moving file bytes through
// utilRequest.cgi (upload, download, start_chunked_upload, get_chunked_upload_status, chunked_upload,
// delete_chunked_upload_file), done for real on the local share folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace NasStandIn
{
	public partial class NasServer
	{
		/// <summary>One multipart/form-data part: its field name, its filename (if any) and its bytes.</summary>
		public class TransferPart
		{
			public string Name;
			public string FileName;
			public byte[] Data;
		}

		/// <summary>A chunked upload id: the temp folder holding its bytes so far (gone once the file is complete).</summary>
		class ChunkedUpload
		{
			public string Folder;
			public string DataFile => Path.Combine(Folder, "data");
		}

		readonly ConcurrentDictionary<string, ChunkedUpload> chunkedUploads = new ConcurrentDictionary<string, ChunkedUpload>();

		/// <summary>Maps a NAS path that must lie inside a share (not the share root itself, never outside it).</summary>
		string TransferLocal(string nasPath)
		{
			string local = LocalPath(nasPath);
			if (local == Root)
				throw new UnauthorizedAccessException(nasPath);
			return local;
		}

		[Handles("upload")]
		void TransferUpload(NasCall call)
		{
			try
			{
				string folder = TransferLocal(call["dest_path"]);
				if (!Directory.Exists(folder))
				{
					call.Json(new { status = 5 });
					return;
				}
				var parts = TransferParts(call);
				TransferPart data = parts.Find(p => p.Name == "Filedata");
				TransferPart nameField = parts.Find(p => p.Name == "Filename");
				if (data == null)
				{
					call.Json(new { status = 0 });
					return;
				}
				string name = TransferBaseName(data.FileName);
				if (name == "" && nameField != null)
					name = TransferBaseName(Encoding.UTF8.GetString(nameField.Data));
				if (name == "" || name == "." || name == "..")
				{
					call.Json(new { status = 0 });
					return;
				}
				string target = Path.Combine(folder, name);
				if (Directory.Exists(target) || (File.Exists(target) && call["overwrite"] != "1"))
				{
					// the file exists: the NAS's "file exists" status, which the client reports as a failure
					call.Json(new { status = 2 });
					return;
				}
				File.WriteAllBytes(target, data.Data);
				call.Json(new { status = 1 });
			}
			catch (UnauthorizedAccessException)
			{
				call.Json(new { status = 4 });
			}
		}

		[Handles("download")]
		void TransferDownload(NasCall call)
		{
			try
			{
				string file = TransferLocal((call["source_path"] ?? "") + "/" + (call["source_file"] ?? ""));
				if (!File.Exists(file))
				{
					call.Json(new { status = 5 });
					return;
				}
				long offset = 0;
				long.TryParse(call["offset"], NumberStyles.None, CultureInfo.InvariantCulture, out offset);
				using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					offset = Math.Min(offset, fs.Length);
					var bytes = new byte[fs.Length - offset];
					fs.Position = offset;
					fs.ReadExactly(bytes, 0, bytes.Length);
					// the file's bytes (from offset on) with HTTP 200, for both the sync and the async request shape
					call.ContentType = "application/octet-stream";
					call.Answer = bytes;
				}
			}
			catch (UnauthorizedAccessException)
			{
				call.Json(new { status = 4 });
			}
		}

		[Handles("start_chunked_upload")]
		void TransferStartChunkedUpload(NasCall call)
		{
			try
			{
				string id = Guid.NewGuid().ToString("N");
				string rootDir = string.IsNullOrEmpty(call["upload_root_dir"]) ? null : TransferLocal(call["upload_root_dir"]);
				string folder = rootDir != null && Directory.Exists(rootDir)
					? Path.Combine(rootDir, ".upload_" + id)
					: Path.Combine(Path.GetTempPath(), "NasStandIn-uploads", id);
				Directory.CreateDirectory(folder);
				File.WriteAllBytes(Path.Combine(folder, "data"), new byte[0]);
				chunkedUploads[id] = new ChunkedUpload { Folder = folder };
				call.Json(new { status = 0, upload_id = id });
			}
			catch (UnauthorizedAccessException)
			{
				call.Json(new { status = 4 });
			}
		}

		[Handles("get_chunked_upload_status")]
		void TransferChunkedUploadStatus(NasCall call)
		{
			if (!chunkedUploads.TryGetValue(call["upload_id"] ?? "", out var upload))
			{
				call.Json(new { status = 5 });
				return;
			}
			lock (upload)
			{
				long size = File.Exists(upload.DataFile) ? new FileInfo(upload.DataFile).Length : 0;
				call.Json(new { status = 0, size = size.ToString(CultureInfo.InvariantCulture) });
			}
		}

		[Handles("chunked_upload")]
		void TransferChunkedUpload(NasCall call)
		{
			string id = call["upload_id"] ?? "";
			if (!chunkedUploads.TryGetValue(id, out var upload))
			{
				call.Json(new { status = 5 });
				return;
			}
			try
			{
				lock (upload)
				{
					TransferPart data = TransferParts(call).Find(p => p.Name == "Filedata");
					if (data == null || !long.TryParse(call["offset"] ?? "0", NumberStyles.None, CultureInfo.InvariantCulture, out long offset))
					{
						call.Json(new { status = 0 });
						return;
					}
					long held;
					Directory.CreateDirectory(upload.Folder);
					using (var fs = new FileStream(upload.DataFile, FileMode.OpenOrCreate, FileAccess.Write))
					{
						if (offset > fs.Length)
						{
							// a gap before this chunk: refuse it, the client asks get_chunked_upload_status again
							call.Json(new { status = 0 });
							return;
						}
						fs.SetLength(offset);
						fs.Position = offset;
						fs.Write(data.Data, 0, data.Data.Length);
						held = fs.Length;
					}
					bool complete = !long.TryParse(call["filesize"], NumberStyles.None, CultureInfo.InvariantCulture, out long filesize) || held >= filesize;
					if (!complete)
					{
						call.Json(new { status = 1 });
						return;
					}
					string dest = TransferLocal(call["dest_path"]);
					if (Path.GetDirectoryName(dest) == Root)
						throw new UnauthorizedAccessException(call["dest_path"]);
					if (!Directory.Exists(Path.GetDirectoryName(dest)))
					{
						call.Json(new { status = 5 });
						return;
					}
					if (!string.IsNullOrEmpty(call["rename_dest"]) && (File.Exists(dest) || Directory.Exists(dest)))
					{
						// the conflict name: the upload is stored under rename_dest, next to the existing file
						string renamed = TransferBaseName(call["rename_dest"]);
						if (renamed == "" || renamed == "." || renamed == "..")
						{
							call.Json(new { status = 0 });
							return;
						}
						dest = Path.Combine(Path.GetDirectoryName(dest), renamed);
					}
					if (Directory.Exists(dest) || (File.Exists(dest) && call["overwrite"] != "1"))
					{
						call.Json(new { status = 2 });
						return;
					}
					File.Move(upload.DataFile, dest, true);
					if (call["settime"] == "1" && FsParseSeconds(call["mtime"], out long mtime))
						File.SetLastWriteTimeUtc(dest, DateTimeOffset.FromUnixTimeSeconds(mtime).UtcDateTime);
					// the id stays known (empty) until delete_chunked_upload_file; its temp folder goes now
					Directory.Delete(upload.Folder, true);
					call.Json(new { status = 1 });
				}
			}
			catch (UnauthorizedAccessException)
			{
				call.Json(new { status = 4 });
			}
		}

		[Handles("delete_chunked_upload_file")]
		void TransferDeleteChunkedUpload(NasCall call)
		{
			string id = call["upload_id"] ?? "";
			if (!chunkedUploads.TryRemove(id, out var upload))
			{
				call.Json(new { status = 5 });
				return;
			}
			lock (upload)
			{
				if (Directory.Exists(upload.Folder))
					Directory.Delete(upload.Folder, true);
			}
			call.Json(new { status = 0, upload_id = id });
		}

		/// <summary>The last name of a client path, split on both '/' and '\'.</summary>
		static string TransferBaseName(string path)
		{
			string[] names = (path ?? "").Split('/', '\\');
			return names[names.Length - 1].Trim();
		}

		static readonly Regex partName = new Regex("(?:^|[;\\s])name=\"([^\"]*)\"", RegexOptions.IgnoreCase);
		static readonly Regex partFileName = new Regex("filename=\"(.*)\"", RegexOptions.IgnoreCase);

		/// <summary>
		/// Splits the multipart body. The client (PROTOCOL §1.3) puts one CRLF too many after the Filedata
		/// content and after the Filename value: exactly one trailing CRLF is stripped from those two parts.
		/// </summary>
		public static List<TransferPart> TransferParts(NasCall call)
		{
			var parts = new List<TransferPart>();
			string contentType = call.Request?.ContentType ?? "";
			int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (b < 0 || call.Body == null)
				return parts;
			string boundary = contentType.Substring(b + 9).Split(';')[0].Trim().Trim('"');
			byte[] body = call.Body;
			byte[] first = Encoding.ASCII.GetBytes("--" + boundary);
			byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
			byte[] crlf2 = Encoding.ASCII.GetBytes("\r\n\r\n");
			int pos = body.AsSpan().IndexOf(first);
			if (pos < 0)
				return parts;
			pos += first.Length;
			while (pos + 1 < body.Length && !(body[pos] == '-' && body[pos + 1] == '-'))
			{
				int lineEnd = body.AsSpan(pos).IndexOf(Encoding.ASCII.GetBytes("\r\n"));
				if (lineEnd < 0)
					break;
				int headerStart = pos + lineEnd + 2;
				int headerEnd = body.AsSpan(headerStart).IndexOf(crlf2);
				if (headerEnd < 0)
					break;
				string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd);
				int contentStart = headerStart + headerEnd + 4;
				int next = body.AsSpan(contentStart).IndexOf(delimiter);
				int contentLength = next < 0 ? body.Length - contentStart : next;
				var part = new TransferPart();
				foreach (string line in headers.Split("\r\n"))
				{
					if (!line.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase))
						continue;
					var n = partName.Match(line);
					if (n.Success)
						part.Name = n.Groups[1].Value;
					var f = partFileName.Match(line);
					if (f.Success)
						part.FileName = f.Groups[1].Value;
				}
				if ((part.Name == "Filedata" || part.Name == "Filename") && contentLength >= 2
					&& body[contentStart + contentLength - 2] == '\r' && body[contentStart + contentLength - 1] == '\n')
					contentLength -= 2;
				part.Data = body.AsSpan(contentStart, contentLength).ToArray();
				parts.Add(part);
				if (next < 0)
					break;
				pos = contentStart + next + delimiter.Length;
			}
			return parts;
		}
	}
}
