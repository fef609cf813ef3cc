/*
 * Builds File Station CGI GET URLs to create a folder or run a keyword search, sends them through
 * QtsWebSocket, and turns the JSON reply into an APIResult. For a search it also turns the reply
 * into FileEntry items appended to vFileList. Each method reads string parameters from
 * RequestParam and numeric ones from RequestParam1. It picks http or https from IsSecureConn,
 * formats host and port with HOSTNAME_PORT, fills the endpoint template and appends a random GUID
 * suffix. CreateFolder and SearchFileByCallback report through HttpFSResponseCallback with a
 * ResponseCTX, while RequestSearchFile is awaited and leaves its results in OperationResult,
 * FileCount and vFileList.
 */
using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.Json.Parser;
using System;
using System.Text;
using System.Threading.Tasks;
using QtsHttp.FileStation.JsonResponse;
using System.IO;

namespace QtsHttp.FileStation.Request
{
    /// <summary>
    /// http 請求基類
    /// </summary>
    public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// 函數 CreateFolder 功能  創建資料夾
        /// </summary>
        public async void CreateFolder()
        {
            // Reset before the request; the response handler overwrites it first with the
            // transport status and then with the parsed server status.
            OperationResult = APIResult.Success;
            //請求的HTTP 請求體和頭部信息
            var url = string.Empty;
            var HostNamePort = string.Empty;
            var responseValue = string.Empty;
            string sid = string.Empty;
            string parentFolderPath = string.Empty;
            string createFolderName = string.Empty;
            string computer = string.Empty;
            // Captured by the response lambda and filled once, either on the transport-failure
            // exit or at the end, so each completed request hands one context to the callback.
            var responseCTX = new ResponseCTX();

            // A missing key leaves the empty-string default, and every value is placed into the
            // URL as given, with no encoding in this method.
            if (RequestParam.ContainsKey("sid"))
                sid = RequestParam["sid"];
            if (RequestParam.ContainsKey("parentfolderpath"))
                parentFolderPath = RequestParam["parentfolderpath"];
            if (RequestParam.ContainsKey("createfoldername"))
                createFolderName = RequestParam["createfoldername"];
            if (RequestParam.ContainsKey("computername"))
                computer = RequestParam["computername"];

            // Supplies the format templates; by string.Format position, index 0 is host and port,
            // 1 the CGI path, 2 sid, 3 the new folder name, 4 the parent path and 5 the computer
            // name.
            var fileoperHttpReq = new HttpRequestWebFileManCGI();
            // Only the scheme differs between the branches; the endpoint formatting is the same in
            // both.
            if (IsSecureConn)
            {
                HostNamePort = string.Format(fileoperHttpReq.HOSTNAME_PORT, "https://", HostName, PortNum);
                url = string.Format(fileoperHttpReq.POST_CREATE_FOLDER, HostNamePort, fileoperHttpReq.FS_REQUEST_CGI, sid, createFolderName, parentFolderPath, computer);
            }
            else
            {
                HostNamePort = string.Format(fileoperHttpReq.HOSTNAME_PORT, "http://", HostName, PortNum);
                url = string.Format(fileoperHttpReq.POST_CREATE_FOLDER, HostNamePort, fileoperHttpReq.FS_REQUEST_CGI, sid, createFolderName, parentFolderPath, computer);
            }
            // The "N" format gives 32 hex digits with no hyphens, added after a bare "&" with no
            // key, so every URL is distinct; the search methods use "&rand=" instead.
            url = url + "&" + Guid.NewGuid().ToString("N");
                // The lambda is the response handler. Because CreateFolder is async void, callers
                // cannot await it and learn of completion only through HttpFSResponseCallback.
                await QtsWebSocket.SendHttpRequestAsync("GET", url, "", async (object sender, Stream returenResponse) =>
            {
                // Takes the transport outcome; timeout, abort and failure skip parsing and pass
                // that status straight to the callback.
                OperationResult = QtsWebSocket.RequestOperation;
                if (OperationResult == APIResult.FailureNetworkTimeout || OperationResult == APIResult.SuccessAbort || OperationResult == APIResult.Failure)
                {
                    //END Async request operation, invoke http callback function
                    responseCTX.lResult = OperationResult;
                    responseCTX.eAPIType = APIType.CreateFolder;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;
                    HttpFSResponseCallback(responseCTX);
                    return;
                }

                // The whole body is read as UTF-8 into one string before parsing.
                using (var read = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    responseValue = await read.ReadToEndAsync();
                }
                returenResponse.Dispose();
                // A null result means the body did not deserialize into CreateFolderResponse.
                var createFolderResult = JsonParser.Deserialize<CreateFolderResponse>(responseValue);
                if (createFolderResult == null || createFolderResult.status != QTypeDef.Q_OK)
                {
                    // Maps the server status: 2 gives FailureParameterInvalid and 4 gives
                    // FailureFilePermissionDenied, while a null reply or any other status other
                    // than Q_OK gives Failure.
                    if (createFolderResult != null && createFolderResult.status == 2)
                        OperationResult = APIResult.FailureParameterInvalid;
                    else if (createFolderResult != null && createFolderResult.status == 4)
                        OperationResult = APIResult.FailureFilePermissionDenied;
                    else
                        OperationResult = APIResult.Failure;
                } 
                else
                {
                    OperationResult = APIResult.Success;
                }
                // Both success and failure end here with APIType.CreateFolder, and ExtData is
                // passed back so the callback can relate the reply to its caller.
                responseCTX.lResult = OperationResult;
                responseCTX.eAPIType = APIType.CreateFolder;
                responseCTX.lpData = ExtData;
                responseCTX.fsRequest = this;
                HttpFSResponseCallback(responseCTX);

            });
        }
        /// <summary>
        /// 函數 GetFileList  功能 獲取当前文件列表
        /// </summary>
        /// <returns></returns>
        public async Task RequestSearchFile()
        {
            // Awaitable search; nothing is returned, and the outcome is left in OperationResult,
            // FileCount and vFileList.
            OperationResult = APIResult.Success;
            //請求的HTTP 請求體和頭部信息
            var url = string.Empty;
            string HostNamePort = string.Empty;
            var responseValue = string.Empty;
            string sid = string.Empty;
            string folderPath = string.Empty;
            string sortDir = string.Empty;
            string sortField = string.Empty;
            string pathName = string.Empty;
            string computer = string.Empty;
            string keyWord = string.Empty;
            // The paging values come from RequestParam1 as ulong and stay 0 when their key is
            // absent.
            ulong startIndex = 0;
            ulong limit = 0;
            ulong pathINfoFlags = 0;
            var responseCTX = new ResponseCTX();
            if (RequestParam.ContainsKey("sid")) sid = RequestParam["sid"];
            if (RequestParam.ContainsKey("folderpath")) folderPath = RequestParam["folderpath"];
            if (RequestParam.ContainsKey("SortDir")) sortDir = RequestParam["SortDir"];
            if (RequestParam.ContainsKey("SortField")) sortField = RequestParam["SortField"];
            if (RequestParam.ContainsKey("pathName")) pathName = RequestParam["pathName"];
            if (RequestParam.ContainsKey("computername")) computer = RequestParam["computername"];
            if (RequestParam.ContainsKey("keyword")) keyWord = RequestParam["keyword"];
            if (RequestParam1.ContainsKey("startIndex")) startIndex = RequestParam1["startIndex"];
            if (RequestParam1.ContainsKey("limit")) limit = RequestParam1["limit"];
            if (RequestParam1.ContainsKey("PathInfoFlags")) pathINfoFlags = RequestParam1["PathInfoFlags"];

            var fileoperHttpReq = new HttpRequestWebFileManCGI();
            if (IsSecureConn)
            {
                HostNamePort = string.Format(fileoperHttpReq.HOSTNAME_PORT, "https://", HostName, PortNum);
                // By position, index 2 is sid, 3 the keyword, 4 the folder, 5 the sort direction,
                // 6 the limit, 7 the sort field, 8 the start index and 9 the computer name.
                url = string.Format(fileoperHttpReq.POST_GET_PATH_SRARCH, HostNamePort, fileoperHttpReq.FS_REQUEST_CGI, sid, keyWord, folderPath, sortDir, limit, sortField, startIndex, computer);
            } else {
                HostNamePort = string.Format(fileoperHttpReq.HOSTNAME_PORT, "http://", HostName, PortNum);
                url = string.Format(fileoperHttpReq.POST_GET_PATH_SRARCH, HostNamePort, fileoperHttpReq.FS_REQUEST_CGI, sid, keyWord, folderPath, sortDir, limit, sortField, startIndex, computer);
            }
            url = url + "&rand=" + Guid.NewGuid().ToString("N");
            // No handler is passed; the awaited return value is the response stream read below.
            var returnValue = await QtsWebSocket.SendHttpRequestAsync("GET", url, "", null);
            OperationResult = QtsWebSocket.RequestOperation;
            // On this early exit OperationResult keeps the transport status, no callback runs and
            // vFileList is untouched.
            if (OperationResult == APIResult.FailureNetworkTimeout || OperationResult == APIResult.SuccessAbort || OperationResult == APIResult.Failure)
            {
                return;
            }

            using (var read = new StreamReader(returnValue, Encoding.UTF8))
            {
                responseValue = await read.ReadToEndAsync();
            }
            returnValue.Dispose();
            var getFileListResult = JsonParser.Deserialize<GetFileListResponse>(responseValue);
            // An unparseable reply throws QNAPIResultFailException instead of setting a result
            // code, so callers must catch it.
            if (getFileListResult == null)
                throw new QNAPIResultFailException();

            // FileCount is the reply's total field, kept apart from the number of entries appended
            // below.
            FileCount = getFileListResult.total;
            // Entries are appended and the list is not cleared here, so repeated calls accumulate
            // unless the caller clears vFileList first.
            foreach (var item in getFileListResult.datas)
            {
                var dataItem = new FileStaion.FileEntry();
                dataItem.FileName = item.filename;
                // Only isfolder equal to 1 marks a directory; 0 or any other value marks a file.
                if (item.isfolder == 1) dataItem.IsDir = true; else dataItem.IsDir = false;
                // Convert.ToInt64 turns filesize into a long, for example "1024" becomes 1024; a
                // value it cannot convert throws.
                dataItem.FileSize = Convert.ToInt64(item.filesize);
                // Every entry gets the searched folder as its path, not a location taken from the
                // reply item.
                dataItem.FilePath = folderPath;
                vFileList.Add(dataItem);
            }
            // Success is set only after every entry has been added.
            OperationResult = APIResult.Success;
        }


