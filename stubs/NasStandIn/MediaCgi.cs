// Stand-in for the QNAP-style NAS: the File Station media answers (utilRequest.cgi video_ml_queue,
// delete_transcode, get_list type=2, get_domain_ip_list). It is no video transcoder: it keeps the transcode
// queue in memory (what was added, under which pid, what was deleted) and reports it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace NasStandIn
{
	public partial class NasServer
	{
		/// <summary>The transcode queue: NAS file path ("/Multimedia/a.mp4") to the pid it was queued under.</summary>
		public readonly Dictionary<string, int> TranscodeQueue = new Dictionary<string, int>(StringComparer.Ordinal);

		int mediaLastPid;

		/// <summary>Queues filename in path: 1 with pid; 2 when already queued; 5 when the file does not exist.</summary>
		[Handles("video_ml_queue")]
		void MediaAddTranscode(NasCall call)
		{
			string path = call["path"];
			var names = call.All("filename");
			int status = names.Count == 0 ? 5 : 1;
			int pid = 0;
			foreach (string name in names)
			{
				string nasPath = MediaFile(path, name);
				if (nasPath == null)
				{
					status = 5;
					continue;
				}
				lock (TranscodeQueue)
				{
					if (TranscodeQueue.ContainsKey(nasPath))
					{
						status = status == 1 ? 2 : status;
						continue;
					}
					pid = Interlocked.Increment(ref mediaLastPid);
					TranscodeQueue[nasPath] = pid;
				}
			}
			if (status == 1)
				call.Json(new { status = 1, pid = pid });
			else
				call.Json(new { status = status });
		}

		/// <summary>Takes file_name in path off the queue: 1 with its pid; 5 when it was not queued.</summary>
		[Handles("delete_transcode")]
		void MediaDeleteTranscode(NasCall call)
		{
			string path = call["path"];
			var names = call.All("file_name");
			int status = names.Count == 0 ? 5 : 1;
			int pid = 0;
			foreach (string name in names)
			{
				string nasPath = MediaKey(path, name);
				lock (TranscodeQueue)
				{
					if (nasPath == null || !TranscodeQueue.TryGetValue(nasPath, out pid))
					{
						status = 5;
						continue;
					}
					TranscodeQueue.Remove(nasPath);
				}
			}
			if (status == 1)
				call.Json(new { status = 1, pid = pid });
			else
				call.Json(new { status = status });
		}

		/// <summary>
		/// get_list type=2: one item per filename in path that exists; mp4_240/mp4_360/mp4_720 are 1 while the file is
		/// queued and 0 otherwise; total = the number of items (0 when none exists).
		/// </summary>
		void MediaTranscodeList(NasCall call)
		{
			string path = call["path"];
			var datas = new List<object>();
			foreach (string name in call.All("filename"))
			{
				string nasPath = MediaFile(path, name);
				if (nasPath == null)
					continue;
				int queued;
				lock (TranscodeQueue)
					queued = TranscodeQueue.ContainsKey(nasPath) ? 1 : 0;
				datas.Add(new { filename = name, mp4_240 = queued, mp4_360 = queued, mp4_720 = queued });
			}
			call.Json(new { status = datas.Count > 0 ? 1 : 5, total = datas.Count, datas = datas });
		}

		/// <summary>This machine's host name and the address the stand-in serves on.</summary>
		[Handles("get_domain_ip_list")]
		void MediaDomainIpList(NasCall call)
		{
			call.Json(new
			{
				status = 1,
				mycloudnas_hn = Dns.GetHostName(),
				external_ip = "127.0.0.1",
				local_ip = "127.0.0.1",
				host_ip = "127.0.0.1"
			});
		}

		/// <summary>The queue key of name in path (its NAS path, "/Share/a.mp4"), or null for a bad name.</summary>
		string MediaKey(string path, string name)
		{
			return FsBadName(name) ? null : FsNasPath(LocalPath(FsJoin(path, name)));
		}

		/// <summary>The queue key of an existing file name in path, or null.</summary>
		string MediaFile(string path, string name)
		{
			string nasPath = MediaKey(path, name);
			return nasPath != null && File.Exists(LocalPath(nasPath)) ? nasPath : null;
		}
	}
}
