/*
 * Sends File Station chunked-upload requests to the server: creating an upload ID, uploading a
 * file stream under that ID and temp path, and deleting the chunked upload. Each method copies
 * host, port, credentials, security mode, agent name and timeout from ServerInfo, plus the session
 * Sid, into a fresh RequestCTX. It wraps that context in an FSRequest, registers it in
 * FSRequestList under the class-wide LockingVar, and awaits Send. All methods need HasLogin to be
 * true first. Only the overload taking a byte-progress callback throws on failure and removes its
 * own request from the list afterwards.
 */
using QnException = QtsHttp.Comm.QnException;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using QtsHttp.Comm;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStationNasSystem;
using QtsHttp.FileStationNasSystem.RequestCTX;
using QtsHttp.FileStaion;
using System.IO;

namespace QtsHttp.ServerAPI
{
	//It is for the file station specific functions
	// because the function is to specific to the module, 
	// we split them into individual files

	public partial class QtsHttpFileStation : IQtsHttpFileStation
	{
		/// <summary>
		/// Returns null when not logged in or when Send does not report Success, and otherwise
		/// returns the sent FSRequest. The result is also delivered through pfHttpFSCallback,
		/// because bAsync is true.
		/// </summary>
		public async Task<IRequestBase> CreateChunkedUploadID(string strUploadTempPath, object objExtData, AsyncResponseCallback pfHttpFSCallback)
		{
			APIResult res = APIResult.Failure;
			if (false == HasLogin)
				return null;

			RequestCTX reqCTX = new RequestCTX();

			reqCTX.bAsync = true;
			reqCTX.lOperation = QTSHTTPOperationFS.CreateChunkedUploadID;
			reqCTX.lPortNum = ServerInfo.PortNumber;
			reqCTX.strHostName = ServerInfo.HostName;
			reqCTX.strUserName = ServerInfo.UserName;
			reqCTX.strPassword = ServerInfo.Password;
			reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
			reqCTX.strRequestAgentName = AgentName;
			reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
			// Each call gets its own token source, so the returned request can be cancelled
			// without affecting other requests.
			reqCTX.cancellationToken = new CancellationTokenSource();

			reqCTX.RequestParam = new Dictionary<string, string>();
			reqCTX.RequestParam.Add("sid", Sid);
			reqCTX.RequestParam.Add("UploadTempPath", strUploadTempPath);
			// An empty numeric parameter map is still supplied; of these methods, only the upload
			// ones put an entry (overwrite) in it.
			reqCTX.RequestParam1 = new Dictionary<string, ulong>();
			reqCTX.objExtData = objExtData;
			reqCTX.HttpFSSyncProgressCallback = null;
			reqCTX.HttpFSResponseCallback = pfHttpFSCallback;
			FSRequest reqFS = new FSRequest(reqCTX);

			// the API call would not take so long => thread safe
			lock (QtsHttpFileStation.LockingVar)
			{
				FSRequestList.Add(reqFS);
			}
			res = await reqFS.Send();
			if (res == APIResult.Success)
				return reqFS;
			else
				return null;
		}

