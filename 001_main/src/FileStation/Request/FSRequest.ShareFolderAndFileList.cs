/*
 * Builds GET requests to the NAS file-manager CGI, sends them through QtsWebSocket and turns the
 * JSON replies into FileEntry objects appended to vFileList. GetFileList and
 * RequestShareFolderList are async void. Their outcome reaches the caller only through
 * HttpFSResponseCallback, with a ResponseCTX that carries the result, the API type, ExtData and
 * this request object. GetShareFolderList returns a Task and reports instead through
 * OperationResult and exceptions. The three methods share OperationResult and vFileList on the
 * instance. Nothing here clears vFileList, so repeated calls on one instance accumulate entries.
 */
namespace QtsHttp.FileStation.Request
{
    using QtsHttp.Comm;
    using QtsHttp.FileStaion;
    using QtsHttp.FileStationNasSystem.RequestCTX;
    using QtsHttp.FileStation.JsonResponse;
    using QtsHttp.FileStation.RequestBase;
    using QtsHttp.FileStation.WebFileManCGI;
    using QtsHttp.Json.Parser;
    using global::System;
    using global::System.IO;
    using global::System.Text;
    using global::System.Threading.Tasks;

    public partial class FSRequest : FSRequestBase
    {
        /*----  Public  -------------------------------------------------------*/

