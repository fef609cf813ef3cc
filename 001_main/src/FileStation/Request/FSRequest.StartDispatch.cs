/*
 * The FSRequest class starts one file-station operation and handles the reply stream from the web
 * socket. doStart reads lOperation and awaits the matching WebFileMan method, or marks the request
 * as invalid when no case matches. responseCallback runs when a response stream arrives. It first
 * checks the socket's RequestOperation for a timeout, abort or failure. Otherwise it reads the
 * body as UTF-8 text, parses it as a LoginResponse, and on success records the admin flag and
 * session id. Both paths fill a ResponseCTX with the result, ExtData and this request, and pass it
 * to HttpFSResponseCallback.
 */
using QtsHttp.Comm;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.Json.Parser;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using QtsHttp.FileStaion;
using QtsHttp.FileStationNasSystem.RequestCTX;

namespace QtsHttp.FileStation.Request
{
    using System = global::System;
    public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// Because this is async void, the sender gets control back at the first await.
        /// HttpFSResponseCallback is then called from the continuation once the body has been read
        /// and parsed.
        /// </summary>
        private async void responseCallback(object sender, Stream returenResponse)
        {
            ResponseCTX responseCTX = new ResponseCTX();


            #region Error Refetor
            // The socket's own outcome is copied first so that the early-return path below can
            // report it without touching the stream.
            OperationResult = this.QtsWebSocket.RequestOperation;
            // Only these three outcomes skip parsing. Any other value, including a success value,
            // falls through and the body is read as a login reply.
            if (OperationResult == APIResult.FailureNetworkTimeout || OperationResult == APIResult.SuccessAbort || OperationResult == APIResult.Failure)
            {
                responseCTX.lResult = OperationResult;
                responseCTX.lpData = ExtData;
                responseCTX.fsRequest = this;
                HttpFSResponseCallback(responseCTX);
                // Returning here means a stream from a failed, aborted or timed-out request is
                // never read.
                return;
            }
            #endregion

            String responseValue;
            // The body is decoded as UTF-8 whatever encoding the server declares, and read fully
            // into memory before parsing.
            using (StreamReader streamReader = new StreamReader(returenResponse, System.Text.Encoding.UTF8))
            {
                responseValue = await streamReader.ReadToEndAsync();
            }
            returenResponse.Dispose();

            #region Result
            //Login Request
            LoginResponse loginResultResponse = JsonParser.Deserialize<LoginResponse>(responseValue);
            // A null object or any status other than Q_OK is treated as an authorization failure.
            // FSSid and IsFSAdmin then keep whatever values they had before.
            if (loginResultResponse == null || loginResultResponse.status != QTypeDef.Q_OK)
            {
                this.OperationResult = APIResult.FailureAuthorizationFailed;
            }
            else
            {
                // admingroup is compared as text, so only a value whose string form is exactly "1"
                // grants admin. For example, "0" or "true" both leave IsFSAdmin false.
                string admin = loginResultResponse.admingroup.ToString();
                if (admin == "1")
                    this.IsFSAdmin = true;
                else
                    this.IsFSAdmin = false;

                // The session id is stored in its string form on this request object.
                this.FSSid = loginResultResponse.sid.ToString();
                this.OperationResult = APIResult.Success;
            }
            #endregion

            // The context has the same shape as on the early-return path, so the callback receives
            // one structure for both parsing results and socket failures.
            responseCTX.lResult = OperationResult;
            responseCTX.lpData = ExtData;
            responseCTX.fsRequest = this;
            HttpFSResponseCallback(responseCTX);
        }

        internal async Task doStart()
        {
            // Each case awaits its handler before doStart completes. Any result those handlers
            // produce is therefore set by the time the returned task finishes.
            switch (lOperation)
            {
                case QTSHTTPOperationFS.Login:
                    await this.WebFileManLogin();
                    break;
                case QTSHTTPOperationFS.Logout:
                    await this.WebFileManLogout();
                    break;
                case QTSHTTPOperationFS.GstShareFolderList:
                    await this.WebFileManGetShareFolderList();
                    break;
                // GetFileListCount and GetFileList both go to WebFileManGetFileList. Any
                // difference between them has to be handled inside that method, using lOperation.
                case QTSHTTPOperationFS.GetFileListCount:
                case QTSHTTPOperationFS.GetFileList:
                    await this.WebFileManGetFileList();
                    break;
                case QTSHTTPOperationFS.GetFileStatus:
                    await this.WebFileManGetFileStatus();
                    break;
                case QTSHTTPOperationFS.Search:
                    await this.WebFileManSearch();
                    break;
                case QTSHTTPOperationFS.CreateFolder:
                    await this.WebFileManCreateFolder();
                    break;
                case QTSHTTPOperationFS.Delete:
                    await this.WebFileManDeleteFile();
                    break;
                case QTSHTTPOperationFS.Copy:
                    await this.WebFileManCopyFile();
                    break;
                case QTSHTTPOperationFS.QueryProgress:
                    await this.WebFileManQueryProcess();
                    break;
                case QTSHTTPOperationFS.Move:
                    await this.WebFileManMoveFile();
                    break;
                case QTSHTTPOperationFS.CreateShareLink:
                    await this.WebFileManCreateShareLink();
                    break;
                case QTSHTTPOperationFS.GetShareLinkList:
                    await this.WebFileManGetShareLinkList();
                    break;
                case QTSHTTPOperationFS.DeleteShareLink:
                    await this.WebFileManDeleteShareLink();
                    break;
                case QTSHTTPOperationFS.UploadFile:
                    await this.WebFileManUploadFile();
                    break;
                case QTSHTTPOperationFS.DownloadFile:
                    await this.WebFileManDownloadFile();
                    break;
                case QTSHTTPOperationFS.Rename:
                    await this.WebFileManRenameFile();
                    break;
                case QTSHTTPOperationFS.UpdateModifyTime:
                    await this.WebFileManUpdateFileModifyTime();
                    break;
                case QTSHTTPOperationFS.CompressFiles:
                    await this.WebFileManCompressFiles();
                    break;
                case QTSHTTPOperationFS.ListContentsExtractedFile:
                    await this.WebFileManListContentOfExtractedFile();
                    break;
                case QTSHTTPOperationFS.ExtractedFile:
                    await this.WebFileManExtractFile();
                    break;
                case QTSHTTPOperationFS.GetDomainIPList:
                    await this.WebFileManGetDomainIPList();
                    break;
                case QTSHTTPOperationFS.GetTranscodeList:
                    await this.WebFileManGetTranscodeFileList();
                    break;
                case QTSHTTPOperationFS.AddVideoTransCode:
                    await this.WebFileManAddVideoTranscodeFile();
                    break;
                case QTSHTTPOperationFS.DeleteVideoTransCode:
                    await this.WebFileManDeleteTranscodeFile();
                    break;
                case QTSHTTPOperationFS.CreateChunkedUploadID:
                    await this.WebFileManGetChunkedUploadID();
                    break;
                case QTSHTTPOperationFS.ChunkedUpload:
                    await this.WebFileManChunkedUploadFile();
                    break;
                case QTSHTTPOperationFS.DeleteChunkedUploadFile:
                    await this.WebFileManDeleteChunkedUploadFile();
                    break;
                // An unknown operation only sets OperationResult. No ResponseCTX is built and
                // HttpFSResponseCallback is not called from this method, so the caller must read
                // OperationResult after awaiting.
                default:
                    this.OperationResult = APIResult.FailureParameterInvalid;
                    break;
            }
        }
    }
}