		/// <summary>
		/// Synchronous-progress variant: bAsync is false, cancellation comes from the caller, and
		/// bytes sent are reported through pfHttpFSCallback. It throws QNnotAuthorizationException
		/// when not logged in and QNAPIResultFailException when Send does not return Success.
		/// </summary>
		public async Task ChunkedUploadFile(
			string strUploadFilePath,
			string strToFilePath,
			string strRenameOriDestFileName,
			string strUploadID,
			string strUploadTempPath,
			string strMT,
			Stream streamUpload,
			object objExtData,
			SyncProgressBtyesCallback pfHttpFSCallback,
			CancellationTokenSource reqCancellation)
		{
			APIResult res = APIResult.Failure;
			if (false == HasLogin)
				throw new QnException.QNnotAuthorizationException();

			// Splits the destination at its last '/'; for "/share/dir/a.txt", nPosEnd is 10, the
			// folder is "/share/dir" (10 chars) and the name is Substring(11, 16 - 10 - 1 = 5),
			// giving "a.txt". A path with no '/' gives -1, and Substring(0, -1) throws
			// ArgumentOutOfRangeException.
			int nPosEnd = strToFilePath.LastIndexOf("/");
			string strDestFolder = strToFilePath.Substring(0, nPosEnd);
			string strDestFileNameOri = strToFilePath.Substring(nPosEnd+1, strToFilePath.Length - strDestFolder.Length - 1);

			RequestCTX reqCTX = new RequestCTX();

			reqCTX.bAsync = false;
			reqCTX.lOperation = QTSHTTPOperationFS.ChunkedUpload;
			reqCTX.lPortNum = ServerInfo.PortNumber;
			reqCTX.strHostName = ServerInfo.HostName;
			reqCTX.strUserName = ServerInfo.UserName;
			reqCTX.strPassword = ServerInfo.Password;
			reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
			reqCTX.strRequestAgentName = AgentName;
			reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
			reqCTX.cancellationToken = reqCancellation;
			reqCTX.RequestParam = new Dictionary<string, string>();
			reqCTX.RequestParam.Add("sid", Sid);
			reqCTX.RequestParam.Add("UploadFilePath", strUploadFilePath);
			reqCTX.RequestParam.Add("UploadDestFilePath", strToFilePath);
			reqCTX.RequestParam.Add("UploadDestFileName", strDestFileNameOri);
			reqCTX.RequestParam.Add("RenameDestFileName", strRenameOriDestFileName);
			reqCTX.RequestParam.Add("UploadID", strUploadID);
			reqCTX.RequestParam.Add("UploadTempPath", strUploadTempPath);
			reqCTX.RequestParam.Add("FileTime", strMT);
			reqCTX.RequestParam1 = new Dictionary<string, ulong>();
			// Uploads always ask the server to overwrite an existing destination.
			reqCTX.RequestParam1.Add("overwrite", 1);
			// The stream is handed over as is; nothing in this method disposes or rewinds it.
			reqCTX.UploadStream = streamUpload;
			reqCTX.objExtData = objExtData;
			reqCTX.HttpFSSyncProgressCallback = null;
			reqCTX.HttpFSSyncProgressBytesCallback = pfHttpFSCallback;
			// No response callback is set: completion is reported only through the awaited result
			// or the thrown exception.
			reqCTX.HttpFSResponseCallback = null;
			FSRequest reqFS = new FSRequest(reqCTX);

			// the API call would not take so long => thread safe
			lock (QtsHttpFileStation.LockingVar)
			{
				FSRequestList.Add(reqFS);
			}

			try
			{
				// the API call would not take too long
				res = await reqFS.Send();
				if (res == APIResult.Success)
				{
				}
				else
				{
					throw new QnException.QNAPIResultFailException();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				// Runs whether Send succeeded, failed or threw, so a finished upload does not stay
				// in the shared list.
				if (reqFS != null)
				{
					lock (QtsHttpFileStation.LockingVar)
					{
						foreach (FSRequest r in FSRequestList)
						{
							if (r == reqFS)
							{
								// Breaking right after Remove keeps the foreach from moving on
								// over the collection it just changed.
								FSRequestList.Remove(r);
								reqFS = null;
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Callback variant of the upload, with the same path split and parameters. It sets bAsync
		/// to true and makes its own token source, returns the FSRequest on Success and null
		/// otherwise, and leaves the request in FSRequestList.
		/// </summary>
		public async Task<IRequestBase> ChunkedUploadFile(
			string strUploadFilePath, 
			string strToFilePath,
			string strRenameOriDestFileName,
			string strUploadID,
			string strUploadTempPath,
			string strMT, 
			Stream streamUpload, 
			object lpData, 
			AsyncResponseCallback pfHttpFSCallback)
		{
			APIResult res = APIResult.Failure;
			if (false == HasLogin)
				return null;

			int nPosEnd = strToFilePath.LastIndexOf("/");
			string strDestFolder = strToFilePath.Substring(0, nPosEnd);
			string strDestFileNameOri = strToFilePath.Substring(nPosEnd+1, strToFilePath.Length - strDestFolder.Length - 1);

			RequestCTX reqCTX = new RequestCTX();

			reqCTX.bAsync = true;
			reqCTX.lOperation = QTSHTTPOperationFS.ChunkedUpload;
			reqCTX.lPortNum = ServerInfo.PortNumber;
			reqCTX.strHostName = ServerInfo.HostName;
			reqCTX.strUserName = ServerInfo.UserName;
			reqCTX.strPassword = ServerInfo.Password;
			reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
			reqCTX.strRequestAgentName = AgentName;
			reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
			reqCTX.cancellationToken = new CancellationTokenSource();

			reqCTX.RequestParam = new Dictionary<string, string>();
			reqCTX.RequestParam.Add("sid", Sid);
			reqCTX.RequestParam.Add("UploadFilePath", strUploadFilePath);
			reqCTX.RequestParam.Add("UploadDestFilePath", strToFilePath);
			reqCTX.RequestParam.Add("UploadDestFileName", strDestFileNameOri);
			reqCTX.RequestParam.Add("RenameDestFileName", strRenameOriDestFileName);
			reqCTX.RequestParam.Add("UploadID", strUploadID);
			reqCTX.RequestParam.Add("UploadTempPath", strUploadTempPath);
			reqCTX.RequestParam.Add("FileTime", strMT);
			reqCTX.RequestParam1 = new Dictionary<string, ulong>();
			reqCTX.RequestParam1.Add("overwrite", 1);
			reqCTX.UploadStream = streamUpload;
			reqCTX.objExtData = lpData;
			reqCTX.HttpFSSyncProgressCallback = null;
			reqCTX.HttpFSResponseCallback = pfHttpFSCallback;
			FSRequest reqFS = new FSRequest(reqCTX);

			// the API call would not take so long => thread safe
			lock (QtsHttpFileStation.LockingVar)
			{
				FSRequestList.Add(reqFS);
			}
			res = await reqFS.Send();
			if (res == APIResult.Success)
				return reqFS;
			else
				return null;
		}

		/// <summary>
		/// Sends only the upload ID and temp path. It follows the same contract as
		/// CreateChunkedUploadID: null when not logged in or on failure, and the FSRequest on
		/// Success.
		/// </summary>
		public async Task<IRequestBase> DeleteChunkedUploadFile(string strUploadID, string strUploadTempPath, object objExtData, AsyncResponseCallback pfHttpFSCallback)
		{
			APIResult res = APIResult.Failure;
			if (false == HasLogin)
				return null;

			RequestCTX reqCTX = new RequestCTX();

			reqCTX.bAsync = true;
			reqCTX.lOperation = QTSHTTPOperationFS.DeleteChunkedUploadFile;
			reqCTX.lPortNum = ServerInfo.PortNumber;
			reqCTX.strHostName = ServerInfo.HostName;
			reqCTX.strUserName = ServerInfo.UserName;
			reqCTX.strPassword = ServerInfo.Password;
			reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
			reqCTX.strRequestAgentName = AgentName;
			reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
			reqCTX.cancellationToken = new CancellationTokenSource();

			reqCTX.RequestParam = new Dictionary<string, string>();
			reqCTX.RequestParam.Add("sid", Sid);
			reqCTX.RequestParam.Add("UploadID", strUploadID);
			reqCTX.RequestParam.Add("UploadTempPath", strUploadTempPath);
			reqCTX.RequestParam1 = new Dictionary<string, ulong>();
			reqCTX.objExtData = objExtData;
			reqCTX.HttpFSSyncProgressCallback = null;
			reqCTX.HttpFSResponseCallback = pfHttpFSCallback;
			FSRequest reqFS = new FSRequest(reqCTX);

			// the API call would not take so long => thread safe
			lock (QtsHttpFileStation.LockingVar)
			{
				FSRequestList.Add(reqFS);
			}
			res = await reqFS.Send();
			if (res == APIResult.Success)
				return reqFS;
			else
				return null;
		}
	}
}