        public async void GetFileList()
        {
            // Only a starting value. The callback below overwrites it with the transport status
            // from QtsWebSocket before any parsing happens.
            this.OperationResult = APIResult.Success;

            string responseValue = string.Empty;
            string folderPath = string.Empty;

            ResponseCTX responseCTX = new ResponseCTX();

            string sidValue = string.Empty;
            string SortDir = string.Empty;
            string SortField = string.Empty;
            string pathName = string.Empty;
            ulong  startIndex = 0;
            ulong  limit = 0;
            ulong  lPathType = 0;
            ulong  lPathFlags = 0;

            // A missing string parameter stays empty and is still formatted into the URL, so an
            // absent sid yields a request with an empty session value rather than an error.
            if (this.RequestParam.ContainsKey("sid"))
            {
                sidValue = this.RequestParam["sid"];
            }
            if (this.RequestParam.ContainsKey("folderpath"))
            {
                folderPath = this.RequestParam["folderpath"];
            }
            if (this.RequestParam.ContainsKey("SortDir"))
            {
                SortDir = this.RequestParam["SortDir"];
            }
            if (this.RequestParam.ContainsKey("SortField"))
            {
                SortField = this.RequestParam["SortField"];
            }
            if (this.RequestParam.ContainsKey("pathName"))
            {
                pathName = this.RequestParam["pathName"];
            }
            // Numeric parameters come from RequestParam1 as ulong values. A missing key leaves the
            // value at 0, so without "limit" the request asks for a limit of 0.
            if (this.RequestParam1.ContainsKey("startIndex"))
            {
                startIndex = this.RequestParam1["startIndex"];
            }
            if (this.RequestParam1.ContainsKey("limit"))
            {
                limit = this.RequestParam1["limit"];
            }
            if (this.RequestParam1.ContainsKey("PathType"))
            {
                lPathType = this.RequestParam1["PathType"];
            }
            if (this.RequestParam1.ContainsKey("PathInfoFlags"))
            {
                lPathFlags = this.RequestParam1["PathInfoFlags"];
            }

            // Request GetFileList
            {
                // Supplies the URL templates. HOSTNAME_PORT is filled with scheme, host and port.
                // POST_GET_FILE_LIST is then filled with that base, the CGI name, sid, folder
                // path, sort direction, limit, sort field and start index, in exactly that
                // argument order.
                HttpRequestWebFileManCGI httpReqData = new HttpRequestWebFileManCGI();

                String urlHostNamePort;
                String strRequestUrl;

                if (this.IsSecureConn == true)
                {
                    urlHostNamePort = httpReqData.HOSTNAME_PORT;
                    urlHostNamePort = String.Format(urlHostNamePort, "https://", this.HostName, this.PortNum);

                    strRequestUrl = httpReqData.POST_GET_FILE_LIST;
                    strRequestUrl = String.Format(
                        strRequestUrl,
                        urlHostNamePort,
                        httpReqData.FS_REQUEST_CGI,
                        sidValue,
                        Uri.EscapeDataString(folderPath),
                        SortDir,
                        limit,
                        SortField,
                        startIndex);
                }
                else
                {
                    urlHostNamePort = httpReqData.HOSTNAME_PORT;
                    urlHostNamePort = string.Format(urlHostNamePort, "http://", this.HostName, this.PortNum);

                    strRequestUrl = httpReqData.POST_GET_FILE_LIST;
                    strRequestUrl = string.Format(
                        strRequestUrl,
                        urlHostNamePort,
                        httpReqData.FS_REQUEST_CGI,
                        sidValue,
                        Uri.EscapeDataString(folderPath),
                        SortDir,
                        limit,
                        SortField,
                        startIndex);
                }

                // Appends a fresh GUID in "N" format (32 hex digits, no hyphens) as an extra query
                // item, so two requests for the same folder never produce the same URL.
                strRequestUrl += "&" + Guid.NewGuid().ToString("N");

                // Because the method is async void, its caller cannot await completion. The lambda
                // runs when the response arrives, receives the response stream, and ends every
                // path through HttpFSResponseCallback or a silent return.
                await this.QtsWebSocket.SendHttpRequestAsync("GET", strRequestUrl, "", async (sender, returenResponse) =>
                {
                    // Transport status is taken from the shared QtsWebSocket object rather than
                    // from the stream, so it must be read before anything else in the callback.
                    this.OperationResult = this.QtsWebSocket.RequestOperation;

                    // On timeout, abort or failure the body is not read. A callback is raised only
                    // when lOperation is GetFileList or GetFileListCount. With any other
                    // lOperation the method ends without notifying anyone.
                    if ((this.OperationResult == APIResult.FailureNetworkTimeout)
                        || (this.OperationResult == APIResult.SuccessAbort)
                        || (this.OperationResult == APIResult.Failure))
                    {
                        if (this.lOperation == QTSHTTPOperationFS.GetFileList)
                        {
                            responseCTX.lResult = this.OperationResult;
                            responseCTX.eAPIType = APIType.GetFileList;
                            responseCTX.lpData = this.ExtData;
                            responseCTX.fsRequest = this;

                            this.HttpFSResponseCallback(responseCTX);
                        }
                        else if (this.lOperation == QTSHTTPOperationFS.GetFileListCount)
                        {
                            responseCTX.lResult = this.OperationResult;
                            responseCTX.eAPIType = APIType.GetFileListCount;
                            responseCTX.lpData = this.ExtData;
                            responseCTX.fsRequest = this;

                            this.HttpFSResponseCallback(responseCTX);
                        }

                        return;
                    }

                    // Reads the whole body as UTF-8 text before parsing; the reader is disposed
                    // together with the response stream.
                    using (StreamReader myStreamReader = new StreamReader(returenResponse, Encoding.UTF8))
                    {
                        responseValue = await myStreamReader.ReadToEndAsync();
                    }

                    // A null result means the text could not be deserialized into
                    // GetFileListResponse, which is reported as a plain Failure.
                    GetFileListResponse jsonObject = JsonParser.Deserialize<GetFileListResponse>(responseValue);

                    if (jsonObject == null)
                    {
                        this.OperationResult = APIResult.Failure;
                    }
                    else
                    {
                        // Server status 4 maps to FailureFilePermissionDenied and adds no entries.
                        // Every other status value takes the success path.
                        if (jsonObject.status == 4)
                        {
                            this.OperationResult = APIResult.FailureFilePermissionDenied;
                        }
                        else
                        {
                            // FileCount takes the server's total rather than the number of items
                            // in this reply, so with paging (startIndex, limit) it can exceed the
                            // entries added here.
                            this.FileCount = jsonObject.total;

                            foreach (DataItems dataitem in jsonObject.datas)
                            {
                                // One FileEntry per returned item. Only isfolder equal to 1 marks
                                // a directory; 0 or any other value marks a file.
                                QtsHttp.FileStaion.FileEntry fileEntryObj = new QtsHttp.FileStaion.FileEntry();

                                fileEntryObj.FileName = dataitem.filename;
                                if (dataitem.isfolder == 1)
                                {
                                    fileEntryObj.IsDir = true;
                                }
                                else
                                {
                                    fileEntryObj.IsDir = false;
                                }
                                fileEntryObj.FileSize = Convert.ToInt64(dataitem.filesize);
                                // FilePath is the requested folder as given (unescaped), not a
                                // per-item path. The item's location is FilePath combined with
                                // FileName.
                                fileEntryObj.FilePath = folderPath;

                                this.vFileList.Add(fileEntryObj);
                            }

                            this.OperationResult  = APIResult.Success;
                        }

                    }

                    // The callback reuses the same ResponseCTX. lResult is Failure,
                    // FailureFilePermissionDenied or Success, depending on the parse outcome
                    // above.
                    if (this.lOperation == QTSHTTPOperationFS.GetFileList)
                    {
                        responseCTX.lResult = this.OperationResult;
                        responseCTX.eAPIType = APIType.GetFileList;
                        responseCTX.lpData = this.ExtData;
                        responseCTX.fsRequest = this;

                        this.HttpFSResponseCallback(responseCTX);
                    }
                    else if (this.lOperation == QTSHTTPOperationFS.GetFileListCount)
                    {
                        responseCTX.lResult = this.OperationResult;
                        responseCTX.eAPIType = APIType.GetFileListCount;
                        responseCTX.lpData = this.ExtData;
                        responseCTX.fsRequest = this;

                        this.HttpFSResponseCallback(responseCTX);
                    }
                });
            }
        }

