/*
 * Sends a GET request to the NAS asking it to delete a chunked upload, then turns the JSON reply
 * into an `OperationResult` value or an exception. It reads the session, upload ID and temp path
 * from `RequestParam` and fills the URL templates of `HttpRequestWebFileManCGI`.
 */
using System;
using System.Text;
using System.IO;
using System.Net.Http;
using QtsHttp.Comm;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.Json.Parser;
using System.Threading.Tasks;
using QnException = QtsHttp.Comm.QnException;

namespace QtsHttp.FileStation.Request
{
	public partial class FSRequest : FSRequestBase
	{
		/// <summary>
		/// Network failures are reported only through `OperationResult`. A reply that was received
		/// but is unusable or reports an error is thrown as a `QnException` subtype instead.
		/// </summary>
		public async Task RequestDeleteChunkedUploadFile()
		{
			this.OperationResult = APIResult.Success;
			string strDeleteUrl = string.Empty;
			string strHostPort = string.Empty;
			string stringResult = string.Empty;
			string strSesion = string.Empty;
			string uploadid = string.Empty;
			string strUploadTempPath = string.Empty;

			// A missing key leaves the value as the empty string, so the URL still gets built,
			// just with an empty `sid`, `upload_id` or `upload_root_dir`.
			if (RequestParam.ContainsKey("sid"))
				strSesion = RequestParam["sid"];

			if (RequestParam.ContainsKey("UploadID"))
				uploadid = RequestParam["UploadID"];

			if (RequestParam.ContainsKey("UploadTempPath"))
				strUploadTempPath = RequestParam["UploadTempPath"];

			HttpRequestWebFileManCGI request = new HttpRequestWebFileManCGI();

			if (IsSecureConn)
			{
				strHostPort = request.HOSTNAME_PORT;
				strHostPort = String.Format(strHostPort, "https://", HostName, PortNum);
				strDeleteUrl = request.GET_DELETE_CHUNK_FILE;

				strDeleteUrl = String.Format(strDeleteUrl, strHostPort, request.FS_REQUEST_CGI, strSesion, uploadid, strUploadTempPath);
			}
			else
			{
				strHostPort = request.HOSTNAME_PORT;
				strHostPort = String.Format(strHostPort, "http://", HostName, PortNum);
				strDeleteUrl = request.GET_DELETE_CHUNK_FILE;

				strDeleteUrl = String.Format(strDeleteUrl, strHostPort, request.FS_REQUEST_CGI, strSesion, uploadid, strUploadTempPath);
			}

			// `ToString("N")` yields 32 hex digits with no hyphens, so every call sends a distinct
			// URL.
			strDeleteUrl = strDeleteUrl + "&" + Guid.NewGuid().ToString("N");
			Stream stream = await QtsWebSocket.SendHttpRequestAsync("GET", strDeleteUrl, "", null);
			// The outcome is read from `QtsWebSocket.RequestOperation` after the await, not from
			// the returned stream.
			OperationResult = QtsWebSocket.RequestOperation;

			// On a timeout, an abort or a failure, the method returns without reading the stream,
			// and `OperationResult` keeps that value.
			if (OperationResult == APIResult.FailureNetworkTimeout || OperationResult == APIResult.SuccessAbort
				|| OperationResult == APIResult.Failure)
			{
				return;
			}

			Stream content = stream;

			// Disposing the `StreamReader` also disposes the response stream.
			using (var reader = new StreamReader(content, Encoding.UTF8))
			{
				stringResult = await reader.ReadToEndAsync();
			}

			// Only `status` is read from the reply: 0 is success, 5 raises the file-not-exist
			// exception, and any other value or an unparsable body raises the generic failure.
			GetUploadIDResponse responseJson = JsonParser.Deserialize<GetUploadIDResponse>(stringResult);

			if (responseJson == null)
			{
				throw new QnException.QNAPIResultFailException();
			}

			if (responseJson.status == 0)
			{
				OperationResult = APIResult.Success;
			}
			else if (responseJson.status == 5)
			{
				throw new QnException.QNfileNotExistException();
			}
			else
			{
				throw new QnException.QNAPIResultFailException();
			}
		}
	}
}
