/*
 * Builds and sends file-rename and file-download HTTP requests to a file-management CGI endpoint,
 * in a callback style and an awaitable style. Every method reads its inputs from RequestParam (and
 * the download offset from RequestParam1), builds a scheme/host/port prefix chosen by
 * IsSecureConn, appends a fresh GUID to the URL, and sends through the shared QtsWebSocket. The
 * transport outcome is read back from QtsWebSocket.RequestOperation into OperationResult before
 * any response body is touched. The callback methods report through HttpFSResponseCallback with a
 * ResponseCTX. The awaitable methods leave OperationResult and DownloadStream on the instance, and
 * the rename version throws on server error codes.
 */
using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.Json.Parser;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace QtsHttp.FileStation.Request
{
	public partial class FSRequest : FSRequestBase
	{
		/// <summary>
		/// Rename in callback style: because it returns void, callers cannot await it, and
		/// completion is signalled only through HttpFSResponseCallback with APIType.Rename.
		/// </summary>
		private async void SendRenameFileRequestAsync()
		{
			// OperationResult starts at Success and is overwritten once the transport reports back
			// inside the delegate.
			this.OperationResult = APIResult.Success;
			string empty = string.Empty;
			string strHostAndPort = string.Empty;
			string empty3 = string.Empty;
			string sid = string.Empty;
			string text = string.Empty;
			string renameFileName = string.Empty;
			string strNewFileName = string.Empty;
			string responseValue = string.Empty;
			ResponseCTX responseCTX = new ResponseCTX();
			// A missing key leaves its value as the empty string, which is still escaped and
			// formatted into the request.
			if (base.RequestParam.ContainsKey("sid"))
			{
				sid = base.RequestParam["sid"].ToString();
			}
			if (base.RequestParam.ContainsKey("folderpath"))
			{
				text = base.RequestParam["folderpath"].ToString();
			}
			if (base.RequestParam.ContainsKey("filename"))
			{
				renameFileName = base.RequestParam["filename"].ToString();
			}
			if (base.RequestParam.ContainsKey("newfilename"))
			{
				strNewFileName = base.RequestParam["newfilename"].ToString();
			}
			HttpRequestWebFileManCGI httpRequestWebFileManCGI = new HttpRequestWebFileManCGI();
			// Both branches are identical except for the scheme: HOSTNAME_PORT is filled with
			// scheme, host and port, then POST_RENAME_PATH is filled with that prefix, the CGI
			// name and the sid.
			if (base.IsSecureConn)
			{
				strHostAndPort = httpRequestWebFileManCGI.HOSTNAME_PORT;
				strHostAndPort = string.Format(strHostAndPort, new object[]
				{
					"https://",
					base.HostName,
					base.PortNum
				});
				empty = httpRequestWebFileManCGI.POST_RENAME_PATH;
				empty = string.Format(empty, new object[]
				{
					strHostAndPort,
					httpRequestWebFileManCGI.FS_REQUEST_CGI,
					sid
				});
			}
			else
			{
				strHostAndPort = httpRequestWebFileManCGI.HOSTNAME_PORT;
				strHostAndPort = string.Format(strHostAndPort, new object[]
				{
					"http://",
					base.HostName,
					base.PortNum
				});
				empty = httpRequestWebFileManCGI.POST_RENAME_PATH;
				empty = string.Format(empty, new object[]
				{
					strHostAndPort,
					httpRequestWebFileManCGI.FS_REQUEST_CGI,
					sid
				});
			}
			// Each value is escaped on its own before going into RENAME_DATA, so characters such
			// as & or = in a name cannot split the form body; for example "a&b.txt" becomes
			// "a%26b.txt".
			text = Uri.EscapeDataString(text);
			renameFileName = Uri.EscapeDataString(renameFileName);
			strNewFileName = Uri.EscapeDataString(strNewFileName);
			empty3 = httpRequestWebFileManCGI.RENAME_DATA;
			empty3 = string.Format(empty3, new object[]
			{
				text,
				renameFileName,
				strNewFileName
			});
			// Guid "N" format gives 32 hex digits without hyphens, so every request URL ends in a
			// distinct token.
			empty = empty + "&" + Guid.NewGuid().ToString("N");

			// The formatted RENAME_DATA string is sent as the POST body; the delegate runs when
			// the transport finishes.
			await base.QtsWebSocket.SendHttpRequestAsync("POST", empty, empty3, async delegate(object sender, Stream returenResponse)
			{
				this.OperationResult = base.QtsWebSocket.RequestOperation;
				// On timeout, abort or failure the body is never read, and the transport result
				// goes straight to the callback.
				if (this.OperationResult == APIResult.FailureNetworkTimeout || this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure)
				{
					responseCTX.lResult = this.OperationResult;
					responseCTX.eAPIType = APIType.Rename;
					responseCTX.lpData = base.ExtData;
					responseCTX.fsRequest = this;
					base.HttpFSResponseCallback(responseCTX);
				}
				else
				{
					// The whole response is read as UTF-8, and the reader is disposed in finally
					// even if reading throws.
					StreamReader streamReader = new StreamReader(returenResponse, Encoding.UTF8);
					try
					{
						responseValue = await streamReader.ReadToEndAsync();
					}
					finally
					{
						if (streamReader != null)
						{
							streamReader.Dispose();
						}
					}

					// Status mapping: Q_OK gives Success, 2 gives FailureParameterInvalid, 4 gives
					// FailureFilePermissionDenied, and a null parse result or any other status
					// gives Failure; for example status 4 reports FailureFilePermissionDenied.
					RenameFileResponse renameFileResponse = JsonParser.Deserialize<RenameFileResponse>(responseValue);
					if (renameFileResponse == null || renameFileResponse.status != QTypeDef.Q_OK)
					{
						if (renameFileResponse != null && renameFileResponse.status == 2) this.OperationResult = APIResult.FailureParameterInvalid;
						else if (renameFileResponse != null && renameFileResponse.status == 4) this.OperationResult = APIResult.FailureFilePermissionDenied;
						else this.OperationResult = APIResult.Failure;
					}
					else this.OperationResult = APIResult.Success;
					// Filled the same way as the transport-failure branch, so the callback
					// receives APIType.Rename and the caller's ExtData on either path.
					responseCTX.lResult = this.OperationResult;
					responseCTX.eAPIType = APIType.Rename;
					responseCTX.lpData = base.ExtData;
					responseCTX.fsRequest = this;
					base.HttpFSResponseCallback(responseCTX);
				}
			});
		}

		/// <summary>
		/// Awaitable rename with the same URL and body building; transport failures return quietly
		/// with OperationResult set, while server error codes surface as exceptions.
		/// </summary>
		private async Task SendRenameFileRequest()
		{
			this.OperationResult = APIResult.Success;
			string empty = string.Empty;
			string strHostAndPort = string.Empty;
			string text = string.Empty;
			string sid = string.Empty;
			string renameFolderPath = string.Empty;
			string empty3 = string.Empty;
			string strNewFileName = string.Empty;
			string responseValue = string.Empty;
			if (base.RequestParam.ContainsKey("sid"))
			{
				sid = base.RequestParam["sid"].ToString();
			}
			if (base.RequestParam.ContainsKey("folderpath"))
			{
				renameFolderPath = base.RequestParam["folderpath"].ToString();
			}
			if (base.RequestParam.ContainsKey("filename"))
			{
				empty3 = base.RequestParam["filename"].ToString();
			}
			if (base.RequestParam.ContainsKey("newfilename"))
			{
				strNewFileName = base.RequestParam["newfilename"].ToString();
			}
			HttpRequestWebFileManCGI httpRequestWebFileManCGI = new HttpRequestWebFileManCGI();
			if (base.IsSecureConn)
			{
				strHostAndPort = httpRequestWebFileManCGI.HOSTNAME_PORT;
				strHostAndPort = string.Format(strHostAndPort, new object[]
				{
					"https://",
					base.HostName,
					base.PortNum
				});
				empty = httpRequestWebFileManCGI.POST_RENAME_PATH;
				empty = string.Format(empty, new object[]
				{
					strHostAndPort,
					httpRequestWebFileManCGI.FS_REQUEST_CGI,
					sid
				});
			}
			else
			{
				strHostAndPort = httpRequestWebFileManCGI.HOSTNAME_PORT;
				strHostAndPort = string.Format(strHostAndPort, new object[]
				{
					"http://",
					base.HostName,
					base.PortNum
				});
				empty = httpRequestWebFileManCGI.POST_RENAME_PATH;
				empty = string.Format(empty, new object[]
				{
					strHostAndPort,
					httpRequestWebFileManCGI.FS_REQUEST_CGI,
					sid
				});
			}
			renameFolderPath = Uri.EscapeDataString(renameFolderPath);
			empty3 = Uri.EscapeDataString(empty3);
			strNewFileName = Uri.EscapeDataString(strNewFileName);
			text = httpRequestWebFileManCGI.RENAME_DATA;
			text = string.Format(text, new object[]
			{
				renameFolderPath,
				empty3,
				strNewFileName
			});
			empty = empty + "&" + Guid.NewGuid().ToString("N");
			// A null callback makes the response stream come back as the awaited result instead.
			Stream returenResponse = await base.QtsWebSocket.SendHttpRequestAsync("POST", empty, text, null);

			this.OperationResult = base.QtsWebSocket.RequestOperation;
			// This path does not throw, so callers must check OperationResult after awaiting.
			if (this.OperationResult == APIResult.FailureNetworkTimeout || this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure)
			{
				return;
			}

			StreamReader streamReader = new StreamReader(returenResponse, Encoding.UTF8);
			try
			{
				responseValue = await streamReader.ReadToEndAsync();
			}
			finally
			{
				if (streamReader != null)
				{
					streamReader.Dispose();
				}
			}

			RenameFileResponse renameFileResponse = JsonParser.Deserialize<RenameFileResponse>(responseValue);
			// Status 2 throws QNparameterInvalidException, 4 throws
			// QNfilePermissionDeniedException, and any other non-OK status or unparseable body
			// throws QNAPIResultFailException; OperationResult keeps the transport value in those
			// cases.
			if (renameFileResponse == null || renameFileResponse.status != QTypeDef.Q_OK)
			{
				if (renameFileResponse != null && renameFileResponse.status == 2) throw new QNparameterInvalidException();
				if (renameFileResponse != null && renameFileResponse.status == 4) throw new QNfilePermissionDeniedException();
				throw new QNAPIResultFailException();
			}
			this.OperationResult = APIResult.Success;
		}

		/// <summary>
		/// Download in callback style: the whole response is buffered into memory before the
		/// callback fires with APIType.DownloadFile.
		/// </summary>
		public async void SendAsyncRequestToDownload()
		{
			this.OperationResult = APIResult.Success;
			string empty = string.Empty;
			string strHostAndPort = string.Empty;
			string empty3 = string.Empty;
			string sid = string.Empty;
			string destfilepath = string.Empty;
			string destfilename = string.Empty;
			string destfilepathplusname = string.Empty;
			string downloadData = string.Empty;
			string escapedFileName = string.Empty;
			ulong downloadOffset = 0UL;
			ResponseCTX responseCTX = new ResponseCTX();
			if (base.RequestParam.ContainsKey("sid")) sid = base.RequestParam["sid"].ToString();
			if (base.RequestParam.ContainsKey("downloadfilepath")) destfilepath = base.RequestParam["downloadfilepath"].ToString();
			if (base.RequestParam.ContainsKey("downloadfilename")) destfilename = base.RequestParam["downloadfilename"].ToString();
			if (base.RequestParam.ContainsKey("destfilepathplusname")) destfilepathplusname = base.RequestParam["destfilepathplusname"].ToString();
			// The unboxing cast needs the stored value to be exactly a ulong; any other boxed type
			// throws InvalidCastException.
			if (base.RequestParam1.ContainsKey("downloadOffset")) downloadOffset = (ulong)base.RequestParam1["downloadOffset"];
			HttpRequestWebFileManCGI httpRequestWebFileManCGI = new HttpRequestWebFileManCGI();
			destfilepath = Uri.EscapeDataString(destfilepath);
			escapedFileName = Uri.EscapeDataString(destfilename);
			// An offset of 0 selects DOWNLOAD_FILE with sid, path and name; a nonzero offset such
			// as 1048576 selects DOWNLOAD_OFFSET_FILE with the offset as a fourth argument.
			if (downloadOffset == 0UL)
			{
				downloadData = httpRequestWebFileManCGI.DOWNLOAD_FILE;
				downloadData = string.Format(downloadData, new object[]
				{
					sid,
					destfilepath,
					escapedFileName
				});
			}
			else
			{
				downloadData = httpRequestWebFileManCGI.DOWNLOAD_OFFSET_FILE;
				downloadData = string.Format(downloadData, new object[]
				{
					sid,
					destfilepath,
					escapedFileName,
					downloadOffset
				});
			}
			if (base.IsSecureConn)
			{
				strHostAndPort = httpRequestWebFileManCGI.HOSTNAME_PORT;
				strHostAndPort = string.Format(strHostAndPort, new object[]
				{
					"https://",
					base.HostName,
					base.PortNum
				});
				empty = httpRequestWebFileManCGI.POST_DOWNLOAD_FILE1;
				empty = string.Format(empty, new object[]
				{
					strHostAndPort,
					httpRequestWebFileManCGI.FS_REQUEST_CGI,
					sid
				});
				// The download query is joined to the formatted POST_DOWNLOAD_FILE1 path with &,
				// then the GUID token is added after it.
				empty = empty + "&" + downloadData;
			}
			else
			{
				strHostAndPort = httpRequestWebFileManCGI.HOSTNAME_PORT;
				strHostAndPort = string.Format(strHostAndPort, new object[]
				{
					"http://",
					base.HostName,
					base.PortNum
				});
				empty = httpRequestWebFileManCGI.POST_DOWNLOAD_FILE1;
				// Formatting with an empty argument array leaves plain text unchanged but
				// collapses doubled braces, and throws FormatException if the CGI name contains a
				// placeholder.
				string path = string.Format(httpRequestWebFileManCGI.FS_REQUEST_CGI, new object[0]);
				empty = string.Format(empty, new object[]
				{
					strHostAndPort,
					path,
					sid
				});
				empty = empty + "&" + downloadData;
			}
			empty = empty + "&" + Guid.NewGuid().ToString("N");

			await base.QtsWebSocket.SendHttpRequestForDownloadAsync("GET", empty, "", async delegate(object sender, Stream returenResponse)
			{
				// If the response is null, the buffer stays empty; the response is disposed in
				// finally even when copying fails.
				MemoryStream downloadStream = new MemoryStream();
				try
				{
					if (returenResponse != null) await returenResponse.CopyToAsync(downloadStream);
				}
				finally
				{
					if (returenResponse != null)
					{
						returenResponse.Dispose();
					}
				}
				// Only an exact Success counts; timeout, abort and every other value collapse to
				// Failure here, unlike the rename callback, which passes them through.
				if (base.QtsWebSocket.RequestOperation == APIResult.Success)
				{
					this.OperationResult = APIResult.Success;
					// The buffer is rewound so whoever reads DownloadStream starts at the first
					// byte.
					downloadStream.Position = 0;
					base.DownloadStream = downloadStream;
					// Progress jumps straight to 100, and the byte total is the buffered length; a
					// 2048-byte file reports 2048.
					responseCTX.nProgress = 100;
					responseCTX.lTotalBytesTransferred = downloadStream.Length;
				}
				else
				{
					this.OperationResult = APIResult.Failure;
				}
				responseCTX.lResult = this.OperationResult;
				responseCTX.eAPIType = APIType.DownloadFile;
				responseCTX.lpData = base.ExtData;
				responseCTX.fsRequest = this;
				base.HttpFSResponseCallback(responseCTX);
			});
		}

		/// <summary>
		/// Awaitable download: the URL is the host prefix, "/", the CGI name and the download query
		/// joined directly, so any separator before the query has to come from the DOWNLOAD_FILE or
		/// DOWNLOAD_OFFSET_FILE text.
		/// </summary>
		public async Task SendRequestToDownload()
		{
			this.OperationResult = APIResult.Success;
			string empty = string.Empty;
			string strHostAndPort = string.Empty;
			string empty3 = string.Empty;
			string sid = string.Empty;
			string destfilepath = string.Empty;
			string destfilename = string.Empty;
			string destfilepathplusname = string.Empty;
			string downloadData = string.Empty;
			string escapedFileName = string.Empty;
			ulong downloadOffset = 0UL;
			if (base.RequestParam.ContainsKey("sid")) sid = base.RequestParam["sid"].ToString();
			if (base.RequestParam.ContainsKey("downloadfilepath")) destfilepath = base.RequestParam["downloadfilepath"].ToString();
			if (base.RequestParam.ContainsKey("downloadfilename")) destfilename = base.RequestParam["downloadfilename"].ToString();
			if (base.RequestParam.ContainsKey("destfilepathplusname")) destfilepathplusname = base.RequestParam["destfilepathplusname"].ToString();
			if (base.RequestParam1.ContainsKey("downloadOffset")) downloadOffset = (ulong)base.RequestParam1["downloadOffset"];
			HttpRequestWebFileManCGI httpRequestWebFileManCGI = new HttpRequestWebFileManCGI();
			destfilepath = Uri.EscapeDataString(destfilepath);
			escapedFileName = Uri.EscapeDataString(destfilename);
			if (downloadOffset == 0UL)
			{
				downloadData = httpRequestWebFileManCGI.DOWNLOAD_FILE;
				downloadData = string.Format(downloadData, new object[]
				{
					sid,
					destfilepath,
					escapedFileName
				});
			}
			else
			{
				downloadData = httpRequestWebFileManCGI.DOWNLOAD_OFFSET_FILE;
				downloadData = string.Format(downloadData, new object[]
				{
					sid,
					destfilepath,
					escapedFileName,
					downloadOffset
				});
			}
			if (base.IsSecureConn)
			{
				strHostAndPort = httpRequestWebFileManCGI.HOSTNAME_PORT;
				strHostAndPort = string.Format(strHostAndPort, new object[]
				{
					"https://",
					base.HostName,
					base.PortNum
				});
				empty = string.Concat(strHostAndPort, "/", httpRequestWebFileManCGI.FS_REQUEST_CGI, downloadData);
			}
			else
			{
				strHostAndPort = httpRequestWebFileManCGI.HOSTNAME_PORT;
				strHostAndPort = string.Format(strHostAndPort, new object[]
				{
					"http://",
					base.HostName,
					base.PortNum
				});
				empty = string.Concat(strHostAndPort, "/", httpRequestWebFileManCGI.FS_REQUEST_CGI, downloadData);
			}
			empty = empty + "&" + Guid.NewGuid().ToString("N");

			// A GET with an empty body and no callback returns the response stream directly.
			Stream returenResponse = await base.QtsWebSocket.SendHttpRequestAsync("GET", empty, "", null);
			this.OperationResult = base.QtsWebSocket.RequestOperation;
			// On transport failure, DownloadStream is left untouched and the progress callback is
			// not invoked.
			if (this.OperationResult == APIResult.FailureNetworkTimeout || this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure)
			{
				return;
			}
			// The response stream is handed over as-is rather than copied into memory as in the
			// callback version.
			base.DownloadStream = returenResponse;
			// The synchronous progress callback, when set, is invoked once with 100 and the
			// caller's ExtData.
			if (base.HttpFSSyncProgressCallback != null) base.HttpFSSyncProgressCallback(base.ExtData, 100);
		}
	}
}