        /// <summary>
        /// Callback-based share-folder listing. It reports through HttpFSResponseCallback with
        /// APIType.GetShareFolderList whatever lOperation holds, so every completed request
        /// produces exactly one callback.
        /// </summary>
        public async void RequestShareFolderList()
        {
            this.OperationResult = APIResult.Success;

            string strSID = string.Empty;
            string strShareFolderPath = string.Empty;
            string strComputerName = string.Empty;
            string strRequestUrl = string.Empty;
            string urlHostNamePort = string.Empty;
            string responseValue = string.Empty;

            ResponseCTX responseCTX = new ResponseCTX();

            if (this.RequestParam.ContainsKey("sid"))
            {
                strSID = this.RequestParam["sid"];
            }
            if (this.RequestParam.ContainsKey("sharefolderpath"))
            {
                strShareFolderPath = this.RequestParam["sharefolderpath"];
            }
            if (this.RequestParam.ContainsKey("computername"))
            {
                strComputerName = this.RequestParam["computername"];
            }
            // The computer name and share path are escaped up front, so the values formatted below
            // are already URL-safe; for example "My PC" becomes "My%20PC".
            strComputerName = Uri.EscapeDataString(strComputerName);
            strShareFolderPath = Uri.EscapeDataString(strShareFolderPath);

            // Request GetShareFolderList
            {
                HttpRequestWebFileManCGI httpReqData = new HttpRequestWebFileManCGI();

                if (this.IsSecureConn == true)
                {
                    urlHostNamePort = httpReqData.HOSTNAME_PORT;
                    urlHostNamePort = String.Format(urlHostNamePort, "https://", this.HostName, this.PortNum);

                    // POST_GET_FOLDER_LIST takes five arguments in order: URL base, CGI name, sid,
                    // share folder path and computer name. Again only the scheme differs between
                    // the branches.
                    strRequestUrl = httpReqData.POST_GET_FOLDER_LIST;
                    strRequestUrl = String.Format(
                        strRequestUrl,
                        urlHostNamePort,
                        httpReqData.FS_REQUEST_CGI,
                        strSID,
                        strShareFolderPath,
                        strComputerName);
                }
                else
                {
                    urlHostNamePort = httpReqData.HOSTNAME_PORT;
                    urlHostNamePort = String.Format(urlHostNamePort, "http://", this.HostName, this.PortNum);

                    strRequestUrl = httpReqData.POST_GET_FOLDER_LIST;
                    strRequestUrl = String.Format(
                        strRequestUrl,
                        urlHostNamePort,
                        httpReqData.FS_REQUEST_CGI,
                        strSID,
                        strShareFolderPath,
                        strComputerName);
                }

                // Same GUID suffix as in GetFileList, making each request URL unique.
                strRequestUrl += "&" + Guid.NewGuid().ToString("N");

                await this.QtsWebSocket.SendHttpRequestAsync("GET", strRequestUrl, "", async (sender, returenResponse) =>
                {
                    this.OperationResult = this.QtsWebSocket.RequestOperation;

                    if ((this.OperationResult == APIResult.FailureNetworkTimeout)
                        || (this.OperationResult == APIResult.SuccessAbort)
                        || (this.OperationResult == APIResult.Failure))
                    {
                        // Transport failures are reported immediately, with the failure code and
                        // without reading the body.
                        responseCTX.lResult = this.OperationResult;
                        responseCTX.eAPIType = APIType.GetShareFolderList;
                        responseCTX.lpData = this.ExtData;
                        responseCTX.fsRequest = this;

                        this.HttpFSResponseCallback(responseCTX);
                        return;
                    }

                    using (StreamReader myStreamReader = new StreamReader(returenResponse, Encoding.UTF8))
                    {
                        responseValue = await myStreamReader.ReadToEndAsync();
                    }

                    // The body is wrapped under a "datas" key so it deserializes into
                    // ShareFolderResponse, whose datas is iterated as a collection. A reply
                    // "[{...},{...}]" becomes "{\"datas\":[{...},{...}]}".
                    responseValue = "{\"datas\":" + responseValue + "}";
                    ShareFolderResponse getShareFolderJsonObj = JsonParser.Deserialize<ShareFolderResponse>(responseValue);
                    if (getShareFolderJsonObj == null)
                    {
                        this.OperationResult = APIResult.Failure;
                    }
                    else
                    {
                        // Status 4 maps to FailureFilePermissionDenied and adds nothing to
                        // vFileList.
                        if (getShareFolderJsonObj.status == 4)
                        {
                            this.OperationResult = APIResult.FailureFilePermissionDenied;
                        }
                        else
                        {
                            foreach (ShareFolderInfo dataitem in getShareFolderJsonObj.datas)
                            {
                                QtsHttp.FileStaion.FileEntry fileEntryObj = new QtsHttp.FileStaion.FileEntry();

                                // The display name comes from text. iconCls must equal "folder"
                                // exactly, since the comparison is ordinal and case-sensitive; any
                                // other value marks a file. FilePath and FileSize are left unset
                                // for these entries.
                                fileEntryObj.FileName = dataitem.text;
                                if (dataitem.iconCls == "folder")
                                {
                                    fileEntryObj.IsDir = true;
                                }
                                else
                                {
                                    fileEntryObj.IsDir = false;
                                }

                                this.vFileList.Add(fileEntryObj);
                            }

                            this.OperationResult  = APIResult.Success;
                        }
                    }

                    // Single completion callback for every outcome that got past the transport
                    // check.
                    responseCTX.lResult = this.OperationResult;
                    responseCTX.eAPIType = APIType.GetShareFolderList;
                    responseCTX.lpData = this.ExtData;
                    responseCTX.fsRequest = this;

                    this.HttpFSResponseCallback(responseCTX);
                });
            }
        }

