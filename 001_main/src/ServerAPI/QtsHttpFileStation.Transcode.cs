/*
 * Sends three file-station transcode requests to the server: list transcode entries, add a video
 * to transcoding, and remove a video from it. Each method fills a RequestCTX from the shared
 * ServerInfo, AgentName, TimeOutMillSec and Sid. It wraps that context in an FSRequest and adds it
 * to the shared FSRequestList under LockingVar. It then awaits Send and returns the request only
 * when the result is Success. The response itself is delivered through the caller's
 * AsyncResponseCallback, together with objExtData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStationNasSystem.RequestCTX;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStaion;
using QtsHttp.Comm;
using System.Threading;

namespace QtsHttp.ServerAPI
{
    public partial class QtsHttpFileStation
	{
		public async Task<IRequestBase> GetTranscodeListAsync(string strTranscodeFilePath, int totalFileNum, List<FileEntry> fileList, AsyncResponseCallback pfHttpFSCallback, object objExtData = null)
		{
			APIResult ret = Comm.APIResult.Failure;
			// Without a login the method returns null at once, and no request is built, listed or
			// sent.
			if (HasLogin == true)
			{
				RequestCTX ctx = new RequestCTX();
				ctx.bAsync = true;
				ctx.lOperation = QTSHTTPOperationFS.GetTranscodeList;
				ctx.lPortNum = ServerInfo.PortNumber;
				ctx.strHostName = ServerInfo.HostName;
				ctx.strUserName = ServerInfo.UserName;
				ctx.strPassword = ServerInfo.Password;
				ctx.bIsSecureConn = ServerInfo.IsSecureMode;
				ctx.strRequestAgentName = AgentName;
				ctx.nTimeOutMilliseconds = TimeOutMillSec;
				// Each request gets its own CancellationTokenSource, so one request can be
				// cancelled without affecting the others.
				ctx.cancellationToken = new CancellationTokenSource();
				ctx.RequestParam = new Dictionary<string, string>();
				ctx.RequestParam.Add("sid", Sid);
				ctx.RequestParam.Add("TranscodeFilePath", strTranscodeFilePath);

				// Builds a query-style list of escaped names joined by "&". For example, entries
				// "a b.mp4" and "c.mp4" give "filename=a%20b.mp4&filename=c.mp4", and an empty
				// fileList gives an empty string.
				string strFileNameList = string.Empty;
				int intIndex = 0;
				foreach (FileEntry entry in fileList)
				{
					intIndex++;
					// Comparing the running index with Count lets the method leave the "&" off the
					// last name only.
					if (intIndex == fileList.Count)
						strFileNameList = strFileNameList + "filename=" + Uri.EscapeDataString(entry.FileName);
					else
						strFileNameList = strFileNameList + "filename=" + Uri.EscapeDataString(entry.FileName) + "&";
				}
				ctx.RequestParam.Add("TranscodeFileNameList", strFileNameList);

				ctx.RequestParam1 = new Dictionary<string, ulong>();
				// The file count goes into the separate numeric parameter dictionary, not into the
				// string parameters.
				ctx.RequestParam1.Add("totalFileNum", (ulong)totalFileNum);

				ctx.objExtData = objExtData;
				ctx.HttpFSSyncProgressCallback = null;
				ctx.HttpFSResponseCallback = pfHttpFSCallback;

				FSRequest req = new FSRequest(ctx);

				// FSRequestList is shared by every request method, so it is only changed while
				// LockingVar is held.
				lock (LockingVar)
				{
					FSRequestList.Add(req);
				}

				var retGetTranscodeList = await req.Send();

				ret = retGetTranscodeList;

				// A null return means either that Send did not succeed or that there was no login,
				// and callers cannot tell these apart.
				if (ret == Comm.APIResult.Success)
					return req;
				else
					return null;
			}
			else
			{
				return null;
			}
		}


		public async Task<IRequestBase> AddVideoTranscodeAsync(string strVideoFileFullPath, AsyncResponseCallback pfHttpFSCallback, object objExtData = null)
		{
			APIResult ret = Comm.APIResult.Failure;
			if (HasLogin == true)
			{
				// Splits at the last "/". For example, "/Multimedia/v/clip.mp4" gives the path
				// "/Multimedia/v" (13 characters) and the name "clip.mp4" (22 - 13 - 1 = 8
				// characters). The input must contain "/", because otherwise Substring(0, -1)
				// throws ArgumentOutOfRangeException.
				int intSlashIndex = strVideoFileFullPath.LastIndexOf("/");
				string strFilePath = strVideoFileFullPath.Substring(0, intSlashIndex);
				string strFileName = strVideoFileFullPath.Substring(intSlashIndex + 1, strVideoFileFullPath.Length - strFilePath.Length - 1);

				RequestCTX ctx = new RequestCTX();
				ctx.bAsync = true;
				ctx.lOperation = QTSHTTPOperationFS.AddVideoTransCode;
				ctx.lPortNum = ServerInfo.PortNumber;
				ctx.strHostName = ServerInfo.HostName;
				ctx.strUserName = ServerInfo.UserName;
				ctx.strPassword = ServerInfo.Password;
				ctx.bIsSecureConn = ServerInfo.IsSecureMode;
				ctx.strRequestAgentName = AgentName;
				ctx.nTimeOutMilliseconds = TimeOutMillSec;
				ctx.cancellationToken = new CancellationTokenSource();
				ctx.RequestParam = new Dictionary<string, string>();
				ctx.RequestParam.Add("sid", Sid);
				ctx.RequestParam.Add("VideoTranscodeFilePath", strFilePath);
				ctx.RequestParam.Add("VideoTranscodeFileName", strFileName);
				// This operation sends no numeric parameters, so the dictionary is created empty.
				ctx.RequestParam1 = new Dictionary<string, ulong>();

				ctx.objExtData = objExtData;
				ctx.HttpFSSyncProgressCallback = null;
				ctx.HttpFSResponseCallback = pfHttpFSCallback;

				FSRequest req = new FSRequest(ctx);

				lock (LockingVar)
				{
					FSRequestList.Add(req);
				}

				var retAddVideoTranscode = await req.Send();

				ret = retAddVideoTranscode;

				if (ret == Comm.APIResult.Success)
					return req;
				else
					return null;
			}
			else
			{
				return null;
			}
		}


		public async Task<IRequestBase> DeleteVideoTranscodeAsync(string strVideoFileFullPath, AsyncResponseCallback pfHttpFSCallback, object objExtData = null)
		{
			APIResult ret = Comm.APIResult.Failure;
			if (HasLogin == true)
			{
				// Uses the same path and name split as AddVideoTranscodeAsync, with the same rule
				// that the input must contain "/".
				int intSlashIndex = strVideoFileFullPath.LastIndexOf("/");
				string strFilePath = strVideoFileFullPath.Substring(0, intSlashIndex);
				string strFileName = strVideoFileFullPath.Substring(intSlashIndex + 1, strVideoFileFullPath.Length - strFilePath.Length - 1);

				RequestCTX ctx = new RequestCTX();
				ctx.bAsync = true;
				ctx.lOperation = QTSHTTPOperationFS.DeleteVideoTransCode;
				ctx.lPortNum = ServerInfo.PortNumber;
				ctx.strHostName = ServerInfo.HostName;
				ctx.strUserName = ServerInfo.UserName;
				ctx.strPassword = ServerInfo.Password;
				ctx.bIsSecureConn = ServerInfo.IsSecureMode;
				ctx.strRequestAgentName = AgentName;
				ctx.nTimeOutMilliseconds = TimeOutMillSec;
				ctx.cancellationToken = new CancellationTokenSource();
				ctx.RequestParam = new Dictionary<string, string>();
				ctx.RequestParam.Add("sid", Sid);
				// The delete operation sends the path and name under its own parameter keys, not
				// the keys used when adding.
				ctx.RequestParam.Add("DeleteVideoTranscodeFilePath", strFilePath);
				ctx.RequestParam.Add("DeleteVideoTranscodeFileName", strFileName);
				ctx.RequestParam1 = new Dictionary<string, ulong>();

				ctx.objExtData = objExtData;
				ctx.HttpFSSyncProgressCallback = null;
				ctx.HttpFSResponseCallback = pfHttpFSCallback;

				FSRequest req = new FSRequest(ctx);

				lock (LockingVar)
				{
					FSRequestList.Add(req);
				}

				var retDeleteVideoTranscode = await req.Send();

				ret = retDeleteVideoTranscode;

				if (ret == Comm.APIResult.Success)
					return req;
				else
					return null;
			}
			else
			{
				return null;
			}
		}
	}
}
