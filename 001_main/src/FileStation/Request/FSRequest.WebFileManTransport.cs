/*
 * Gives the Web File Manager subroutines a connection and a parameter source built on this
 * FSRequest, and turns the NAS's JSON answers into OperationResult. theArpcHttp and
 * theFSCmdStorage are each created on first use and reused for the rest of the request, so
 * FSCmdStorage's position in the compress list carries over between calls. A request goes out
 * through ArpcHttp, which copies the transport's result into OperationResult and hands back the
 * body as text or null. GetWebFmCommonResponse parses that text, and fsGetSuccStatus turns the
 * parsed status into gcTRUE or gcFALSE plus a matching OperationResult. The static path helpers
 * split paths on both '/' and '\'.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.Result;
using QtsHttp.FileStation.Result.Collections;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.FileStationNasSystem.RequestCTX;
using QtsHttp.Json.Parser;
using QtsHttp.TransBridge;

namespace QtsHttp.FileStation.Request
{
    /// <summary>
    /// What the Web File Manager subroutines (FSRequest.WebFileManSubroutines.cs) send their requests through: the connection and
    /// session of this request (theArpcHttp), the parameters the caller handed in (theFSCmdStorage) and the
    /// handling of the NAS's answer.
    /// </summary>
    public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// Int flags that fsGetSuccStatus returns in place of a bool.
        /// </summary>
        private const int gcFALSE = 0;
        private const int gcTRUE = 1;
        /// <summary>
        /// Row count of a transcode table without records
        /// </summary>
        private const uint gcNO_MATCHED_RECORD = 0;
        /// <summary>
        /// Share folder for temporary uploads; uploads to it go through cgi_temp_upload.cgi
        /// </summary>
        private const string gcSHARE_TMP_DIR = "/.@upload_cache";

        private ArpcHttp webFmArpcHttp;
        private FSCmdStorage webFmCmdStorage;

        private ArpcHttp theArpcHttp
        {
            // Built once with this request as its owner; every later access returns the same
            // instance.
            get { return webFmArpcHttp ?? (webFmArpcHttp = new ArpcHttp(this)); }
        }

        private FSCmdStorage theFSCmdStorage
        {
            // Same lazy single instance as theArpcHttp. It holds the compress-list cursor, so a
            // new instance would start the list over.
            get { return webFmCmdStorage ?? (webFmCmdStorage = new FSCmdStorage(this)); }
        }

        /// <summary>
        /// Parses the NAS's JSON answer; null when there is no answer or it is not JSON of that form.
        /// </summary>
        private static ResultWebFileManCommonResponse GetWebFmCommonResponse(string answer)
        {
            // An empty body, including the null that ReadAnswer returns for a failed request,
            // gives null without parsing.
            if (string.IsNullOrEmpty(answer))
            {
                return null;
            }
            try
            {
                return JsonParser.Deserialize<ResultWebFileManCommonResponse>(answer);
            }
            catch (SerializationException)
            {
                // Text that is not JSON of this shape gives null instead of an exception; other
                // exception types are not caught here.
                return null;
            }
        }

        /// <summary>
        /// gcTRUE when the NAS answered with success; otherwise gcFALSE, and the request's result tells why.
        /// </summary>
        private static int fsGetSuccStatus(FSRequest request, ResultWebFileManCommonResponse result)
        {
            // Success needs a parsed answer whose status equals QTypeDef.Q_OK, and it overwrites
            // any earlier OperationResult with Success.
            if (result != null && result.status == QTypeDef.Q_OK)
            {
                request.OperationResult = APIResult.Success;
                return gcTRUE;
            }
            // When nothing was parsed, a transport failure already in OperationResult, such as
            // FailureNetworkTimeout, is kept, so the caller still sees why the request failed.
            if (result != null)
            {
                // Known NAS status codes get their own result: 2 gives FailureFileExist, 4 gives
                // FailureFilePermissionDenied and 5 gives FailureFileNotExist. Any other status,
                // such as 3, becomes plain Failure.
                switch (result.status)
                {
                    case 2:
                        request.OperationResult = APIResult.FailureFileExist;
                        break;
                    case 4:
                        request.OperationResult = APIResult.FailureFilePermissionDenied;
                        break;
                    case 5:
                        request.OperationResult = APIResult.FailureFileNotExist;
                        break;
                    default:
                        request.OperationResult = APIResult.Failure;
                        break;
                }
            }
            else if (request.OperationResult == APIResult.Success)
            {
                // the request went through, but the answer is not one of the NAS's JSON answers
                request.OperationResult = APIResult.Failure;
            }
            return gcFALSE;
        }

        private static void fsWriteToStdout(FSRequest request, string message)
        {
            // The operation's name is the category, so lines from different operations can be told
            // apart in the debug output.
            Debug.WriteLine(message, request.lOperation.ToString());
        }

        private static string GenerateStrError(FSRequest request, ResultWebFileManCommonResponse result)
        {
            // For example, a Copy refused with status 4, after fsGetSuccStatus has mapped it,
            // reads "Copy failed: the NAS answered status 4 (FailureFilePermissionDenied)".
            string reason = result == null ? "no valid answer from the NAS" : "the NAS answered status " + result.status;
            return request.lOperation + " failed: " + reason + " (" + request.OperationResult + ")";
        }

        /// <summary>
        /// The folder the files to compress are in, written the way the NAS writes paths.
        /// </summary>
        private static string fsGetCompressSrcPath(string srcDir)
        {
            // Backslashes become slashes and trailing slashes are cut. \Public\docs\ gives
            // "/Public/docs", while "/" or an empty string, cut to nothing, gives "/".
            string path = srcDir.Replace('\\', '/').TrimEnd('/');
            return path.Length == 0 ? "/" : path;
        }

        /// <summary>
        /// The name of a file to compress, without the folder it may be given with.
        /// </summary>
        private static string fsGetCompressSrcFile(string srcName)
        {
            return WebFmPathName(srcName);
        }

        /// <summary>
        /// The name of the archive to create, without the folder it may be given with.
        /// </summary>
        private static string fsGetCompressDstFile(string dstName)
        {
            return WebFmPathName(dstName);
        }

        private static string WebFmPathDir(string path)
        {
            // A separator at index 0 keeps the root. "/Public/a.zip" gives "/Public", "/a.zip"
            // gives "/", and a name without a separator gives an empty string.
            int cut = path.LastIndexOfAny(new[] { '/', '\\' });
            return cut < 0 ? "" : path.Substring(0, cut == 0 ? 1 : cut);
        }

        private static string WebFmPathName(string path)
        {
            // With no separator, LastIndexOfAny returns -1, so the whole string is kept; a path
            // that ends in a separator gives an empty name.
            return path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        /// <summary>
        /// The connection of this request: HostName/PortNum/IsSecureConn, the sid the caller handed in, and QtsWebSocket.
        /// </summary>
        private sealed class ArpcHttp
        {
            /// <summary>
            /// Every value is read from the owning request at call time, so changes to HostName or
            /// RequestParam after creation are seen.
            /// </summary>
            private readonly FSRequest owner;

            public ArpcHttp(FSRequest owner)
            {
                this.owner = owner;
            }

            public string GetHost()
            {
                return owner.HostName;
            }

            public string GetPort()
            {
                return owner.PortNum.ToString();
            }

            public bool GetUseHTTPS()
            {
                return owner.IsSecureConn;
            }

            public Task<ResultArpcResponse> getSid()
            {
                string sid;
                // A sid in RequestParam wins over FSSid, as in SessionId. The returned task has
                // already completed, so awaiting it does not wait.
                if (owner.RequestParam == null || !owner.RequestParam.TryGetValue("sid", out sid))
                {
                    sid = owner.FSSid;
                }
                return Task.FromResult(new ResultArpcResponse { sid = sid });
            }

            public string getSidFromArpcResponse(ResultArpcResponse response)
            {
                // A missing response or sid gives an empty string, which Uri.EscapeDataString
                // accepts; null would make it throw.
                return response == null || response.sid == null ? "" : response.sid;
            }

            /// <summary>
            /// POSTs data and returns the answer's body; null when the request failed (OperationResult tells how).
            /// HttpSocketComponent sends every POST as application/x-www-form-urlencoded; charset=UTF-8, the
            /// only contentType the subroutines use.
            /// </summary>
            public async Task<string> RequestPOST(string url, string data, string contentType)
            {
                // The data is sent as given, and ReadAnswer then decides between the body text and
                // null.
                Stream answer = await owner.QtsWebSocket.SendHttpRequestAsync("POST", url, data);
                return await ReadAnswer(answer);
            }

            /// <summary>
            /// Uploads content as the multipart file destDir/tempName. The XML parameters and the sid go in the
            /// query string, as the multipart body only has room for the file.
            /// </summary>
            public async Task<string> PerformMultipartUploadRequest(string url, string destDir, string origName, string tempName, byte[] content, ulong offset, string parameters)
            {
                string sid = getSidFromArpcResponse(await getSid());
                // The separator depends on whether url already has a query: ".../x.cgi" gets
                // "?sid=...", while ".../x.cgi?func=a" gets "&sid=...". Both values are
                // percent-escaped.
                string uploadUrl = url + (url.IndexOf('?') < 0 ? "?" : "&") + "sid=" + Uri.EscapeDataString(sid)
                    + "&parameters=" + Uri.EscapeDataString(parameters);
                // The whole content goes up in this one request. destDir + "/" + tempName names
                // the file on the NAS, and offset is passed to the transport along with it.
                Stream upload = new MemoryStream(content);
                Stream answer = await owner.QtsWebSocket.SendHttpRequestForUploadAsync("POST", uploadUrl, upload, destDir + "/" + tempName, offset);
                return await ReadAnswer(answer);
            }

            private async Task<string> ReadAnswer(Stream answer)
            {
                // OperationResult is taken from the transport first, so even a null answer leaves
                // the transport's reason in place for fsGetSuccStatus.
                owner.OperationResult = owner.QtsWebSocket.RequestOperation;
                if (answer == null || owner.OperationResult != APIResult.Success)
                {
                    return null;
                }
                // The body is decoded as UTF-8, and the stream is disposed after it has been read
                // to the end.
                using (StreamReader reader = new StreamReader(answer, Encoding.UTF8))
                {
                    return await reader.ReadToEndAsync();
                }
            }
        }

        /// <summary>
        /// What a Web File Manager subroutine works on, read from RequestParam/RequestParam1 under the keys the
        /// callers set for the operation (lOperation).
        /// </summary>
        private sealed class FSCmdStorage
        {
            /// <summary>
            /// Prefix stripped from each entry of compressFileNameList.
            /// </summary>
            private const string CompressFileTag = "compress_file=";
            private readonly FSRequest owner;
            /// <summary>
            /// Index of the next compress name that getWebFileSrcName hands out. It only grows, and
            /// the modulo wraps it onto the list.
            /// </summary>
            private int compressNameCursor;

            public FSCmdStorage(FSRequest owner)
            {
                this.owner = owner;
            }

            public string getWebFileSrcDir()
            {
                // The source folder's key depends on the operation. For extract and chunked-upload
                // operations the folder is cut from a full file path, e.g. "/Public/x.zip" gives
                // "/Public".
                switch (owner.lOperation)
                {
                    case QTSHTTPOperationFS.CompressFiles:
                        return Param("compressFilePath");
                    case QTSHTTPOperationFS.ListContentsExtractedFile:
                    case QTSHTTPOperationFS.ExtractedFile:
                        return WebFmPathDir(Param("ExtractedFile"));
                    case QTSHTTPOperationFS.AddVideoTransCode:
                        return Param("VideoTranscodeFilePath");
                    case QTSHTTPOperationFS.ChunkedUpload:
                    case QTSHTTPOperationFS.DeleteChunkedUploadFile:
                        return WebFmPathDir(Param("UploadFilePath"));
                    default:
                        return Param("folderpath");
                }
            }

            public string getWebFileSrcName()
            {
                switch (owner.lOperation)
                {
                    case QTSHTTPOperationFS.CompressFiles:
                        // FSRequest.WebFileManSubroutines.cs asks once for each source_fileN, so the entries of the list come in turn
                        string[] names = CompressFileNames();
                        // The list "compress_file=a&compress_file=b" gives a, then b, then a again
                        // on a third call; an empty list gives an empty name and leaves the cursor
                        // alone.
                        return names.Length == 0 ? "" : names[compressNameCursor++ % names.Length];
                    case QTSHTTPOperationFS.ListContentsExtractedFile:
                    case QTSHTTPOperationFS.ExtractedFile:
                        return WebFmPathName(Param("ExtractedFile"));
                    case QTSHTTPOperationFS.AddVideoTransCode:
                        return Param("VideoTranscodeFileName");
                    case QTSHTTPOperationFS.ChunkedUpload:
                    case QTSHTTPOperationFS.DeleteChunkedUploadFile:
                        return WebFmPathName(Param("UploadFilePath"));
                    default:
                        return Param("filename");
                }
            }

            public uint getWebFileSrcTotal()
            {
                if (owner.lOperation == QTSHTTPOperationFS.CompressFiles)
                {
                    return (uint)CompressFileNames().Length;
                }
                // A missing totalFileNum reads as 0.
                return (uint)Param1("totalFileNum");
            }

            public string getWebFileDstDir()
            {
                switch (owner.lOperation)
                {
                    case QTSHTTPOperationFS.CompressFiles:
                        return Param("compressFilePath");
                    case QTSHTTPOperationFS.AddVideoTransCode:
                        return Param("VideoTranscodeFilePath");
                    case QTSHTTPOperationFS.DeleteVideoTransCode:
                        return Param("DeleteVideoTranscodeFilePath");
                    case QTSHTTPOperationFS.ChunkedUpload:
                        return WebFmPathDir(Param("UploadDestFilePath"));
                    case QTSHTTPOperationFS.DeleteChunkedUploadFile:
                        return Param("UploadTempPath");
                    default:
                        return Param("destPath");
                }
            }

            public string getWebFileDstName()
            {
                return Param(DstNameKey());
            }

            public void setWebFileDstName(string name)
            {
                // Writes under the same operation-dependent key that getWebFileDstName reads, so a
                // later read returns this name.
                owner.RequestParam[DstNameKey()] = name;
            }

            public uint getWebFileDstTotal()
            {
                // 1 when a destination name is set and 0 when it is empty; there is never more
                // than one destination.
                return getWebFileDstName().Length == 0 ? 0u : 1u;
            }

            public bool getWebFileIsFolder()
            {
                return Param1("isFolder") != 0;
            }

            public string getWebFileCompressType()
            {
                return Param("compressFormat");
            }

            public uint getWebFileCompressLevel()
            {
                CompressLevel level;
                // The name is matched without regard to case. When it does not parse, TryParse
                // leaves the enum's zero value, which is returned as 0.
                Enum.TryParse(Param("compressLevel"), true, out level);
                return (uint)level;
            }

            public string getWebFilePassword()
            {
                return Param("password");
            }

            public uint getWebFileSplitSize()
            {
                return (uint)Param1("splitSize");
            }

            public string getWebFileModifyTime()
            {
                // The number is sent as its decimal text, and as "0" when missing.
                return Param1("modifyTime").ToString();
            }

            public string getWebFileEncodeType()
            {
                return Param("encodename");
            }

            public bool getWebFileOverwrite()
            {
                // ExtractedFile reads the key "overWrite" and every other operation reads
                // "overwrite"; any non-zero value means true.
                return Param1(owner.lOperation == QTSHTTPOperationFS.ExtractedFile ? "overWrite" : "overwrite") != 0;
            }

            public string getWebFileUploadID()
            {
                return Param("UploadID");
            }

            public string getWebFileChunkUploadType()
            {
                string type = Param("ChunkUploadType");
                // An absent or empty type falls back to "standard".
                return type.Length == 0 ? "standard" : type;
            }

            private string DstNameKey()
            {
                switch (owner.lOperation)
                {
                    case QTSHTTPOperationFS.CompressFiles:
                        return "compressName";
                    case QTSHTTPOperationFS.AddVideoTransCode:
                        return "VideoTranscodeFileName";
                    case QTSHTTPOperationFS.DeleteVideoTransCode:
                        return "DeleteVideoTranscodeFileName";
                    case QTSHTTPOperationFS.ChunkedUpload:
                        return "UploadDestFileName";
                    default:
                        return "destfilename";
                }
            }

            /// <summary>
            /// The names in compressFileNameList ("compress_file=a&amp;compress_file=b")
            /// </summary>
            private string[] CompressFileNames()
            {
                // Entries are split on '&', the prefix is removed where present, empty entries are
                // dropped and percent-escapes are decoded. For example,
                // "compress_file=a%20b&&compress_file=c" gives "a b" and "c".
                return Param("compressFileNameList").Split('&')
                    .Select(entry => entry.StartsWith(CompressFileTag) ? entry.Substring(CompressFileTag.Length) : entry)
                    .Where(name => name.Length > 0)
                    .Select(name => Uri.UnescapeDataString(name))
                    .ToArray();
            }

            private string Param(string key)
            {
                string value;
                // A missing dictionary, a missing key and a null value all read as an empty
                // string, so the getters never return null.
                return owner.RequestParam != null && owner.RequestParam.TryGetValue(key, out value) && value != null ? value : "";
            }

            private ulong Param1(string key)
            {
                ulong value;
                // A missing dictionary or key reads as 0.
                return owner.RequestParam1 != null && owner.RequestParam1.TryGetValue(key, out value) ? value : 0;
            }
        }
    }
}