        /// <summary>
        /// Awaitable variant of RequestShareFolderList. It never calls HttpFSResponseCallback, so
        /// after awaiting, the caller must read OperationResult and vFileList and must be ready to
        /// catch the exceptions thrown below.
        /// </summary>
        public async Task GetShareFolderList()
        {
            this.OperationResult = APIResult.Success;

            string strSID = string.Empty;
            string strShareFolderPath = string.Empty;
            string strComputerName = string.Empty;
            string responseValue = string.Empty;

            string MSG_JSONTYPE;
            string urlHostNamePort;
            string strRequestUrl;

            if (this.RequestParam.ContainsKey("sid"))
            {
                strSID = this.RequestParam["sid"];
            }
            if (this.RequestParam.ContainsKey("sharefolderpath"))
            {
                strShareFolderPath = this.RequestParam["sharefolderpath"];
            }
            if (this.RequestParam.ContainsKey("computername"))
            {
                strComputerName = this.RequestParam["computername"];
            }
            // Escaped before formatting, the same way as in RequestShareFolderList.
            strComputerName = Uri.EscapeDataString(strComputerName);
            strShareFolderPath = Uri.EscapeDataString(strShareFolderPath);

            // Request GetShareFolderList
            {
                HttpRequestWebFileManCGI httpReqData = new HttpRequestWebFileManCGI();

                if (this.IsSecureConn == true)
                {
                    urlHostNamePort = httpReqData.HOSTNAME_PORT;
                    urlHostNamePort = String.Format(urlHostNamePort, "https://", this.HostName, this.PortNum);

                    strRequestUrl = httpReqData.POST_GET_FOLDER_LIST;
                    strRequestUrl = String.Format(
                        strRequestUrl,
                        urlHostNamePort,
                        httpReqData.FS_REQUEST_CGI,
                        strSID,
                        strShareFolderPath,
                        strComputerName);
                }
                else
                {
                    urlHostNamePort = httpReqData.HOSTNAME_PORT;
                    urlHostNamePort = String.Format(urlHostNamePort, "http://", this.HostName, this.PortNum);

                    strRequestUrl = httpReqData.POST_GET_FOLDER_LIST;
                    strRequestUrl = String.Format(
                        strRequestUrl,
                        urlHostNamePort,
                        httpReqData.FS_REQUEST_CGI,
                        strSID,
                        strShareFolderPath,
                        strComputerName);
                }

                // Same GUID suffix, giving each request a unique URL.
                strRequestUrl += "&" + Guid.NewGuid().ToString("N");

                // No callback is passed. The awaited return value is the response stream, read
                // directly below.
                var returenResponse = await this.QtsWebSocket.SendHttpRequestAsync("GET", strRequestUrl, "", null);

                this.OperationResult = this.QtsWebSocket.RequestOperation;

                // Transport failures return without an exception, leaving the failure code in
                // OperationResult. A caller that only catches exceptions would see this as a
                // normal completion with nothing added to vFileList.
                if ((this.OperationResult == APIResult.FailureNetworkTimeout)
                    || (this.OperationResult == APIResult.SuccessAbort)
                    || (this.OperationResult == APIResult.Failure))
                {
                    return;
                }

                using (StreamReader myStreamReader = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    responseValue = await myStreamReader.ReadToEndAsync();
                }

                // Same "datas" wrapping as in RequestShareFolderList, so both methods deserialize
                // the same ShareFolderResponse shape.
                MSG_JSONTYPE = "{\"datas\":" + responseValue + "}";
                ShareFolderResponse getShareFolderJsonObj = JsonParser.Deserialize<ShareFolderResponse>(MSG_JSONTYPE);

                // Parse failure and status 4 throw instead of setting OperationResult, which keeps
                // the transport value it was given above.
                if (getShareFolderJsonObj == null)
                {
                    throw new QtsHttp.Comm.QnException.QNAPIResultFailException();
                }
                else
                {
                    if (getShareFolderJsonObj.status == 4)
                    {
                        throw new QtsHttp.Comm.QnException.QNfilePermissionDeniedException();
                    }
                    else
                    {
                        // Each item becomes a FileEntry using the same text and iconCls rules as
                        // the callback version. Entries are appended to any already in vFileList.
                        foreach (ShareFolderInfo dataitem in getShareFolderJsonObj.datas)
                        {
                            QtsHttp.FileStaion.FileEntry fileEntryObj = new QtsHttp.FileStaion.FileEntry();

                            fileEntryObj.FileName = dataitem.text;
                            if (dataitem.iconCls == "folder")
                            {
                                fileEntryObj.IsDir = true;
                            }
                            else
                            {
                                fileEntryObj.IsDir = false;
                            }

                            this.vFileList.Add(fileEntryObj);
                        }

                        // Set only after every item has been appended. A parse failure or status 4
                        // throws before this line, so it is never reached in those cases.
                        this.OperationResult = APIResult.Success;
                    }

                }
            }
        }
    }
}
