/*
 * Lets a FileStation request cancel a running compress job and list the entries inside an archive
 * file. Each method builds a CGI URL from HostName, PortNum and an http or https scheme chosen by
 * IsSecureConn, adds a random GUID segment, and sends it as a GET through QtsWebSocket. The two
 * listing methods read sid, ExtractedFile, Sort and SortDir from RequestParam and startIndex and
 * limit from RequestParam1. On success they set ExtractFileCount and append entries to
 * vExtractFileList. The callback version reports every outcome through HttpFSResponseCallback,
 * while the Task version throws for server-side failures and leaves transport failures in
 * OperationResult.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;
using QtsHttp.Json.Parser;
using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.TransBridge;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStation.JsonResponse;
using System.Runtime.Serialization.Json;
using QtsHttp.FileStaion;
using System.IO;

namespace QtsHttp.FileStation.Request
{
    public partial class FSRequest : FSRequestBase
    {
        public async Task RequestCompressFileCancel(string strSid)
        {

            // Assigns a new CancellationTokenSource to QtsWebSocket.RequestCancel before anything
            // is sent, replacing whatever source was stored there.
            QtsWebSocket.RequestCancel = new CancellationTokenSource();
            string strHostnamePort;
            string strURL;
            string responseValue;
            
            HttpRequestWebFileManCGI webFileCgi;

            strURL = string.Empty;
            strHostnamePort = string.Empty;
            responseValue = string.Empty;
            webFileCgi = new HttpRequestWebFileManCGI();

            if (IsSecureConn)
            {
                // HOSTNAME_PORT is formatted with the scheme, HostName and PortNum; the two
                // branches differ only in the scheme string.
                strHostnamePort = webFileCgi.HOSTNAME_PORT;
                strHostnamePort = String.Format(strHostnamePort, "https://", HostName, PortNum);
            }
            else
            {
                strHostnamePort = webFileCgi.HOSTNAME_PORT;
                strHostnamePort = String.Format(strHostnamePort, "http://", HostName, PortNum);
            }

            strURL = webFileCgi.CANCEL_COMPRESS;
            // The cancel URL is filled with the host prefix, the CGI path, the session id and
            // FSProcessid, which identifies the compress job to stop.
            strURL = String.Format(strURL, strHostnamePort, webFileCgi.FS_REQUEST_CGI, strSid, FSProcessid);
            // The 32-character hex GUID makes every request URL different, even when the same
            // cancel is sent twice.
            strURL = strURL + "&" + Guid.NewGuid().ToString("N");
           

            Stream answerStream = await QtsWebSocket.SendHttpRequestAsync("GET", strURL,"");
            
            // OperationResult is taken from QtsWebSocket.RequestOperation as it stands after the
            // await. The body read below is never parsed, so this transport status is the only
            // result the cancel reports.
            OperationResult = QtsWebSocket.RequestOperation;

            // The body is drained to the end and the stream disposed; its text is not inspected.
            using (StreamReader reader = new StreamReader(answerStream, Encoding.UTF8))
            {
                responseValue = await reader.ReadToEndAsync();
                answerStream.Dispose();
            }
            
            return;

        }
        /// <summary>
        /// Declared async void, so callers cannot await it or catch its exceptions; the outcome
        /// arrives only through HttpFSResponseCallback with APIType.ListContentsExtractedFile.
        /// </summary>
        public async void RequestListExtractDirectoryFiles()
        {
            // OperationResult is reset first, so a status left over from an earlier request cannot
            // leak into this one.
            OperationResult = APIResult.Success;
            string strSid;
            string strHostnamePort;
            string strURL;
            string responseValue;
            string strExtractedFile;
            string strSortDir, strSort;
            ulong strStartIndex, strLimit;
            ResponseCTX responseCTX = new ResponseCTX();
            
            strSid = string.Empty;
            strHostnamePort = string.Empty;
            strURL = string.Empty;
            responseValue = string.Empty;
            strExtractedFile = string.Empty;
            strSortDir = string.Empty; strSort = string.Empty;
            strStartIndex = 0; strLimit = 0;

            // A missing key keeps its default: an empty string for the text values and 0 for
            // startIndex and limit.
            if (RequestParam.ContainsKey("sid"))
            {
                strSid = RequestParam["sid"];
            }
            if (RequestParam.ContainsKey("ExtractedFile"))
            {
                strExtractedFile = RequestParam["ExtractedFile"];
            }
            if (RequestParam.ContainsKey("Sort"))
            {
                strSort = RequestParam["Sort"];
            }
            if (RequestParam.ContainsKey("SortDir"))
            {
                strSortDir = RequestParam["SortDir"];
            }
            if (RequestParam1.ContainsKey("startIndex"))
            {
                strStartIndex = RequestParam1["startIndex"];
            }
            if (RequestParam1.ContainsKey("limit"))
            {
                strLimit = RequestParam1["limit"];
            }
            // EscapeDataString percent-encodes the archive path so it fits into one query value;
            // for example "/Public/a b.zip" becomes "%2FPublic%2Fa%20b.zip".
            strExtractedFile = Uri.EscapeDataString(strExtractedFile);
            
            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();


            if (IsSecureConn)
            {
                strHostnamePort = webFileCgi.HOSTNAME_PORT;
                strHostnamePort = String.Format(strHostnamePort, "https://", HostName, PortNum);
                strURL = webFileCgi.POST_LISTCONTENT_EXTRACTEDFILE;
                // The format arguments, in order, are the host prefix, CGI path, sid, escaped
                // archive path, start index, limit, sort field and sort direction. The request is
                // sent as a GET despite the template's name.
                strURL = String.Format(strURL, strHostnamePort, webFileCgi.FS_REQUEST_CGI, strSid, strExtractedFile, strStartIndex, strLimit, strSort, strSortDir);
            }
            else
            {
                strHostnamePort = webFileCgi.HOSTNAME_PORT;
                strHostnamePort = String.Format(strHostnamePort, "http://", HostName, PortNum);
                strURL = webFileCgi.POST_LISTCONTENT_EXTRACTEDFILE;
                strURL = String.Format(strURL, strHostnamePort, webFileCgi.FS_REQUEST_CGI, strSid, strExtractedFile,strStartIndex, strLimit,strSort,strSortDir);
            }
            strURL = strURL + "&" + Guid.NewGuid().ToString("N");
            
            // The lambda receives the response stream; every path through it ends in exactly one
            // HttpFSResponseCallback call.
            await QtsWebSocket.SendHttpRequestAsync("GET", strURL, "",
                async (sender, returenResponse) =>
                {
                    OperationResult = QtsWebSocket.RequestOperation;
                    
                    // Timeout, abort and generic failure end the callback at once: the listener
                    // gets that status and vExtractFileList is left unchanged.
                    if (OperationResult == APIResult.FailureNetworkTimeout ||
                       OperationResult == APIResult.SuccessAbort || OperationResult == APIResult.Failure)
                    {
                        responseCTX.lResult = OperationResult;
                        responseCTX.eAPIType = APIType.ListContentsExtractedFile;
                        responseCTX.lpData = ExtData;
                        responseCTX.fsRequest = this;
                        HttpFSResponseCallback(responseCTX);
                        return;
                    }

                    // The try covers reading, deserializing and converting the entries. Any
                    // exception, such as malformed JSON or a size Convert.ToInt64 rejects, becomes
                    // Failure and still reaches the callback below.
                    try
                    {
                    using (StreamReader reader = new StreamReader(returenResponse, Encoding.UTF8))
                    {
                        responseValue = await reader.ReadToEndAsync();

                    }
                    returenResponse.Dispose();

                    QtsHttp.FileStation.JsonResponse.ListExtractFileResponse jResponse = JsonParser.Deserialize<QtsHttp.FileStation.JsonResponse.ListExtractFileResponse>(responseValue);
                    
                    if (jResponse == null)
                    {
                        OperationResult = APIResult.Failure;
                    }
                    else
                    {
                               
                        // Status 5 and status 4 are checked before datas. Any other status with a
                        // non-null datas is treated as success.
                        if (jResponse.status == 5)
                        {
                            OperationResult = APIResult.FailureFileNotExist;
                        }
                        else if (jResponse.status == 4)
                        {
                            OperationResult = APIResult.FailureFilePermissionDenied;
                        }
                        else if (jResponse.datas == null)
                        {
                            OperationResult = APIResult.Failure;
                        }
                        else
                        {
                            // ExtractFileCount is taken from the server's total field rather than
                            // counted from datas.
                            ExtractFileCount = jResponse.total;
                            foreach (var items in jResponse.datas)
                            {

                                ExtractEntry fsEntry = new ExtractEntry();

                            
                                fsEntry.FileName = items.filename;


                                // Only isfolder equal to 1 marks a directory; any other value
                                // marks a file.
                                if (items.isfolder == 1)
                                    fsEntry.IsDir = true;
                                else
                                    fsEntry.IsDir = false;

                                // Convert.ToInt64 turns filesize and compress_size into longs. If
                                // it throws partway through the loop, the entries already appended
                                // stay in vExtractFileList while the result becomes Failure.
                                fsEntry.FileSize = Convert.ToInt64(items.filesize);
                                fsEntry.CompressFileSize = Convert.ToInt64(items.compress_size);
                                
                                fsEntry.ModifyTime = items.mt;
                        
                                // Entries are appended in the order the server returns them.
                                vExtractFileList.Add(fsEntry);

                            }

                            OperationResult = APIResult.Success;
                        }
                    }
                    }
                    catch (Exception)
                    {
                        OperationResult = APIResult.Failure;
                    }

                    // One shared exit for success, JSON failures and conversion failures; lpData
                    // hands ExtData back to the listener unchanged.
                    responseCTX.lResult = OperationResult;
                    responseCTX.eAPIType = APIType.ListContentsExtractedFile;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;
                    HttpFSResponseCallback(responseCTX);
                });

            
            return;

        }
        /// <summary>
        /// This is the awaitable twin of RequestListExtractDirectoryFiles, with the same parameters
        /// and URL. Instead of a callback, it reports server-side failures as exceptions.
        /// </summary>
        public async Task RequestListExtractDirectoryFilesAsync()
        {
            OperationResult = APIResult.Success;

            string strSid;
            string strHostnamePort;
            string strURL;
            string responseValue;
            string strExtractedFile;
            string strSortDir, strSort;
            ulong strStartIndex, strLimit;
            
            strSid = string.Empty;
            strHostnamePort = string.Empty;
            strURL = string.Empty;
            responseValue = string.Empty;
            strExtractedFile = string.Empty;
            strSortDir = string.Empty; strSort = string.Empty;
            strStartIndex = 0; strLimit = 0;

            if (RequestParam.ContainsKey("sid"))
            {
                strSid = RequestParam["sid"];
            }
            if (RequestParam.ContainsKey("ExtractedFile"))
            {
                strExtractedFile = RequestParam["ExtractedFile"];
            }
            if (RequestParam.ContainsKey("Sort"))
            {
                strSort = RequestParam["Sort"];
            }
            if (RequestParam.ContainsKey("SortDir"))
            {
                strSortDir = RequestParam["SortDir"];
            }
            if (RequestParam1.ContainsKey("startIndex"))
            {
                strStartIndex = RequestParam1["startIndex"];
            }
            if (RequestParam1.ContainsKey("limit"))
            {
                strLimit = RequestParam1["limit"];
            }
            strExtractedFile = Uri.EscapeDataString(strExtractedFile);

            
             
            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();

            if (IsSecureConn)
            {
                strHostnamePort = webFileCgi.HOSTNAME_PORT;
                strHostnamePort = String.Format(strHostnamePort, "https://", HostName, PortNum);
                strURL = webFileCgi.POST_LISTCONTENT_EXTRACTEDFILE;
                strURL = String.Format(strURL, strHostnamePort, webFileCgi.FS_REQUEST_CGI, strSid, strExtractedFile, strStartIndex, strLimit, strSort,strSortDir);
            }
            else
            {
                strHostnamePort = webFileCgi.HOSTNAME_PORT;
                strHostnamePort = String.Format(strHostnamePort, "http://", HostName, PortNum);
                strURL = webFileCgi.POST_LISTCONTENT_EXTRACTEDFILE;
                strURL = String.Format(strURL, strHostnamePort, webFileCgi.FS_REQUEST_CGI, strSid, strExtractedFile, strStartIndex, strLimit, strSort, strSortDir);
            }
            strURL = strURL + "&" + Guid.NewGuid().ToString("N");
            
         
           
            Stream answerStream = await QtsWebSocket.SendHttpRequestAsync("GET", strURL, "");
            
            // For a timeout, abort or generic failure, the method returns normally without
            // throwing. Callers must check OperationResult to tell these cases apart from success.
            OperationResult = QtsWebSocket.RequestOperation;
            if (OperationResult == APIResult.FailureNetworkTimeout ||
               OperationResult == APIResult.SuccessAbort || OperationResult == APIResult.Failure)
            {
                return;
            }

            using (StreamReader reader = new StreamReader(answerStream, Encoding.UTF8))
            {
                responseValue = await reader.ReadToEndAsync();

            }
            answerStream.Dispose();

            // Exceptions from reading the stream or from deserializing are not caught here, so
            // they propagate to the awaiting caller.
            QtsHttp.FileStation.JsonResponse.ListExtractFileResponse jResponse = JsonParser.Deserialize<QtsHttp.FileStation.JsonResponse.ListExtractFileResponse>(responseValue);
                    
            // A null parse result becomes QNAPIResultFailException. Status 5 becomes
            // QNfileNotExistException, status 4 becomes QNfilePermissionDeniedException, and a
            // missing datas also becomes QNAPIResultFailException.
            if (jResponse == null)
            {
                throw new QNAPIResultFailException();
            }

            if (jResponse.status == 5)
            {
                throw new QNfileNotExistException();
            }
            else if (jResponse.status == 4)
            {
                throw new QNfilePermissionDeniedException();
            }
            else if (jResponse.datas == null)
            {
                throw new QNAPIResultFailException();
            }

            ExtractFileCount = jResponse.total;
            foreach (var items in jResponse.datas)
            {

                ExtractEntry fsEntry = new ExtractEntry();

                fsEntry.FileName = items.filename;
                
                if (items.isfolder == 1)
                    fsEntry.IsDir = true;
                else
                    fsEntry.IsDir = false;

                // An unconvertible size throws straight to the caller, and entries added earlier
                // in the loop remain in vExtractFileList.
                fsEntry.FileSize = Convert.ToInt64(items.filesize);
                fsEntry.CompressFileSize = Convert.ToInt64(items.compress_size);
                                
                fsEntry.ModifyTime = items.mt;
                        
                vExtractFileList.Add(fsEntry);

            }

            // Success is set only after every entry has been appended.
            OperationResult = APIResult.Success;
           
            return;

        }
    }
}
