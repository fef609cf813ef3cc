/*
 * Resumes a chunked file upload to the FileStation CGI and deletes a chunked upload's server-side
 * state. UploadChunkedFileAsync reads its inputs from RequestParam and RequestParam1 and asks the
 * server how many bytes of the upload id it already holds. It then skips that many bytes of
 * UploadStream and posts the rest with the original offset. DeleteChunkedUploadFile sends a delete
 * request for the same upload id and temp path and reports through HttpFSResponseCallback. Both
 * copy QtsWebSocket.RequestOperation into OperationResult after each request and stop on timeout,
 * abort or failure.
 */
namespace QtsHttp.FileStation.Request
{
    using System = global::System;
	public partial class FSRequest : global::QtsHttp.FileStation.RequestBase.FSRequestBase
	{
		/// <summary>
		/// Transport failures end the method quietly, with OperationResult holding the reason,
		/// while bad server replies throw QNAPIResultFailException or
		/// QNfilePermissionDeniedException. FileTime must be present and parseable, because
		/// Convert.ToDateTime on the default empty string throws FormatException before any request
		/// is sent.
		/// </summary>
		public async global::System.Threading.Tasks.Task UploadChunkedFileAsync()
		{
			this.OperationResult = global::QtsHttp.Comm.APIResult.Success;
			global::System.String requestUrl = global::System.String.Empty;
			global::System.String hostUrl = global::System.String.Empty;
			global::System.String responseValue = global::System.String.Empty;
			global::System.String sid = global::System.String.Empty;
			global::System.String uploadFilePath = global::System.String.Empty;
			global::System.String uploadDestFilePath = global::System.String.Empty;
			global::System.String uploadDestFileName = global::System.String.Empty;
			global::System.String renameDestFileName = global::System.String.Empty;
			global::System.String uploadId = global::System.String.Empty;
			global::System.String uploadTempPath = global::System.String.Empty;
			global::System.String fileTime = global::System.String.Empty;
			// The overwrite flag comes from RequestParam1, whose values are numeric, unlike the
			// string-valued RequestParam.
			System.UInt64 overwrite = (System.UInt64)0;
			System.UInt64 uploadedSize = (System.UInt64)0;
			if (this.RequestParam.ContainsKey("sid")) sid = this.RequestParam["sid"];
			if (this.RequestParam.ContainsKey("UploadFilePath")) uploadFilePath = this.RequestParam["UploadFilePath"];
			if (this.RequestParam.ContainsKey("UploadDestFilePath")) uploadDestFilePath = this.RequestParam["UploadDestFilePath"];
			if (this.RequestParam.ContainsKey("UploadDestFileName")) uploadDestFileName = this.RequestParam["UploadDestFileName"];
			if (this.RequestParam.ContainsKey("RenameDestFileName")) renameDestFileName = this.RequestParam["RenameDestFileName"];
			if (this.RequestParam.ContainsKey("UploadID")) uploadId = this.RequestParam["UploadID"];
			if (this.RequestParam.ContainsKey("UploadTempPath")) uploadTempPath = this.RequestParam["UploadTempPath"];
			if (this.RequestParam.ContainsKey("FileTime")) fileTime = this.RequestParam["FileTime"];
			if (this.RequestParam1.ContainsKey("overwrite")) overwrite = this.RequestParam1["overwrite"];
			global::System.DateTime fileDateTime = global::System.Convert.ToDateTime(fileTime);
			System.IO.Stream uploadStream = this.UploadStream;
			// Captured before any bytes are read, so it is the full stream length that the
			// progress callback reports at the end. Reading Length needs a stream that supports
			// it.
			System.Int64 totalLength = this.UploadStream.Length;
			// Escaping turns separators such as "/" into %2F, so the path fits inside a single
			// query parameter of the CGI template.
			uploadDestFilePath = global::System.Uri.EscapeDataString(uploadDestFilePath);
			// A null temp path becomes empty rather than making EscapeDataString throw.
			uploadTempPath = global::System.Uri.EscapeDataString(uploadTempPath ?? "");
			global::QtsHttp.FileStation.WebFileManCGI.HttpRequestWebFileManCGI cgi = new global::QtsHttp.FileStation.WebFileManCGI.HttpRequestWebFileManCGI();
			global::System.Object[] formatArgs;
			// The two branches differ only in the scheme placed into HOSTNAME_PORT. The size
			// template takes five positional arguments in this order: host, CGI path, sid, upload
			// id and temp path.
			if (this.IsSecureConn)
			{
				hostUrl = cgi.HOSTNAME_PORT;
				formatArgs = new global::System.Object[]{(global::System.Object)"https://", this.HostName, (global::System.Object)this.PortNum};
				hostUrl = global::System.String.Format(hostUrl, formatArgs);
				requestUrl = cgi.GET_UPLOADED_CHUNK_FILE_SIZE;
				formatArgs = new global::System.Object[]{(global::System.Object)hostUrl, (global::System.Object)cgi.FS_REQUEST_CGI, (global::System.Object)sid, (global::System.Object)uploadId, (global::System.Object)uploadTempPath};
				requestUrl = global::System.String.Format(requestUrl, formatArgs);
			}
			else
			{
				hostUrl = cgi.HOSTNAME_PORT;
				formatArgs = new global::System.Object[]{(global::System.Object)"http://", this.HostName, (global::System.Object)this.PortNum};
				hostUrl = global::System.String.Format(hostUrl, formatArgs);
				requestUrl = cgi.GET_UPLOADED_CHUNK_FILE_SIZE;
				formatArgs = new global::System.Object[]{(global::System.Object)hostUrl, (global::System.Object)cgi.FS_REQUEST_CGI, (global::System.Object)sid, (global::System.Object)uploadId, (global::System.Object)uploadTempPath};
				requestUrl = global::System.String.Format(requestUrl, formatArgs);
			}
			// Appending a fresh 32-character hex GUID with no dashes makes every request URL
			// distinct.
			requestUrl += "&" + global::System.Guid.NewGuid().ToString("N");
			System.IO.Stream sizeResponse = await this.QtsWebSocket.SendHttpRequestAsync("GET", requestUrl, "", null);
			this.OperationResult = this.QtsWebSocket.RequestOperation;
			// On these results the method returns without throwing, so callers must check
			// OperationResult.
			if (this.OperationResult == global::QtsHttp.Comm.APIResult.FailureNetworkTimeout || this.OperationResult == global::QtsHttp.Comm.APIResult.SuccessAbort || this.OperationResult == global::QtsHttp.Comm.APIResult.Failure)
			{
				return;
			}
			using (System.IO.StreamReader sizeReader = new global::System.IO.StreamReader(sizeResponse, global::System.Text.Encoding.UTF8))
			{
				responseValue = await sizeReader.ReadToEndAsync();
			}
			// A null parse result or a non-zero status throws. With status 0, the size the server
			// reports becomes the resume offset.
			global::QtsHttp.FileStation.JsonResponse.ChunkUploadFileSizeResponse sizeInfo = global::QtsHttp.Json.Parser.JsonParser.Deserialize<global::QtsHttp.FileStation.JsonResponse.ChunkUploadFileSizeResponse>(responseValue);
			if (sizeInfo == null) throw new global::QtsHttp.Comm.QnException.QNAPIResultFailException();
			if (sizeInfo.status == 0)
			{
				uploadedSize = global::System.Convert.ToUInt64(sizeInfo.size);
				this.OperationResult = global::QtsHttp.Comm.APIResult.Success;
			}
			else
			{
				throw new global::QtsHttp.Comm.QnException.QNAPIResultFailException();
			}
			if (this.OperationResult != global::QtsHttp.Comm.APIResult.Success) return;
			// The server receives the file time as a Unix timestamp, not as the original date
			// string.
			System.Double unixFileTime = this.ConvertToUnixTimestamp(fileDateTime);
			// A non-empty RenameDestFileName selects the conflict-name template, which takes
			// eleven arguments with the escaped rename name placed just before the temp path.
			// Otherwise the plain template takes ten.
			if (!global::System.String.IsNullOrEmpty(renameDestFileName) && renameDestFileName.Length > 0)
			{
				renameDestFileName = global::System.Uri.EscapeDataString(renameDestFileName);
				if (this.IsSecureConn)
				{
					hostUrl = cgi.HOSTNAME_PORT;
					formatArgs = new global::System.Object[]{(global::System.Object)"https://", this.HostName, (global::System.Object)this.PortNum};
					hostUrl = global::System.String.Format(hostUrl, formatArgs);
					requestUrl = cgi.POST_UPLOAD_CHUNK_FILE_WITH_CONFLICT_NAME;
					// uploadedSize is the offset the server already holds and uploadStream.Length
					// is the whole file size, not the remaining byte count.
					formatArgs = new global::System.Object[]{(global::System.Object)hostUrl, (global::System.Object)cgi.FS_REQUEST_CGI, (global::System.Object)sid, (global::System.Object)uploadId, (global::System.Object)unixFileTime, (global::System.Object)uploadedSize, (global::System.Object)uploadStream.Length, (global::System.Object)uploadDestFilePath, (global::System.Object)overwrite, (global::System.Object)renameDestFileName, (global::System.Object)uploadTempPath};
					requestUrl = global::System.String.Format(requestUrl, formatArgs);
				}
				else
				{
					hostUrl = cgi.HOSTNAME_PORT;
					formatArgs = new global::System.Object[]{(global::System.Object)"http://", this.HostName, (global::System.Object)this.PortNum};
					hostUrl = global::System.String.Format(hostUrl, formatArgs);
					requestUrl = cgi.POST_UPLOAD_CHUNK_FILE_WITH_CONFLICT_NAME;
					formatArgs = new global::System.Object[]{(global::System.Object)hostUrl, (global::System.Object)cgi.FS_REQUEST_CGI, (global::System.Object)sid, (global::System.Object)uploadId, (global::System.Object)unixFileTime, (global::System.Object)uploadedSize, (global::System.Object)uploadStream.Length, (global::System.Object)uploadDestFilePath, (global::System.Object)overwrite, (global::System.Object)renameDestFileName, (global::System.Object)uploadTempPath};
					requestUrl = global::System.String.Format(requestUrl, formatArgs);
				}
			}
			else
			{
				if (this.IsSecureConn)
				{
					hostUrl = cgi.HOSTNAME_PORT;
					formatArgs = new global::System.Object[]{(global::System.Object)"https://", this.HostName, (global::System.Object)this.PortNum};
					hostUrl = global::System.String.Format(hostUrl, formatArgs);
					requestUrl = cgi.POST_UPLOAD_CHUNK_FILE;
					formatArgs = new global::System.Object[]{(global::System.Object)hostUrl, (global::System.Object)cgi.FS_REQUEST_CGI, (global::System.Object)sid, (global::System.Object)uploadId, (global::System.Object)unixFileTime, (global::System.Object)uploadedSize, (global::System.Object)uploadStream.Length, (global::System.Object)uploadDestFilePath, (global::System.Object)overwrite, (global::System.Object)uploadTempPath};
					requestUrl = global::System.String.Format(requestUrl, formatArgs);
				}
				else
				{
					hostUrl = cgi.HOSTNAME_PORT;
					formatArgs = new global::System.Object[]{(global::System.Object)"http://", this.HostName, (global::System.Object)this.PortNum};
					hostUrl = global::System.String.Format(hostUrl, formatArgs);
					requestUrl = cgi.POST_UPLOAD_CHUNK_FILE;
					formatArgs = new global::System.Object[]{(global::System.Object)hostUrl, (global::System.Object)cgi.FS_REQUEST_CGI, (global::System.Object)sid, (global::System.Object)uploadId, (global::System.Object)unixFileTime, (global::System.Object)uploadedSize, (global::System.Object)uploadStream.Length, (global::System.Object)uploadDestFilePath, (global::System.Object)overwrite, (global::System.Object)uploadTempPath};
					requestUrl = global::System.String.Format(requestUrl, formatArgs);
				}
			}
			System.Int32 readBytes = 0;
			System.Byte[] buffer = new System.Byte[4096];
			if (uploadStream == null)
			{
				throw new global::QtsHttp.Comm.QnException.QNAPIResultFailException();
			}
			// The offset is kept here because the skip loop below counts uploadedSize down to
			// zero.
			System.UInt64 requestOffset = uploadedSize;
			// The bytes the server already holds are read and discarded, which leaves the stream
			// positioned at the first unsent byte. For example, 10000 already uploaded bytes are
			// consumed as reads of at most 4096, 4096 and 1808 bytes. Reads land in buffer, and
			// skipBuffer only supplies the chunk limit.
			if (uploadedSize != (System.UInt64)0)
			{
				System.Int32 readSize = 0;
				System.Byte[] skipBuffer = new System.Byte[4096];
				do
				{
					// The Int32 cast happens only when the remainder is 4096 or less, so it cannot
					// overflow.
					if (uploadedSize > (System.UInt64)skipBuffer.Length) readSize = skipBuffer.Length; else readSize = (System.Int32)uploadedSize;
					readBytes = await uploadStream.ReadAsync(buffer, 0, readSize);
					// A zero-byte read means the local stream is shorter than what the server
					// reports, so the upload is abandoned rather than looping forever.
					if (readBytes == 0) throw new global::QtsHttp.Comm.QnException.QNAPIResultFailException();
					uploadedSize -= (System.UInt64)readBytes;
				}
				while (uploadedSize != (System.UInt64)0);
				skipBuffer = null;
			}
			// The POST carries the already-advanced stream, the local file path and the original
			// offset.
			System.IO.Stream uploadResponse = await this.QtsWebSocket.SendHttpRequestForUploadAsync("POST", requestUrl, uploadStream, uploadFilePath, requestOffset, null);
			this.OperationResult = this.QtsWebSocket.RequestOperation;
			if (this.OperationResult == global::QtsHttp.Comm.APIResult.FailureNetworkTimeout || this.OperationResult == global::QtsHttp.Comm.APIResult.SuccessAbort || this.OperationResult == global::QtsHttp.Comm.APIResult.Failure)
			{
				return;
			}
			using (System.IO.StreamReader uploadReader = new global::System.IO.StreamReader(uploadResponse, global::System.Text.Encoding.UTF8))
			{
				responseValue = await uploadReader.ReadToEndAsync();
			}
			uploadResponse.Dispose();
			global::QtsHttp.FileStation.JsonResponse.UploadFileResponse uploadResult = global::QtsHttp.Json.Parser.JsonParser.Deserialize<global::QtsHttp.FileStation.JsonResponse.UploadFileResponse>(responseValue);
			// Status 4 maps to a permission-denied exception. Any other non-OK status, or an
			// unparseable reply, maps to the generic failure exception.
			if (uploadResult == null || uploadResult.status != global::QtsHttp.FileStation.WebFileManDataStructure.QTypeDef.Q_OK)
			{
				if (uploadResult != null && uploadResult.status == 4) throw new global::QtsHttp.Comm.QnException.QNfilePermissionDeniedException();
				throw new global::QtsHttp.Comm.QnException.QNAPIResultFailException();
			}
			// The whole file length is reported, not the bytes sent by this call. The callback
			// must be assigned, since Invoke is called on it directly.
			this.HttpFSSyncProgressBytesCallback.Invoke(this, totalLength);
		}

