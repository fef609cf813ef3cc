/*
 * Uploads a local stream to a file-station CGI in chunked, resumable form. It first asks the
 * server how many bytes of the upload named by UploadID already sit in the temp path. It then
 * reads past that many bytes of UploadStream and POSTs the rest, with the offset written into the
 * URL. The POST is issued only from inside the GET's completion delegate, and only after that
 * response reports status 0. Both stages share OperationResult and one ResponseCTX, and every
 * outcome reaches the caller through HttpFSResponseCallback tagged APIType.ChunkedUpload with
 * ExtData and this request.
 */
using QtsHttp.Comm;
using QtsHttp.Json.Parser;
using System;
using System.IO;
using System.Text;

using QtsHttp.FileStaion;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.TransBridge;

namespace QtsHttp.FileStation.Request
{
    public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// Being async void, this returns nothing to await, so a caller learns the outcome only
        /// from HttpFSResponseCallback, which each branch below invokes before ending.
        /// </summary>
        private async void ChunkedUploadFileByCallback()
        {
            // OperationResult starts as Success and is overwritten at each stage from
            // QtsWebSocket.RequestOperation or the parsed status.
            OperationResult = APIResult.Success;

            string urlParams = string.Empty;
            string hostnamePort = string.Empty;
            string responseValue = string.Empty;
            string sid = string.Empty;
            string uploadFilePath = string.Empty;
            string destPath = string.Empty;
            string uploadDestFileName = string.Empty;
            string renameDestFileName = string.Empty;
            string uploadID = string.Empty;
            string uploadTempPath = string.Empty;
            string fileTime = string.Empty;
            ulong overWrite = 0;
            ulong offset = 0;

            // One context object serves both callbacks, so fields set at the GET stage are still
            // present when the POST stage reports.
            ResponseCTX responseCTX = new ResponseCTX();

            // A missing key leaves the empty-string default in place; RequestParam holds strings
            // while RequestParam1 holds the ulong overwrite flag, which stays 0 when absent.
            if (RequestParam.ContainsKey("sid")) { sid = RequestParam["sid"]; }
            if (RequestParam.ContainsKey("UploadFilePath")) { uploadFilePath = RequestParam["UploadFilePath"]; }
            if (RequestParam.ContainsKey("UploadDestFilePath")) { destPath = RequestParam["UploadDestFilePath"]; }
            if (RequestParam.ContainsKey("UploadDestFileName")) { uploadDestFileName = RequestParam["UploadDestFileName"]; }
            if (RequestParam.ContainsKey("RenameDestFileName")) { renameDestFileName = RequestParam["RenameDestFileName"]; }
            if (RequestParam.ContainsKey("UploadID")) { uploadID = RequestParam["UploadID"]; }
            if (RequestParam.ContainsKey("UploadTempPath")) { uploadTempPath = RequestParam["UploadTempPath"]; }
            if (RequestParam.ContainsKey("FileTime")) { fileTime = RequestParam["FileTime"]; }
            if (RequestParam1.ContainsKey("overwrite")) { overWrite = RequestParam1["overwrite"]; }

            // FileTime must be present and parseable, because Convert.ToDateTime throws on an
            // empty or malformed string before any request is sent.
            DateTime dtFileTime = Convert.ToDateTime(fileTime);

            // The total length is captured here and later reported as lTotalBytesTransferred on
            // success, including bytes the server already held.
            Stream fileStream = UploadStream;
            long fileStreamSize = UploadStream.Length;

            // Both paths go into query strings, so they are percent-escaped once here and reused
            // in both URLs.
            destPath = Uri.EscapeDataString(destPath);
            uploadTempPath = Uri.EscapeDataString(uploadTempPath ?? "");

            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();

            // The two branches differ only in scheme: HOSTNAME_PORT is formatted with scheme, host
            // and port, then GET_UPLOADED_CHUNK_FILE_SIZE with that prefix, the CGI path, sid,
            // upload ID and temp path.
            if (IsSecureConn)
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = string.Format(hostnamePort, "https://", HostName, PortNum);

                urlParams = webFileCgi.GET_UPLOADED_CHUNK_FILE_SIZE;
                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid, uploadID, uploadTempPath);
            }
            else
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = string.Format(hostnamePort, "http://", HostName, PortNum);

                urlParams = webFileCgi.GET_UPLOADED_CHUNK_FILE_SIZE;
                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid, uploadID, uploadTempPath);
            }
            // A fresh GUID in "N" form (32 hex digits, no dashes) is appended, so each size query
            // has a distinct URL.
            urlParams = urlParams + "&" + Guid.NewGuid().ToString("N");

            // Get uploaded chunk file.
            await QtsWebSocket.SendHttpRequestAsync("GET", urlParams, string.Empty, async delegate(object sender, Stream returenResponse)
            {
                // Timeout, abort or failure at the transport level is reported straight away,
                // without reading a body.
                OperationResult = QtsWebSocket.RequestOperation;
                if (OperationResult == APIResult.FailureNetworkTimeout || OperationResult == APIResult.SuccessAbort || OperationResult == APIResult.Failure)
                {
                    responseCTX.lResult = OperationResult;
                    responseCTX.eAPIType = APIType.ChunkedUpload;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;
                    HttpFSResponseCallback(responseCTX);
                    return;
                }
                else
                {
                    // The whole body is read as UTF-8, and the reader is disposed in the finally
                    // block even if reading throws.
                    StreamReader streamReader = new StreamReader(returenResponse, Encoding.UTF8);
                    try
                    {
                        responseValue = await streamReader.ReadToEndAsync();
                    }
                    finally
                    {
                        if (streamReader != null) ((IDisposable)streamReader).Dispose();
                    }

                    ChunkUploadFileSizeResponse chunkUploadFileSizeResponse = null;
                    // A body that does not deserialize gives null and maps to Failure; status 0
                    // means size holds the byte count already stored, for example size 1048576
                    // gives offset 1048576.
                    chunkUploadFileSizeResponse = JsonParser.Deserialize<ChunkUploadFileSizeResponse>(responseValue);

                    if (chunkUploadFileSizeResponse == null)
                    {
                        OperationResult = APIResult.Failure;
                    }
                    else
                    {
                        if (chunkUploadFileSizeResponse.status == 0)
                        {
                            offset = Convert.ToUInt64(chunkUploadFileSizeResponse.size);
                            OperationResult = APIResult.Success;
                        }
                        else
                        {
                            OperationResult = APIResult.Failure;
                        }
                    }

                    if (OperationResult == APIResult.Success)
                    {
                        // The file time is sent as the double returned by ConvertToUnixTimestamp,
                        // placed in the POST URL after the upload ID.
                        double dtDT = ConvertToUnixTimestamp(dtFileTime);

                        // A non-empty rename name selects the conflict-name URL template, which
                        // takes renameDestFileName as an extra argument before the temp path;
                        // otherwise the plain upload template is used.
                        if (!string.IsNullOrEmpty(renameDestFileName) && renameDestFileName.Length > 0)
                        {
                            renameDestFileName = Uri.EscapeDataString(renameDestFileName);
                            if (IsSecureConn)
                            {
                                hostnamePort = webFileCgi.HOSTNAME_PORT;
                                hostnamePort = string.Format(hostnamePort, "https://", HostName, PortNum);

                                urlParams = webFileCgi.POST_UPLOAD_CHUNK_FILE_WITH_CONFLICT_NAME;
                                // The arguments after the timestamp are the resume offset, the
                                // full stream length, the destination path and the overwrite flag,
                                // in the order the template expects.
                                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid, uploadID, dtDT, offset, fileStream.Length, destPath, overWrite, renameDestFileName, uploadTempPath);
                            }
                            else
                            {
                                hostnamePort = webFileCgi.HOSTNAME_PORT;
                                hostnamePort = string.Format(hostnamePort, "http://", HostName, PortNum);

                                urlParams = webFileCgi.POST_UPLOAD_CHUNK_FILE_WITH_CONFLICT_NAME;
                                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid, uploadID, dtDT, offset, fileStream.Length, destPath, overWrite, renameDestFileName, uploadTempPath);
                            }
                        }
                        else
                        {
                            if (IsSecureConn)
                            {
                                hostnamePort = webFileCgi.HOSTNAME_PORT;
                                hostnamePort = string.Format(hostnamePort, "https://", HostName, PortNum);

                                urlParams = webFileCgi.POST_UPLOAD_CHUNK_FILE;
                                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid, uploadID, dtDT, offset, fileStream.Length, destPath, overWrite, uploadTempPath);
                            }
                            else
                            {
                                hostnamePort = webFileCgi.HOSTNAME_PORT;
                                hostnamePort = string.Format(hostnamePort, "http://", HostName, PortNum);

                                urlParams = webFileCgi.POST_UPLOAD_CHUNK_FILE;
                                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid, uploadID, dtDT, offset, fileStream.Length, destPath, overWrite, uploadTempPath);
                            }
                        }

                        // nReadBytes keeps the original offset for the upload call, because offset
                        // itself is counted down to zero by the skip loop below.
                        long nReadBytes = 0;
                        int nRead = 0;
                        byte[] buffer = new byte[4096];

                        nReadBytes += (long)offset;

                        if (fileStream == null)
                        {
                            OperationResult = APIResult.Failure;
                        }
                        else
                        {
                            // When the server already holds data, the loop reads and discards that
                            // many bytes so the stream sits at the first unsent byte; with offset
                            // 10000 and full reads it takes 4096, 4096 and then 1808.
                            if (offset != 0)
                            {
                                int nBytes = 0;
                                byte[] _bytes = new byte[4096];
                                while (true)
                                {
                                    // Each read asks for at most 4096 bytes, the size of _bytes,
                                    // and the data lands in buffer; short reads are handled
                                    // because offset drops by nRead, not by nBytes.
                                    if (offset > (ulong)_bytes.Length)
                                        nBytes = _bytes.Length;
                                    else
                                        nBytes = (int)offset;

                                    nRead = await fileStream.ReadAsync(buffer, 0, nBytes);
                                    // A zero-byte read means the local stream ended before the
                                    // server's byte count was reached, so the upload stops with
                                    // Failure.
                                    if (nRead == 0)
                                    {
                                        // the NAS holds more than the local file has
                                        OperationResult = APIResult.Failure;
                                        responseCTX.lResult = OperationResult;
                                        responseCTX.eAPIType = APIType.ChunkedUpload;
                                        responseCTX.lpData = ExtData;
                                        responseCTX.fsRequest = this;
                                        HttpFSResponseCallback(responseCTX);
                                        return;
                                    }
                                    offset -= (ulong)nRead;

                                    if (offset == 0)
                                    {
                                        break;
                                    }
                                }
                                _bytes = null;
                            }

                            // The POST streams fileStream from its current position and passes the
                            // start position nReadBytes with uploadFilePath; the delegate runs
                            // once the server has answered.
                            await QtsWebSocket.SendHttpRequestForUploadAsync("POST", urlParams, fileStream, uploadFilePath, (ulong)nReadBytes, async delegate(object uploadSender, Stream uploadReturenResponse)
                            {
                                OperationResult = QtsWebSocket.RequestOperation;

                                // Transport failures here report nProgress 0, unlike the same
                                // check at the GET stage, which leaves progress unset.
                                if (OperationResult == APIResult.FailureNetworkTimeout || OperationResult == APIResult.SuccessAbort || OperationResult == APIResult.Failure)
                                {
                                    responseCTX.lResult = OperationResult;
                                    responseCTX.eAPIType = APIType.ChunkedUpload;
                                    responseCTX.lpData = ExtData;
                                    responseCTX.fsRequest = this;
                                    responseCTX.nProgress = 0;
                                    HttpFSResponseCallback(responseCTX);
                                    return;
                                }
                                else
                                {
                                    StreamReader sr = new StreamReader(uploadReturenResponse, Encoding.UTF8);
                                    try
                                    {
                                        responseValue = await sr.ReadToEndAsync();
                                    }
                                    finally
                                    {
                                        if (sr != null) ((IDisposable)sr).Dispose();
                                    }
                                }

                                // Only the non-failure path reaches this point, since the failure
                                // branch returns, so the response stream is closed after its body
                                // has been read.
                                uploadReturenResponse.Dispose();

                                UploadFileResponse uploadFileResponse = null;
                                uploadFileResponse = JsonParser.Deserialize<UploadFileResponse>(responseValue);

                                // A null parse or any status other than Q_OK is a failure; status
                                // 4 is reported as FailureFilePermissionDenied and anything else
                                // as Failure.
                                if (uploadFileResponse == null || uploadFileResponse.status != QTypeDef.Q_OK)
                                {
                                    if (uploadFileResponse != null && uploadFileResponse.status == 4)
                                        OperationResult = APIResult.FailureFilePermissionDenied;
                                    else
                                        OperationResult = APIResult.Failure;

                                    responseCTX.lResult = OperationResult;
                                    responseCTX.eAPIType = APIType.ChunkedUpload;
                                    responseCTX.lpData = ExtData;
                                    responseCTX.fsRequest = this;
                                    responseCTX.nProgress = 0;

                                    HttpFSResponseCallback(responseCTX);
                                }
                                else
                                {
                                    // Success reports 100 percent progress and the full stream
                                    // length captured at the start.
                                    OperationResult = APIResult.Success;
                                    responseCTX.lResult = OperationResult;
                                    responseCTX.eAPIType = APIType.ChunkedUpload;
                                    responseCTX.lpData = ExtData;
                                    responseCTX.fsRequest = this;
                                    responseCTX.nProgress = 100;
                                    responseCTX.lTotalBytesTransferred = fileStreamSize;
                                    HttpFSResponseCallback(responseCTX);
                                }
                            });
                        }
                    }
                    else
                    {
                        // Reached when the size query gave an unparseable body or a non-zero
                        // status; the callback carries Failure without progress fields.
                        responseCTX.lResult = OperationResult;
                        responseCTX.eAPIType = APIType.ChunkedUpload;
                        responseCTX.lpData = ExtData;
                        responseCTX.fsRequest = this;
                        HttpFSResponseCallback(responseCTX);
                    }
                }
            });
        }
    }
}
