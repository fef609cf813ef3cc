/*
 * Sends create-folder and delete requests to a web file manager CGI over HTTP or HTTPS and turns
 * each JSON reply into an APIResult or an exception. Each method reads its inputs from
 * RequestParam, percent-escapes names and paths, and fills the HOSTNAME_PORT and request templates
 * from HttpRequestWebFileManCGI. It then appends a random GUID segment and sends through
 * QtsWebSocket. CreateFolderAsync and DeleteFileAsync read the returned stream themselves and
 * throw on a non-OK status. DeleteFile instead passes a callback that reports through
 * HttpFSResponseCallback. All three write the shared OperationResult field.
 */
using QnException = QtsHttp.Comm.QnException;
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using QtsHttp.Json.Parser;
using static QtsHttp.TransBridge.HttpSocketComponent;
using QtsHttp.Comm;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.FileStation.WebFileManCGI;
using System.Threading.Tasks;

namespace QtsHttp.FileStation.Request
{
    public partial class FSRequest:FSRequestBase
    {

        /// <summary>
        ///  同步的寫法
        /// </summary>
        public async Task CreateFolderAsync()
        {
            // Reset at entry; after the send it is overwritten by the transport's
            // RequestOperation.
            OperationResult = APIResult.Success;
            string responseValue = string.Empty;
            string sid = string.Empty;
            string parentfolderpath = string.Empty;
            string createfoldername = string.Empty;
            string computername = string.Empty;

            // A missing key leaves the value as an empty string, so the request is still built and
            // sent rather than failing here.
            if (RequestParam.ContainsKey("sid"))
                sid = RequestParam["sid"];
            if (RequestParam.ContainsKey("parentfolderpath"))
                parentfolderpath = RequestParam["parentfolderpath"];
            if (RequestParam.ContainsKey("createfoldername"))
                createfoldername = RequestParam["createfoldername"];
            if (RequestParam.ContainsKey("computername"))
                computername = RequestParam["computername"];

            // Escaping before formatting stops spaces, '&' or '/' in a name from splitting the
            // query string; for example "My Docs" becomes "My%20Docs". sid and computername are
            // inserted as given.
            parentfolderpath = Uri.EscapeDataString(parentfolderpath);
            createfoldername = Uri.EscapeDataString(createfoldername);

            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();

            string hostnamePort = string.Empty;
            string urlParams = string.Empty;
            // The two branches differ only in the scheme passed to HOSTNAME_PORT. The argument
            // order host, CGI path, sid, folder name, parent path, computer name must match the
            // placeholders in POST_CREATE_FOLDER.
            if (IsSecureConn)
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = string.Format(hostnamePort, "https://", HostName, PortNum);
                urlParams = webFileCgi.POST_CREATE_FOLDER;
                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid, createfoldername, parentfolderpath, computername);
            }
            else
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = string.Format(hostnamePort, "http://", HostName, PortNum);
                urlParams = webFileCgi.POST_CREATE_FOLDER;
                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid, createfoldername, parentfolderpath, computername);
            }
            // Guid format "N" gives 32 hex digits without hyphens, appended as an extra query
            // segment so no two requests share a URL.
            urlParams = urlParams + "&" + Guid.NewGuid().ToString("N");

            // With a null callback the response stream is returned here for the method to read.
            Stream returenResponse = await QtsWebSocket.SendHttpRequestAsync("GET", urlParams, "", null);
            OperationResult = QtsWebSocket.RequestOperation;
            // On timeout, abort or generic failure the method returns quietly without reading or
            // throwing, so callers must inspect OperationResult; any other result goes on to
            // parsing.
            if (OperationResult == APIResult.FailureNetworkTimeout || OperationResult == APIResult.SuccessAbort || OperationResult == APIResult.Failure)
                return;

            // Disposing the reader also disposes the underlying response stream by default.
            using (StreamReader sr = new StreamReader(returenResponse, Encoding.UTF8))
            {
                responseValue = await sr.ReadToEndAsync();
            }
            returenResponse.Dispose();

            CreateFolderResponse createResponseInfo = JsonParser.Deserialize<CreateFolderResponse>(responseValue);
            // A reply that fails to parse or has a status other than Q_OK is an error. Status 2
            // maps to QNparameterInvalidException and 4 to QNfilePermissionDeniedException.
            // Anything else, including a null parse, maps to QNAPIResultFailException.
            if (createResponseInfo == null || (createResponseInfo.status != QTypeDef.Q_OK))
            {
                if (createResponseInfo != null && createResponseInfo.status == 2)
                    throw new QnException.QNparameterInvalidException();
                else if (createResponseInfo != null && createResponseInfo.status == 4)
                    throw new QnException.QNfilePermissionDeniedException();
                else
                    throw new QnException.QNAPIResultFailException();
            }

            // Reached only when the reply status is Q_OK.
            OperationResult = APIResult.Success;
           
        }

        /// <summary>
        /// Being async void, this cannot be awaited; its outcome arrives only through
        /// HttpFSResponseCallback, with eAPIType DeletFile and lpData set to ExtData so the
        /// receiver can match the reply to its request.
        /// </summary>
        public async void DeleteFile()
        {
            OperationResult = APIResult.Success;
            string urlParams = string.Empty;
            string hostnamePort = string.Empty;
            string responseValue = string.Empty;
            string sid = string.Empty;
            string deletepath = string.Empty;
            string deletename = string.Empty;
            string postData = string.Empty;
            // One ResponseCTX per call, filled on whichever path the callback takes.
            ResponseCTX responseCTX = new ResponseCTX();

            if (RequestParam.ContainsKey("sid"))
                sid = RequestParam["sid"];
            if (RequestParam.ContainsKey("deletepath"))
                deletepath = RequestParam["deletepath"];
            if (RequestParam.ContainsKey("deletename"))
                deletename = RequestParam["deletename"];

            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();

            // The delete template takes only host, CGI path and sid; the name and path travel in
            // the POST body built below.
            if (IsSecureConn)
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = string.Format(hostnamePort, "https://", HostName, PortNum);
                urlParams = webFileCgi.POST_DELETE_PATH;
                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid);
            }
            else
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = string.Format(hostnamePort, "http://", HostName, PortNum);
                urlParams = webFileCgi.POST_DELETE_PATH;
                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid);
            }

            // Both values are escaped before DELETE_DATA is formatted, whose placeholders take the
            // name first and the path second.
            deletename = Uri.EscapeDataString(deletename);
            deletepath = Uri.EscapeDataString(deletepath);
            postData = webFileCgi.DELETE_DATA;
            postData = string.Format(postData, deletename, deletepath);

            urlParams = urlParams + "&" + Guid.NewGuid().ToString("N");

            // Runs when the send completes, receiving the response stream. It reads
            // QtsWebSocket.RequestOperation, so it depends on the transport setting that value
            // before invoking it.
            SendRequestCallBack deletePathAsync = async (sender, returenResponse) =>
            {
                OperationResult = QtsWebSocket.RequestOperation;
                // A transport failure is reported straight away with the transport's own result,
                // and the body is not read.
                if (OperationResult == APIResult.FailureNetworkTimeout || OperationResult == APIResult.SuccessAbort || OperationResult == APIResult.Failure)
                {
                    responseCTX.lResult = OperationResult;
                    responseCTX.eAPIType = APIType.DeletFile;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;
                    HttpFSResponseCallback(responseCTX);
                    return;
                }

                using (StreamReader sr = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    responseValue = await sr.ReadToEndAsync();
                }
                returenResponse.Dispose();
                DeleteResponse deleteResponseInfo = JsonParser.Deserialize<DeleteResponse>(responseValue);

                // Unlike DeleteFileAsync, errors become APIResult values instead of exceptions.
                // Status 4 becomes FailureFilePermissionDenied; any other non-OK status, or an
                // unparsable reply, becomes Failure.
                if (deleteResponseInfo == null || (deleteResponseInfo.status != QTypeDef.Q_OK))
                {
                    if (deleteResponseInfo != null && deleteResponseInfo.status == 4)
                        OperationResult = APIResult.FailureFilePermissionDenied;
                    else
                        OperationResult = APIResult.Failure;
                }
                else
                {
                    OperationResult = APIResult.Success;
                }

                // 回傳請求結果
                responseCTX.lResult = OperationResult;
                responseCTX.eAPIType = APIType.DeletFile;
                responseCTX.lpData = ExtData;
                responseCTX.fsRequest = this;
                HttpFSResponseCallback(responseCTX);
            };

            // The stream this call returns is ignored; the reply is handled inside
            // deletePathAsync.
            await QtsWebSocket.SendHttpRequestAsync("POST", urlParams, postData, deletePathAsync);
        }

        /// <summary>
        /// 同步的寫法
        /// </summary>
        public async Task DeleteFileAsync()
        {
            // Sends the same POST as DeleteFile but awaits the response inline and signals errors
            // by throwing.
            OperationResult = APIResult.Success;
            string responseValue = string.Empty;
            string hostnamePort = string.Empty;
            string urlParams = string.Empty;
            string sid = string.Empty;
            string deletepath = string.Empty;
            string deletename = string.Empty;
            string postData = string.Empty;

            if (RequestParam.ContainsKey("sid"))
                sid = RequestParam["sid"];
            if (RequestParam.ContainsKey("deletepath"))
                deletepath = RequestParam["deletepath"];
            if (RequestParam.ContainsKey("deletename"))
                deletename = RequestParam["deletename"];

            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();

            if (IsSecureConn)
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = string.Format(hostnamePort, "https://", HostName, PortNum);
                urlParams = webFileCgi.POST_DELETE_PATH;
                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid);
            }
            else
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = string.Format(hostnamePort, "http://", HostName, PortNum);
                urlParams = webFileCgi.POST_DELETE_PATH;
                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid);
            }

            deletename = Uri.EscapeDataString(deletename);
            deletepath = Uri.EscapeDataString(deletepath);
            postData = webFileCgi.DELETE_DATA;
            postData = string.Format(postData, deletename, deletepath);

            urlParams = urlParams + "&" + Guid.NewGuid().ToString("N");

            // A null callback makes the send return the response stream for direct reading.
            Stream deleteResponseStream = await QtsWebSocket.SendHttpRequestAsync("POST", urlParams, postData, null);
            OperationResult = QtsWebSocket.RequestOperation;
            // As in CreateFolderAsync, transport failures return without throwing and leave the
            // reason in OperationResult.
            if (OperationResult == APIResult.FailureNetworkTimeout || OperationResult == APIResult.SuccessAbort || OperationResult == APIResult.Failure)
                return;

            using (StreamReader sr = new StreamReader(deleteResponseStream, Encoding.UTF8))
            {
                responseValue = await sr.ReadToEndAsync();
            }
            deleteResponseStream.Dispose();

            DeleteResponse deleteResponseInfo=JsonParser.Deserialize<DeleteResponse>(responseValue);
            // Status 4 raises QNfilePermissionDeniedException; every other failure, including a
            // null parse, raises QNAPIResultFailException. Unlike folder creation, there is no
            // separate case for status 2.
            if (deleteResponseInfo == null || (deleteResponseInfo.status != QTypeDef.Q_OK))
            {
                if (deleteResponseInfo != null && deleteResponseInfo.status == 4)
                    throw new QnException.QNfilePermissionDeniedException();
                else
                    throw new QnException.QNAPIResultFailException();
            }

            // Reached only on a Q_OK reply.
            OperationResult = APIResult.Success;

        }

    }
}