		/// <summary>
		/// Being async void, this method cannot be awaited and its exceptions cannot be caught by
		/// the caller. Completion is signalled only through HttpFSResponseCallback, which each path
		/// through the response handler invokes once.
		/// </summary>
		public async void DeleteChunkedUploadFile()
		{
			this.OperationResult = global::QtsHttp.Comm.APIResult.Success;
			global::System.String requestUrl = global::System.String.Empty;
			global::System.String hostUrl = global::System.String.Empty;
			global::System.String responseValue = global::System.String.Empty;
			global::System.String sid = global::System.String.Empty;
			global::System.String uploadTempPath = global::System.String.Empty;
			global::System.String uploadId = global::System.String.Empty;
			// A single context object is captured by the callback and filled in on whichever path
			// finishes.
			global::QtsHttp.FileStaion.ResponseCTX responseCTX = new global::QtsHttp.FileStaion.ResponseCTX();
			if (this.RequestParam.ContainsKey("sid")) sid = this.RequestParam["sid"];
			if (this.RequestParam.ContainsKey("UploadID")) uploadId = this.RequestParam["UploadID"];
			if (this.RequestParam.ContainsKey("UploadTempPath")) uploadTempPath = this.RequestParam["UploadTempPath"];
			global::QtsHttp.FileStation.WebFileManCGI.HttpRequestWebFileManCGI cgi = new global::QtsHttp.FileStation.WebFileManCGI.HttpRequestWebFileManCGI();
			global::System.Object[] formatArgs;
			if (this.IsSecureConn)
			{
				hostUrl = cgi.HOSTNAME_PORT;
				formatArgs = new global::System.Object[]{(System.Object)"https://", this.HostName, (System.Object)this.PortNum};
				hostUrl = global::System.String.Format(hostUrl, formatArgs);
				requestUrl = cgi.GET_DELETE_CHUNK_FILE;
				formatArgs = new global::System.Object[]{(System.Object)hostUrl, (System.Object)cgi.FS_REQUEST_CGI, (System.Object)sid, (System.Object)uploadId, (System.Object)uploadTempPath};
				requestUrl = global::System.String.Format(requestUrl, formatArgs);
			}
			else
			{
				hostUrl = cgi.HOSTNAME_PORT;
				formatArgs = new global::System.Object[]{(System.Object)"http://", this.HostName, (System.Object)this.PortNum};
				hostUrl = global::System.String.Format(hostUrl, formatArgs);
				requestUrl = cgi.GET_DELETE_CHUNK_FILE;
				formatArgs = new global::System.Object[]{(System.Object)hostUrl, (System.Object)cgi.FS_REQUEST_CGI, (System.Object)sid, (System.Object)uploadId, (System.Object)uploadTempPath};
				requestUrl = global::System.String.Format(requestUrl, formatArgs);
			}
			requestUrl += "&" + global::System.Guid.NewGuid().ToString("N");
			// The outcome is handled inside the send callback, and the stream returned by the
			// await is not used.
			await this.QtsWebSocket.SendHttpRequestAsync("GET", requestUrl, "", new global::QtsHttp.TransBridge.HttpSocketComponent.SendRequestCallBack(async (sender, returenResponse) =>
			{
				this.OperationResult = this.QtsWebSocket.RequestOperation;
				// Transport failures still fire HttpFSResponseCallback, so listeners are notified
				// on failure as well as on success.
				if (this.OperationResult == global::QtsHttp.Comm.APIResult.FailureNetworkTimeout || this.OperationResult == global::QtsHttp.Comm.APIResult.SuccessAbort || this.OperationResult == global::QtsHttp.Comm.APIResult.Failure)
				{
					responseCTX.lResult = this.OperationResult;
					responseCTX.eAPIType = global::QtsHttp.FileStaion.APIType.DeleteChunkedUploadFile;
					responseCTX.lpData = this.ExtData;
					responseCTX.fsRequest = this;
					this.HttpFSResponseCallback.Invoke(responseCTX);
					return;
				}
				using (System.IO.StreamReader reader = new global::System.IO.StreamReader(returenResponse, global::System.Text.Encoding.UTF8))
				{
					responseValue = await reader.ReadToEndAsync();
				}
				returenResponse.Dispose();
				// The reply is parsed with the upload-id response shape. Status 0 is success, 5
				// maps to FailureFileNotExist, and anything else, including a null parse, maps to
				// Failure.
				global::QtsHttp.FileStation.JsonResponse.GetUploadIDResponse result = global::QtsHttp.Json.Parser.JsonParser.Deserialize<global::QtsHttp.FileStation.JsonResponse.GetUploadIDResponse>(responseValue);
				if (result == null)
				{
					this.OperationResult = global::QtsHttp.Comm.APIResult.Failure;
				}
				else if (result.status == 0)
				{
					// On success the upload_id from the reply is stored in ChunkUploadID.
					this.ChunkUploadID = result.upload_id;
					this.OperationResult = global::QtsHttp.Comm.APIResult.Success;
				}
				else if (result.status == 5)
				{
					this.OperationResult = global::QtsHttp.Comm.APIResult.FailureFileNotExist;
				}
				else
				{
					this.OperationResult = global::QtsHttp.Comm.APIResult.Failure;
				}
				responseCTX.lResult = this.OperationResult;
				responseCTX.eAPIType = global::QtsHttp.FileStaion.APIType.DeleteChunkedUploadFile;
				responseCTX.lpData = this.ExtData;
				responseCTX.fsRequest = this;
				this.HttpFSResponseCallback.Invoke(responseCTX);
			}));
		}
	}
}
