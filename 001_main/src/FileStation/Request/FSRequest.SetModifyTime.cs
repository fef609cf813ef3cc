/*
 * Sends a FileStation request that sets one file's modification time by building a GET URL from
 * the request parameters, then parses the reply as a file status list. Both methods build the URL
 * the same way. OnSetModifDateRequestAsync awaits the reply and reports failure through
 * OperationResult or thrown exceptions. OnSetModifDateHttpRequestInBackground handles the reply in
 * a callback and reports every outcome through HttpFSResponseCallback, with a ResponseCTX tagged
 * UpdateModifyDate. Both read sid, folderpath and filename from RequestParam and modifyTime from
 * RequestParam1, and both append parsed entries to the shared vFileStatusList without clearing it
 * first.
 */
using System.Threading.Tasks;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.WebFileManCGI;
using System;
using QtsHttp.Comm;
using System.IO;
using System.Text;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.Json.Parser;
using QtsHttp.FileStation.WebFileManDataStructure;

namespace QtsHttp.FileStation.Request
{
    public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// Awaitable variant: network failures return early with OperationResult set, while a
        /// missing or rejected JSON reply throws instead of setting a result.
        /// </summary>
        private async Task OnSetModifDateRequestAsync()
        {
            GetFileStatusResponse jsonDeserializeGetFileStatusResponse = null;

            string httpGetCmd = string.Empty;
            string hostnamePort = string.Empty;
            string responseValue = string.Empty;
            string setModifyTimeUrl = string.Empty;
            string sid = string.Empty;
            string path = string.Empty;
            string filename = string.Empty;
            ulong pathInfoFlags = 0;
            ulong modifyTime = 0;

            // This initial Success is overwritten by QtsWebSocket.RequestOperation once the
            // request completes.
            OperationResult = APIResult.Success;

            // A missing key leaves the empty-string or zero default, so an absent modifyTime is
            // still sent, as 0.
            if (RequestParam.ContainsKey("sid"))
                sid = RequestParam["sid"];

            if (RequestParam.ContainsKey("folderpath"))
                path = RequestParam["folderpath"];

            if (RequestParam.ContainsKey("filename"))
                filename = RequestParam["filename"];
            if (RequestParam1.ContainsKey("PathInfoFlags"))
                pathInfoFlags = RequestParam1["PathInfoFlags"];
            if (RequestParam1.ContainsKey("modifyTime"))
                modifyTime = RequestParam1["modifyTime"];

            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();
            // The two branches differ only in the scheme passed to HOSTNAME_PORT, which is
            // formatted with scheme, HostName and PortNum.
            if (IsSecureConn)
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "https://", HostName, this.PortNum);
                setModifyTimeUrl = webFileCgi.POST_SET_FILE_MODIFY_TIME;
                // Path and file name are percent-escaped, so "/Public/my docs" becomes
                // "%2FPublic%2Fmy%20docs" and cannot break the query string.
                setModifyTimeUrl = String.Format(setModifyTimeUrl, hostnamePort,
                    webFileCgi.FS_REQUEST_CGI, sid, modifyTime, Uri.EscapeDataString(path), Uri.EscapeDataString(filename));
            }
            else
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "http://", HostName, this.PortNum);
                setModifyTimeUrl = webFileCgi.POST_SET_FILE_MODIFY_TIME;
                setModifyTimeUrl = String.Format(setModifyTimeUrl, hostnamePort,
                        webFileCgi.FS_REQUEST_CGI, sid, modifyTime, Uri.EscapeDataString(path), Uri.EscapeDataString(filename));
            }

            // The "N" format gives 32 hex digits with no hyphens, appended as a bare query segment
            // so no two calls send the same URL.
            httpGetCmd = setModifyTimeUrl + "&" + Guid.NewGuid().ToString("N");

            Stream returenResponse = await
                QtsWebSocket.SendHttpRequestAsync("GET", httpGetCmd, "", null);

            // RequestOperation is read only after the await. On timeout, abort or failure the
            // method returns without touching the response stream.
            OperationResult = QtsWebSocket.RequestOperation;
            if (OperationResult == APIResult.FailureNetworkTimeout
              || OperationResult == APIResult.SuccessAbort
              || OperationResult == APIResult.Failure)
            {
                return;
            }
            // The whole body is read as UTF-8 text before parsing, because the parser takes a
            // string.
            using (var reader = new StreamReader(returenResponse, Encoding.UTF8))
                responseValue = await reader.ReadToEndAsync();
            returenResponse.Dispose();

            jsonDeserializeGetFileStatusResponse =
                JsonParser.Deserialize<GetFileStatusResponse>(responseValue);
            // A reply that does not deserialize is treated as an API failure.
            if (jsonDeserializeGetFileStatusResponse == null)
                throw new QNAPIResultFailException();
            // Status 4 is checked before the generic non-OK test, so it raises the permission
            // exception rather than the generic failure.
            if (jsonDeserializeGetFileStatusResponse.status == 4)
                throw new QNfilePermissionDeniedException();
            if (jsonDeserializeGetFileStatusResponse.status != QTypeDef.Q_OK)
                throw new QNAPIResultFailException();

            // Each returned entry becomes a FileStatus. FilePath comes from the request's
            // folderpath, not from the reply.
            foreach (DataItems dataItem in jsonDeserializeGetFileStatusResponse.datas)
            {
                FileStatus fileStatus = new FileStatus();
                fileStatus.FileName = dataItem.filename;
                if (dataItem.isfolder == 1)
                    fileStatus.IsDir = true;
                else
                    fileStatus.IsDir = false;
                // Flags compared with 1 become booleans, so any other value, including missing
                // data, reads as false.
                fileStatus.FileSize = Convert.ToInt64(dataItem.filesize);
                fileStatus.FilePath = path;
                if (dataItem.isCommpressed == 1)
                    fileStatus.IsCompressed = true;
                else
                    fileStatus.IsCompressed = false;
                fileStatus.FolderPermission = dataItem.privilege;
                fileStatus.Group = dataItem.group;
                fileStatus.Owner = dataItem.owner;
                fileStatus.MT = dataItem.mt;

                vFileStatusList.Add(fileStatus);
            }
            // Success is set only after every entry is added. An exception inside the loop leaves
            // earlier entries already in vFileStatusList.
            OperationResult = APIResult.Success;
        }


        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions. The outcome
        /// reaches them only through HttpFSResponseCallback.
        /// </summary>
        private async void OnSetModifDateHttpRequestInBackground()
        {
            String responseValue = String.Empty;
            String httpGetCmd = String.Empty;
            String hostnamePort = String.Empty;
            String setModifyTimeUrl = String.Empty;
            String sid = String.Empty;
            String filePath = String.Empty;
            String filename = String.Empty;
            UInt64 pathInfoFlags = 0;
            UInt64 modifyTime = 0;
            // One context object is filled on whichever exit path runs, so the callback receives
            // the same instance either way.
            ResponseCTX responseCTX = new ResponseCTX();

            OperationResult = APIResult.Success;

            if (RequestParam.ContainsKey("sid"))
                sid = RequestParam["sid"];

            if (RequestParam.ContainsKey("folderpath"))
                filePath = RequestParam["folderpath"];

            if (RequestParam.ContainsKey("filename"))
                filename = RequestParam["filename"];
            if (RequestParam1.ContainsKey("PathInfoFlags"))
                pathInfoFlags = RequestParam1["PathInfoFlags"];
            if (RequestParam1.ContainsKey("modifyTime"))
                modifyTime = RequestParam1["modifyTime"];


            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();
            if (IsSecureConn)
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "https://", HostName, this.PortNum);
                setModifyTimeUrl = webFileCgi.POST_SET_FILE_MODIFY_TIME;
                setModifyTimeUrl = String.Format(setModifyTimeUrl, hostnamePort,
                    webFileCgi.FS_REQUEST_CGI, sid, modifyTime, Uri.EscapeDataString(filePath), Uri.EscapeDataString(filename));
            }
            else
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "http://", HostName, this.PortNum);
                setModifyTimeUrl = webFileCgi.POST_SET_FILE_MODIFY_TIME;
                setModifyTimeUrl = String.Format(setModifyTimeUrl, hostnamePort,
                        webFileCgi.FS_REQUEST_CGI, sid, modifyTime, Uri.EscapeDataString(filePath), Uri.EscapeDataString(filename));
            }

            httpGetCmd = setModifyTimeUrl + "&" + Guid.NewGuid().ToString("N");

            // The lambda receives the response stream. Each run of it ends in exactly one
            // HttpFSResponseCallback call, either on the early failure path or at the end.
            await QtsWebSocket.SendHttpRequestAsync("GET", httpGetCmd, "",
                async (object sender, Stream returenResponse) =>
                {
                    // On timeout, abort or failure, the network result is passed on unchanged with
                    // the caller's ExtData, and the stream is left unread.
                    OperationResult = QtsWebSocket.RequestOperation;
                    if (OperationResult == APIResult.FailureNetworkTimeout
                      || OperationResult == APIResult.SuccessAbort
                      || OperationResult == APIResult.Failure)
                    {
                        responseCTX.lResult = OperationResult;
                        responseCTX.eAPIType = APIType.UpdateModifyDate;
                        responseCTX.lpData = ExtData;
                        responseCTX.fsRequest = this;
                        this.HttpFSResponseCallback(responseCTX);
                        return;
                    }
                    using (var reader = new StreamReader(returenResponse, Encoding.UTF8))
                        responseValue = await reader.ReadToEndAsync();
                    returenResponse.Dispose();

                    GetFileStatusResponse jsonDeserializeGetFileStatusResponse =
                        JsonParser.Deserialize<GetFileStatusResponse>(responseValue);
                    // Unlike the awaited variant, failures become APIResult values instead of
                    // exceptions: a null parse gives Failure, status 4 gives
                    // FailureFilePermissionDenied, and any other non-OK status gives Failure.
                    if (jsonDeserializeGetFileStatusResponse == null)
                    {
                        OperationResult = APIResult.Failure;
                    }
                    else
                    {
                        if (jsonDeserializeGetFileStatusResponse.status == 4)
                            OperationResult = APIResult.FailureFilePermissionDenied;
                        else if (jsonDeserializeGetFileStatusResponse.status != QTypeDef.Q_OK)
                            OperationResult = APIResult.Failure;
                        else
                        {
                            // Entries are mapped the same way as in the awaited variant, with
                            // FilePath taken from the request's folderpath.
                            foreach (DataItems dataItem in jsonDeserializeGetFileStatusResponse.datas)
                            {
                                FileStatus fileStatus = new FileStatus();
                                fileStatus.FileName = dataItem.filename;
                                if (dataItem.isfolder == 1)
                                    fileStatus.IsDir = true;
                                else
                                    fileStatus.IsDir = false;
                                fileStatus.FileSize = Convert.ToInt64(dataItem.filesize);
                                fileStatus.FilePath = filePath;
                                if (dataItem.isCommpressed == 1)
                                    fileStatus.IsCompressed = true;
                                else
                                    fileStatus.IsCompressed = false;
                                fileStatus.FolderPermission = dataItem.privilege;
                                fileStatus.Group = dataItem.group;
                                fileStatus.Owner = dataItem.owner;
                                fileStatus.MT = dataItem.mt;

                                vFileStatusList.Add(fileStatus);
                            }
                            // Success is set only when the status is OK and all entries have been
                            // added.
                            OperationResult = APIResult.Success;
                        }
                    }
                    // Reached for every outcome except the early network failures, so parse and
                    // status failures still produce a callback.
                    responseCTX.lResult = OperationResult;
                    responseCTX.eAPIType = APIType.UpdateModifyDate;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;
                    this.HttpFSResponseCallback(responseCTX);
                });
        }
    }
}