        /// <summary>
        /// SearchFileByCallback  異步操作接近201509 新增資料夾模式。減少callback層次
        /// </summary>
        public async void SearchFileByCallback()
        {
            // Callback form of the same search. It builds the same URL and reports through
            // HttpFSResponseCallback tagged APIType.Search.
            OperationResult = APIResult.Success;
            //請求的HTTP 請求體和頭部信息
            var url = string.Empty;
            string HostNamePort = string.Empty;
            var responseValue = string.Empty;
            string sid = string.Empty;
            string folderPath = string.Empty;
            string sortDir = string.Empty;
            string sortField = string.Empty;
            string pathName = string.Empty;
            string computer = string.Empty;
            string keyWord = string.Empty;
            ulong startIndex = 0;
            ulong limit = 0;
            ulong pathINfoFlags = 0;
            var responseCTX = new ResponseCTX();
            if (RequestParam.ContainsKey("sid")) sid = RequestParam["sid"];
            if (RequestParam.ContainsKey("folderpath")) folderPath = RequestParam["folderpath"];
            if (RequestParam.ContainsKey("SortDir")) sortDir = RequestParam["SortDir"];
            if (RequestParam.ContainsKey("SortField")) sortField = RequestParam["SortField"];
            if (RequestParam.ContainsKey("pathName")) pathName = RequestParam["pathName"];
            if (RequestParam.ContainsKey("computername")) computer = RequestParam["computername"];
            if (RequestParam.ContainsKey("keyword")) keyWord = RequestParam["keyword"];
            if (RequestParam1.ContainsKey("startIndex")) startIndex = RequestParam1["startIndex"];
            if (RequestParam1.ContainsKey("limit")) limit = RequestParam1["limit"];
            if (RequestParam1.ContainsKey("PathInfoFlags")) pathINfoFlags = RequestParam1["PathInfoFlags"];

            var fileoperHttpReq = new HttpRequestWebFileManCGI();
            if (IsSecureConn)
            {
                HostNamePort = string.Format(fileoperHttpReq.HOSTNAME_PORT, "https://", HostName, PortNum);
                // Same positional arguments as in RequestSearchFile, so both search forms hit the
                // same endpoint with the same query.
                url = string.Format(fileoperHttpReq.POST_GET_PATH_SRARCH, HostNamePort, fileoperHttpReq.FS_REQUEST_CGI, sid, keyWord, folderPath, sortDir, limit, sortField, startIndex, computer);
            }
            else
            {
                HostNamePort = string.Format(fileoperHttpReq.HOSTNAME_PORT, "http://", HostName, PortNum);
                url = string.Format(fileoperHttpReq.POST_GET_PATH_SRARCH, HostNamePort, fileoperHttpReq.FS_REQUEST_CGI, sid, keyWord, folderPath, sortDir, limit, sortField, startIndex, computer);
            }
            url = url + "&rand=" + Guid.NewGuid().ToString("N");
            // The returned value is not read further; the response is handled inside the lambda.
            var returnValue = await QtsWebSocket.SendHttpRequestAsync("GET", url, "", async (object sender, Stream returenResponse) =>
            {
                // Transport failures report straight to the callback with the transport status and
                // skip parsing.
                OperationResult = QtsWebSocket.RequestOperation;
                if (OperationResult == APIResult.FailureNetworkTimeout || OperationResult == APIResult.SuccessAbort || OperationResult == APIResult.Failure)
                {
                    //END Async request operation, invoke http callback function
                    responseCTX.lResult = OperationResult;
                    responseCTX.eAPIType = APIType.Search;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;
                    HttpFSResponseCallback(responseCTX);
                    return;
                }

                using (var read = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    responseValue = await read.ReadToEndAsync();
                }
                returenResponse.Dispose();
                var getFileListResult = JsonParser.Deserialize<GetFileListResponse>(responseValue);
                // Unlike RequestSearchFile, a reply that cannot be parsed sets Failure and still
                // reaches the callback rather than throwing.
                if (getFileListResult == null)
                    OperationResult = APIResult.Failure;
                else
                {
                    // FileCount and vFileList are shared fields, written from the response
                    // handler.
                    FileCount = getFileListResult.total;
                    foreach (var item in getFileListResult.datas)
                    {
                        var dataItem = new FileStaion.FileEntry();
                        dataItem.FileName = item.filename;
                        if (item.isfolder == 1) dataItem.IsDir = true; else dataItem.IsDir = false;
                        dataItem.FileSize = Convert.ToInt64(item.filesize);
                        dataItem.FilePath = folderPath;
                        // Appends like the awaitable search, so results from earlier calls stay in
                        // the list.
                        vFileList.Add(dataItem);
                    }
                    OperationResult = APIResult.Success;
                }
                // Every path past the transport check ends here, so the callback sees either
                // Success with the list filled or Failure.
                responseCTX.lResult = OperationResult;
                responseCTX.eAPIType = APIType.Search;
                responseCTX.lpData = ExtData;
                responseCTX.fsRequest = this;
                HttpFSResponseCallback(responseCTX);

            });
        }
    }
}
