/*
 * Builds File Station CGI URLs for listing a folder and for fetching one file's status, sends them
 * as HTTP GETs through QtsWebSocket, parses the JSON reply and appends the results to vFileList or
 * vFileStatusList. Each method reads strings from RequestParam and numbers from RequestParam1,
 * picks the scheme from IsSecureConn, fills the host template and then the endpoint template, and
 * adds a random GUID segment. RequestFileList and RequestFileStatus await the reply and throw when
 * parsing yields nothing, while RequestGetFileStatus reports every outcome through
 * HttpFSResponseCallback. OperationResult is shared: it starts as Success, takes the transport
 * outcome and is set to Success again after parsing.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using QtsHttp;
using QtsHttp.Json;
using QtsHttp.Json.Parser;
using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.FileStaion;
using QtsHttp.TransBridge;


namespace QtsHttp.FileStation.Request
{
    public partial class FSRequest : RequestBase.FSRequestBase
    {
        #region private Method
        /// <summary>
        /// Fetches one page of a folder's entries and records the server's total count in
        /// FileCount; callers learn about transport failures only by checking OperationResult
        /// afterwards.
        /// </summary>
        private async Task RequestFileList()
        {
            this.OperationResult = APIResult.Success;
            string FilelIstURL = string.Empty, filelisthttpURL = string.Empty;
            string responseValue = string.Empty, sid = string.Empty, folderpath = string.Empty;
            string sortDir = string.Empty, sortField = string.Empty;
            string filter_path_type = string.Empty;
            // Missing paging keys leave start and limit at zero, and those zeros are formatted
            // into the URL as they are.
            ulong start = 0;
            ulong limit = 0;
            ulong pathtype = 0;
            ulong pathflags = 0;
            if (RequestParam.ContainsKey("sid")) sid = (string)RequestParam["sid"];
            if (RequestParam.ContainsKey("folderpath")) folderpath = (string)RequestParam["folderpath"];
            if (RequestParam.ContainsKey("SortDir")) sortDir = (string)RequestParam["SortDir"];
            if (RequestParam.ContainsKey("SortField")) sortField = (string)RequestParam["SortField"];
            if (RequestParam.ContainsKey("pathName")) filter_path_type = (string)RequestParam["pathName"];
            // The unboxing casts need each RequestParam1 value to be a boxed ulong; a boxed int or
            // long here throws InvalidCastException.
            if (RequestParam1.ContainsKey("startIndex")) start = (ulong)RequestParam1["startIndex"];
            if (RequestParam1.ContainsKey("limit")) limit = (ulong)RequestParam1["limit"];
            if (RequestParam1.ContainsKey("PathType")) pathtype = (ulong)RequestParam1["PathType"];
            if (RequestParam1.ContainsKey("PathInfoFlags")) pathflags = (ulong)RequestParam1["PathInfoFlags"];


            HttpRequestWebFileManCGI fsWebFileManCGI = new HttpRequestWebFileManCGI();
            // The two branches differ only in the scheme string passed into HOSTNAME_PORT.
            if (IsSecureConn)
            {
                filelisthttpURL = fsWebFileManCGI.HOSTNAME_PORT;
                filelisthttpURL = string.Format(filelisthttpURL, "https://", HostName, PortNum);
                FilelIstURL = fsWebFileManCGI.POST_GET_FILE_LIST;
                // The argument order must match the placeholders in POST_GET_FILE_LIST. Only
                // folderpath is escaped, so "/Public/a b" becomes "%2FPublic%2Fa%20b", while sid,
                // sortDir and sortField go in raw.
                FilelIstURL = string.Format(FilelIstURL, filelisthttpURL, fsWebFileManCGI.FS_REQUEST_CGI, sid, Uri.EscapeDataString(folderpath), sortDir, limit, sortField, start);
            }
            else
            {
                filelisthttpURL = fsWebFileManCGI.HOSTNAME_PORT;
                filelisthttpURL = string.Format(filelisthttpURL, "http://", HostName, PortNum);
                FilelIstURL = fsWebFileManCGI.POST_GET_FILE_LIST;
                FilelIstURL = string.Format(FilelIstURL, filelisthttpURL, fsWebFileManCGI.FS_REQUEST_CGI, sid, Uri.EscapeDataString(folderpath), sortDir, limit, sortField, start);
            };

            Stream returenResponse = null;
            // The "N" format gives 32 hex digits with no hyphens, appended after '&' as a bare
            // segment, so every request URL is distinct.
            FilelIstURL = FilelIstURL + '&' + Guid.NewGuid().ToString("N");
            returenResponse = await QtsWebSocket.SendHttpRequestAsync("GET", FilelIstURL);

            // The transport outcome is read from QtsWebSocket.RequestOperation after the await,
            // not from the returned stream.
            this.OperationResult = QtsWebSocket.RequestOperation;
            // On timeout, abort or failure the method returns early, leaving vFileList and
            // FileCount unchanged.
            if (this.OperationResult == APIResult.FailureNetworkTimeout || this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure)
            {
                return;
            }

            using (var reader = new StreamReader(returenResponse, Encoding.UTF8))
            {
                responseValue = await reader.ReadToEndAsync();
            }
            returenResponse.Dispose();

            // A null result from deserialization becomes QNAPIResultFailException.
            GetFileListResponse GetFileListJsonResp = JsonParser.Deserialize<GetFileListResponse>(responseValue);
            if (GetFileListJsonResp == null)
            {
                throw new QNAPIResultFailException();
            }
            // Status 4 is the only status value checked here; any other value falls through to the
            // item loop.
            if (GetFileListJsonResp.status == 4) throw new QNfilePermissionDeniedException();

            // The total is the server's count, which can be larger than the number of entries in
            // this page when limit is smaller.
            this.FileCount = GetFileListJsonResp.total;

            // A null datas makes the foreach throw NullReferenceException.
            foreach (DataItems getFileItem in GetFileListJsonResp.datas)
            {
                FileEntry fileItem = new FileEntry();
                fileItem.FileName = getFileItem.filename;
                // Only isfolder equal to 1 marks a directory; any other value counts as a file.
                if (getFileItem.isfolder == 1)
                    fileItem.IsDir = true;
                else
                    fileItem.IsDir = false;
                // Convert.ToInt64 throws if filesize cannot be converted to a 64-bit integer,
                // which stops the loop part way through.
                fileItem.FileSize = Convert.ToInt64(getFileItem.filesize);
                // FilePath is the requested folder, not a path that includes the entry's own name.
                fileItem.FilePath = folderpath;
                // The list is appended to and never cleared here, so repeated calls on the same
                // instance add up entries.
                this.vFileList.Add(fileItem);
            }
            this.OperationResult = APIResult.Success;
        }

        /// <summary>
        /// Callback-driven version of RequestFileStatus; being async void, callers cannot await it,
        /// and its completion shows only through HttpFSResponseCallback.
        /// </summary>
        private async void RequestGetFileStatus()
        {
            this.OperationResult = APIResult.Success;
            string FileStatusURL = string.Empty, filestatushttpURL = string.Empty;
            string responseValue = string.Empty, sid = string.Empty;
            string folderPath = string.Empty, filename = string.Empty;
            // One ResponseCTX is captured by the callback and filled only once, on whichever path
            // the callback ends.
            ResponseCTX responseCTX = new ResponseCTX();

            if (RequestParam.ContainsKey("sid")) sid = (string)RequestParam["sid"];
            if (RequestParam.ContainsKey("folderpath")) folderPath = (string)RequestParam["folderpath"];
            if (RequestParam.ContainsKey("filename")) filename = (string)RequestParam["filename"];

            HttpRequestWebFileManCGI fsWebFileManCGI = new HttpRequestWebFileManCGI();
            if (IsSecureConn)
            {
                filestatushttpURL = fsWebFileManCGI.HOSTNAME_PORT;
                filestatushttpURL = string.Format(filestatushttpURL, "https://", HostName, PortNum);
                FileStatusURL = fsWebFileManCGI.POST_GET_FILE_STATE;
                FileStatusURL = string.Format(FileStatusURL, filestatushttpURL, fsWebFileManCGI.FS_REQUEST_CGI, sid, Uri.EscapeDataString(folderPath), Uri.EscapeDataString(filename));
            }
            else
            {
                filestatushttpURL = fsWebFileManCGI.HOSTNAME_PORT;
                filestatushttpURL = string.Format(filestatushttpURL, "http://", HostName, PortNum);
                FileStatusURL = fsWebFileManCGI.POST_GET_FILE_STATE;
                FileStatusURL = string.Format(FileStatusURL, filestatushttpURL, fsWebFileManCGI.FS_REQUEST_CGI, sid, Uri.EscapeDataString(folderPath), Uri.EscapeDataString(filename));
            };

            FileStatusURL = FileStatusURL + '&' + Guid.NewGuid().ToString("N");
            // The lambda receives the response stream; every result path inside it ends by
            // invoking HttpFSResponseCallback.
            await QtsWebSocket.SendHttpRequestAsync("GET", FileStatusURL, "", new HttpSocketComponent.SendRequestCallBack(async (sender, returenResponse) =>
            {
                // Unlike the awaited methods, a transport failure here is still reported to the
                // callback with APIType.GetFileStatus and ExtData.
                this.OperationResult = QtsWebSocket.RequestOperation;
                if (this.OperationResult == APIResult.FailureNetworkTimeout || this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure)
                {
                    responseCTX.lResult = this.OperationResult;
                    responseCTX.eAPIType = APIType.GetFileStatus;
                    responseCTX.lpData = this.ExtData;
                    responseCTX.fsRequest = this;
                    HttpFSResponseCallback.Invoke(responseCTX);
                    return;
                }

                // The try covers reading, parsing and the per-item conversions, so any exception
                // becomes Failure and the callback still fires.
                try
                {
                using (var reader = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    responseValue = await reader.ReadToEndAsync();
                }
                returenResponse.Dispose();

                GetFileStatusResponse GetFileStatusJsonResp = JsonParser.Deserialize<GetFileStatusResponse>(responseValue);
                // A null parse result sets Failure instead of throwing, which differs from
                // RequestFileStatus.
                if (GetFileStatusJsonResp == null)
                {
                    this.OperationResult = APIResult.Failure;
                }
                else
                {
                    foreach (DataItems getFileItem in GetFileStatusJsonResp.datas)
                    {
                        FileStatus fileItem = new FileStatus();
                        fileItem.FileName = getFileItem.filename;
                        if (getFileItem.isfolder == 1)
                            fileItem.IsDir = true;
                        else
                            fileItem.IsDir = false;
                        fileItem.FileSize = Convert.ToInt64(getFileItem.filesize);
                        fileItem.FilePath = folderPath;
                        // Only isCommpressed equal to 1 marks the entry as compressed.
                        if (getFileItem.isCommpressed == 1)
                        {
                            fileItem.IsCompressed = true;
                        }
                        else
                        {
                            fileItem.IsCompressed = false;
                        }
                        // privilege, group, owner and mt are copied unchanged, with no parsing or
                        // checking.
                        fileItem.FolderPermission = getFileItem.privilege;
                        fileItem.Group = getFileItem.group;
                        fileItem.Owner = getFileItem.owner;
                        fileItem.MT = getFileItem.mt;

                        this.vFileStatusList.Add(fileItem);
                    }
                    this.OperationResult = APIResult.Success;
                }
                }
                catch (Exception)
                {
                    this.OperationResult = APIResult.Failure;
                }
                // Reached after both success and caught failure, so the callback receives whatever
                // OperationResult holds at this point.
                responseCTX.lResult = this.OperationResult;
                responseCTX.eAPIType = APIType.GetFileStatus;
                responseCTX.lpData = this.ExtData;
                responseCTX.fsRequest = this;
                HttpFSResponseCallback.Invoke(responseCTX);
            }));
        }

        /// <summary>
        /// Awaitable status lookup for one file: transport failures show only in OperationResult,
        /// and a null parse result surfaces as an exception.
        /// </summary>
        private async Task RequestFileStatus()
        {
            this.OperationResult = APIResult.Success;
            string FileStatusURL = string.Empty, responseValue = string.Empty;
            string sid = string.Empty;
            string folderpath = string.Empty;
            string filename = string.Empty;
            string filestatushttpURL = string.Empty;

            if (RequestParam.ContainsKey("sid")) sid = (string)RequestParam["sid"];
            if (RequestParam.ContainsKey("folderpath")) folderpath = (string)RequestParam["folderpath"];
            if (RequestParam.ContainsKey("filename")) filename = (string)RequestParam["filename"];

            HttpRequestWebFileManCGI fsWebFileManCGI = new HttpRequestWebFileManCGI();
            if (IsSecureConn)
            {
                filestatushttpURL = fsWebFileManCGI.HOSTNAME_PORT;
                filestatushttpURL = string.Format(filestatushttpURL, "https://", HostName, PortNum);
                FileStatusURL = fsWebFileManCGI.POST_GET_FILE_STATE;
                // Both folderpath and filename are escaped, so a name such as "a&b.txt" cannot
                // split the query string.
                FileStatusURL = string.Format(FileStatusURL, filestatushttpURL, fsWebFileManCGI.FS_REQUEST_CGI, sid, Uri.EscapeDataString(folderpath), Uri.EscapeDataString(filename));
            }
            else
            {
                filestatushttpURL = fsWebFileManCGI.HOSTNAME_PORT;
                filestatushttpURL = string.Format(filestatushttpURL, "http://", HostName, PortNum);
                FileStatusURL = fsWebFileManCGI.POST_GET_FILE_STATE;
                FileStatusURL = string.Format(FileStatusURL, filestatushttpURL, fsWebFileManCGI.FS_REQUEST_CGI, sid, Uri.EscapeDataString(folderpath), Uri.EscapeDataString(filename));
            };

            Stream returenResponse = null;
            FileStatusURL = FileStatusURL + '&' + Guid.NewGuid().ToString("N");
            returenResponse = await QtsWebSocket.SendHttpRequestAsync("GET", FileStatusURL);

            this.OperationResult = QtsWebSocket.RequestOperation;
            // An early return leaves vFileStatusList untouched.
            if (this.OperationResult == APIResult.FailureNetworkTimeout || this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure)
            {
                return;
            }

            using (var reader = new StreamReader(returenResponse, Encoding.UTF8))
            {
                responseValue = await reader.ReadToEndAsync();
            }
            returenResponse.Dispose();

            GetFileStatusResponse GetFileStatusJsonResp = JsonParser.Deserialize<GetFileStatusResponse>(responseValue);
            if (GetFileStatusJsonResp == null)
            {
                // The exception leaves OperationResult as the transport's success value.
                throw new QNAPIResultFailException();
            }

            foreach (DataItems getFileItem in GetFileStatusJsonResp.datas)
            {
                FileStatus fileItem = new FileStatus();
                fileItem.FileName = getFileItem.filename;
                if (getFileItem.isfolder == 1)
                    fileItem.IsDir = true;
                else
                    fileItem.IsDir = false;
                fileItem.FileSize = Convert.ToInt64(getFileItem.filesize);
                fileItem.FilePath = folderpath;
                // Same mapping as the callback version: 1 means compressed, any other value means
                // not compressed.
                if (getFileItem.isCommpressed == 1)
                {
                    fileItem.IsCompressed = true;
                }
                else
                {
                    fileItem.IsCompressed = false;
                }
                fileItem.FolderPermission = getFileItem.privilege;
                fileItem.Group = getFileItem.group;
                fileItem.Owner = getFileItem.owner;
                fileItem.MT = getFileItem.mt;

                this.vFileStatusList.Add(fileItem);
            }
            // Reset to Success only after every entry was converted and added; an exception in the
            // loop skips this line.
            this.OperationResult = APIResult.Success;
        }

        #endregion
    }
}
