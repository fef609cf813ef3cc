/*
 * Builds and sends file-station requests to the NAS over HTTP for three jobs: listing transcode
 * entries, fetching the NAS domain and IP list, and extracting an archive. Every method follows
 * the same path: check HasLogin, fill a RequestCTX from ServerInfo, AgentName, TimeOutMillSec and
 * Sid plus operation-specific parameters, wrap it in an FSRequest, add it to the shared
 * FSRequestList under LockingVar, then await Send. Methods that take a caller's
 * CancellationTokenSource throw on missing login, run Send inside try/finally, and take the
 * request off FSRequestList before returning. Overloads that take an AsyncResponseCallback return
 * null instead of throwing, hand back the FSRequest as IRequestBase on success, and do not remove
 * it from the list here.
 */
using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStation;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStaion;
using QtsHttp.FileStationNasSystem.RequestCTX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Threading;

namespace QtsHttp.ServerAPI
{
    public partial class QtsHttpFileStation : IQtsHttpFileStation
    {
        /// <summary>
        /// Sends one GetTranscodeList request naming every file in fileList under
        /// strTranscodeFilePath. Returns whatever ResponseFileList parses when Send reports
        /// Success; on any other result it returns the empty list created below, never null. Throws
        /// QNnotAuthorizationException before building anything when not logged in.
        /// </summary>
        public async Task<List<FileEntry>> TranscodeList(string strTranscodeFilePath, int totalFileNum, List<FileEntry> fileList, CancellationTokenSource reqCancellation)
        {
            APIResult sendResult = APIResult.Failure;
            if (HasLogin == false) throw new QNnotAuthorizationException();

            RequestCTX fsReqCTX = new RequestCTX();
            fsReqCTX.bAsync = false;
            fsReqCTX.lOperation = QTSHTTPOperationFS.GetTranscodeList;
            fsReqCTX.lPortNum = this.ServerInfo.PortNumber;
            fsReqCTX.strHostName = this.ServerInfo.HostName;
            fsReqCTX.strUserName = this.ServerInfo.UserName;
            fsReqCTX.strPassword = this.ServerInfo.Password;
            fsReqCTX.bIsSecureConn = this.ServerInfo.IsSecureMode;
            fsReqCTX.strRequestAgentName = this.AgentName;
            fsReqCTX.nTimeOutMilliseconds = this.TimeOutMillSec;
            fsReqCTX.cancellationToken = reqCancellation;
            fsReqCTX.RequestParam = new Dictionary<String, String>();
            fsReqCTX.RequestParam.Add("sid", this.Sid);
            fsReqCTX.RequestParam.Add("TranscodeFilePath", strTranscodeFilePath);
            // Joins the escaped names into one query fragment with '&' only between entries, so no
            // trailing '&' is added. For names "a b" and "c" the result is
            // "filename=a%20b&filename=c". An empty fileList leaves the fragment empty.
            String strTranscodeFileNameList = String.Empty;
            int cnum = 0;
            foreach (FileEntry m in fileList)
            {
                cnum++;
                // cnum counts 1-based, so equality with Count marks the last entry, which is
                // written without the separator.
                if(!(cnum == fileList.Count))
                    strTranscodeFileNameList = strTranscodeFileNameList + "filename=" + Uri.EscapeDataString(m.FileName) + "&";
                else
                    strTranscodeFileNameList = strTranscodeFileNameList + "filename=" + Uri.EscapeDataString(m.FileName);
            }
            fsReqCTX.RequestParam.Add("TranscodeFileNameList", strTranscodeFileNameList);
            fsReqCTX.RequestParam1 = new Dictionary<String, UInt64>();
            // The caller's count travels as a separate numeric parameter, apart from the name
            // list, and is not checked against fileList.Count.
            fsReqCTX.RequestParam1.Add("totalFileNum", (UInt64)totalFileNum);
            fsReqCTX.objExtData = null;
            fsReqCTX.HttpFSSyncProgressCallback = null;
            fsReqCTX.HttpFSResponseCallback = null;

            FSRequest fsRequest = new FSRequest(fsReqCTX);
            // FSRequestList is shared by every call on this instance, so adding and removing
            // happen under the same LockingVar lock.
            lock (LockingVar)
            {
                this.FSRequestList.Add(fsRequest);
            }
            // Starting from an empty list means a non-Success result yields an empty list instead
            // of null.
            List<FileEntry> transcodeFileList = new List<FileEntry>();
            try
            {
                sendResult = await fsRequest.Send();
                if (sendResult == APIResult.Success)
                {
                    transcodeFileList = fsRequest.ResponseFileList();
                }
            }
            catch (Exception e)
            {
                // Exceptions from Send reach the caller, and the finally block below still
                // unregisters the request first.
                throw e;
            }
            finally
            {
                if (fsRequest != null)
                {
                    lock (LockingVar)
                    {
                        // Searches for this call's own request and removes only that entry. The
                        // break directly after Remove matters: continuing a foreach over a List
                        // after changing it throws InvalidOperationException.
                        foreach (FSRequest _fsRequest in this.FSRequestList)
                        {
                            if (_fsRequest == fsRequest)
                            {
                                this.FSRequestList.Remove(_fsRequest);
                                fsRequest = null;
                                break;
                            }
                        }
                    }
                }
            } //finally
            return transcodeFileList;
        }

        /// <summary>
        /// Blocking form of the GetDomainIPList query; it sends only the sid. On Success it returns
        /// ResponseNASInfo, otherwise a freshly constructed NASInfo, so callers never receive null.
        /// </summary>
        public async Task<NASInfo> NasDomainIPList(CancellationTokenSource reqCancellation)
        {
            APIResult sendResult = APIResult.Failure;
            if (HasLogin == false) throw new QNnotAuthorizationException();

            RequestCTX fsReqCTX = new RequestCTX();
            fsReqCTX.bAsync = false;
            fsReqCTX.lOperation = QTSHTTPOperationFS.GetDomainIPList;
            fsReqCTX.lPortNum = this.ServerInfo.PortNumber;
            fsReqCTX.strHostName = this.ServerInfo.HostName;
            fsReqCTX.strUserName = this.ServerInfo.UserName;
            fsReqCTX.strPassword = this.ServerInfo.Password;
            fsReqCTX.bIsSecureConn = this.ServerInfo.IsSecureMode;
            fsReqCTX.strRequestAgentName = this.AgentName;
            fsReqCTX.nTimeOutMilliseconds = this.TimeOutMillSec;
            fsReqCTX.cancellationToken = reqCancellation;
            fsReqCTX.RequestParam = new Dictionary<String, String>();
            fsReqCTX.RequestParam.Add("sid", this.Sid);
            fsReqCTX.RequestParam1 = new Dictionary<String, UInt64>();
            fsReqCTX.objExtData = null;
            fsReqCTX.HttpFSSyncProgressCallback = null;
            fsReqCTX.HttpFSResponseCallback = null;

            FSRequest fsRequest = new FSRequest(fsReqCTX);
            lock (LockingVar)
            {
                this.FSRequestList.Add(fsRequest);
            }
            NASInfo nasinfo = new NASInfo();
            try
            {
                sendResult = await fsRequest.Send();
                if(sendResult == APIResult.Success)
                {
                    nasinfo = fsRequest.ResponseNASInfo();
                }
            }
            catch(Exception e)
            {
                throw e;
            }
            finally
            {
                if (fsRequest != null)
                {
                    lock (LockingVar)
                    {
                        // Same lookup and single removal as in TranscodeList. The break again
                        // stops enumeration right after the list is changed.
                        foreach (FSRequest _fsRequest in this.FSRequestList)
                        {
                            if (_fsRequest == fsRequest)
                            {
                                this.FSRequestList.Remove(_fsRequest);
                                fsRequest = null;
                                break;
                            }
                        }
                    }
                }                
            } //finally
            return nasinfo;
        }
        /// <summary>
        /// Callback form of the domain/IP query. It returns null when not logged in or when Send
        /// does not report Success. It creates its own CancellationTokenSource, so the caller has
        /// no cancellation handle except through the returned request. objExtData and
        /// pfHttpFSCallback are stored on the context for FSRequest to use with the response.
        /// </summary>
        public async Task<IRequestBase> NasDomainIPList(Object objExtData
            , AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult sendResult = APIResult.Failure;
            if (HasLogin == false) return null;

            RequestCTX fsReqCTX = new RequestCTX();
            fsReqCTX.bAsync = true;
            fsReqCTX.lOperation = QTSHTTPOperationFS.GetDomainIPList;
            fsReqCTX.lPortNum = this.ServerInfo.PortNumber;
            fsReqCTX.strHostName = this.ServerInfo.HostName;
            fsReqCTX.strUserName = this.ServerInfo.UserName;
            fsReqCTX.strPassword = this.ServerInfo.Password;
            fsReqCTX.bIsSecureConn = this.ServerInfo.IsSecureMode;
            fsReqCTX.strRequestAgentName = this.AgentName;
            fsReqCTX.nTimeOutMilliseconds = this.TimeOutMillSec;
            fsReqCTX.cancellationToken = new CancellationTokenSource();
            fsReqCTX.RequestParam = new Dictionary<String, String>();
            fsReqCTX.RequestParam.Add("sid", this.Sid);
            fsReqCTX.RequestParam1 = new Dictionary<String, UInt64>();
            fsReqCTX.objExtData = objExtData;
            fsReqCTX.HttpFSSyncProgressCallback = null;
            fsReqCTX.HttpFSResponseCallback = pfHttpFSCallback;

            FSRequest fsRequest = new FSRequest(fsReqCTX);
            lock (LockingVar)
            {
                this.FSRequestList.Add(fsRequest);
            }
            // This call has no try/finally, so an exception from Send goes straight to the caller,
            // and nothing in this method removes the request from FSRequestList.
            sendResult = await fsRequest.Send();
            {
                if (sendResult == APIResult.Success)
                {
                    return fsRequest;
                }
            }
            return null;
        }

        /// <summary>
        /// Blocking archive extraction. A missing login throws QNnotAuthorizationException, and any
        /// Send result other than Success throws QNAPIResultFailException. Progress is reported
        /// through pfHttpFSCallback, which is stored as HttpFSSyncProgressCallback, and the
        /// context's objExtData is set to null.
        /// </summary>
        public async Task ExtractedFile(
              string strExtractedFileFullName, string strToPath, string strPWD, ExtractMode extractMode
            , int partTotalFileSize, List<string> partExtractfileList, OverWrite overWrite, ExtractPathMode extractPathMode
            , Object objExtData, SyncProgressCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            APIResult sendResult = APIResult.Failure;

            if (HasLogin == false) throw new QNnotAuthorizationException();

            RequestCTX fsReqCTX = new RequestCTX();
            fsReqCTX.bAsync = false;
            fsReqCTX.lOperation = QTSHTTPOperationFS.ExtractedFile;
            fsReqCTX.lPortNum = this.ServerInfo.PortNumber;
            fsReqCTX.strHostName = this.ServerInfo.HostName;
            fsReqCTX.strUserName = this.ServerInfo.UserName;
            fsReqCTX.strPassword = this.ServerInfo.Password;
            fsReqCTX.bIsSecureConn = this.ServerInfo.IsSecureMode;
            fsReqCTX.strRequestAgentName = this.AgentName;
            fsReqCTX.nTimeOutMilliseconds = this.TimeOutMillSec;
            fsReqCTX.cancellationToken = reqCancellation;
            fsReqCTX.RequestParam = new Dictionary<String, String>();
            fsReqCTX.RequestParam.Add("sid", this.Sid);
            // Archive path, destination and password go out as plain string parameters, and none
            // of them is escaped here, unlike the file names below.
            fsReqCTX.RequestParam.Add("ExtractedFile", strExtractedFileFullName);
            fsReqCTX.RequestParam.Add("destPath", strToPath);
            fsReqCTX.RequestParam.Add("password", strPWD);
            fsReqCTX.RequestParam1 = new Dictionary<String, UInt64>();
            // ExtractMode.ALL sends partTotalFileNum 0 and no file list. ExtractMode.Part sends
            // the caller's count plus the list. Any other value adds neither extractMode nor
            // partTotalFileNum.
            if (extractMode == ExtractMode.ALL)
            {
                fsReqCTX.RequestParam.Add("extractMode", "extract_all");
                fsReqCTX.RequestParam1.Add("partTotalFileNum", 0);
            }
            else if (extractMode == ExtractMode.Part)
            {
                fsReqCTX.RequestParam.Add("extractMode", "extract_part");
                // The value passed in as partTotalFileSize is sent under the key partTotalFileNum.
                fsReqCTX.RequestParam1.Add("partTotalFileNum", (UInt64)partTotalFileSize);
                String strPartfileList = String.Empty;
                // ConvertAll builds a new list, so the caller's list keeps its unescaped names. A
                // null list in Part mode throws here.
                partExtractfileList = partExtractfileList.ConvertAll(strFileName => Uri.EscapeDataString(strFileName));
                foreach (string part in partExtractfileList)
                {
                    // Unlike TranscodeList, every entry ends with '&'. For "x y.txt" and "b" the
                    // result is "part_file=x%20y.txt&part_file=b&".
                    strPartfileList = strPartfileList + "part_file=" + part + "&";
                }
                fsReqCTX.RequestParam.Add("extractFileNameList", strPartfileList);
            }
            fsReqCTX.objExtData = null;
            fsReqCTX.HttpFSSyncProgressCallback = pfHttpFSCallback;
            fsReqCTX.HttpFSResponseCallback = null;

            // OverWrite maps to 1 and Skip maps to 0. Any other value leaves the overWrite key out
            // entirely.
            if (overWrite == OverWrite.OverWrite)
                fsReqCTX.RequestParam1.Add("overWrite", 1);
            else if (overWrite == OverWrite.Skip)
                fsReqCTX.RequestParam1.Add("overWrite", 0);

            // Only None and Full are mapped, to "none" and "full". Other values send no
            // extractPathMode key.
            if (extractPathMode == ExtractPathMode.None)
                fsReqCTX.RequestParam.Add("extractPathMode", "none");
            else if (extractPathMode == ExtractPathMode.Full)
                fsReqCTX.RequestParam.Add("extractPathMode", "full");

            FSRequest fsRequest = new FSRequest(fsReqCTX);
            lock (LockingVar)
            {
                this.FSRequestList.Add(fsRequest);
            }
            try
            {
                sendResult = await fsRequest.Send();
                // Success needs no further handling because extraction returns no data. The else
                // branch turns a failed result into an exception, so the caller sees failure only
                // by catching it.
                if (sendResult == APIResult.Success)
                {
                    ;
                }
                else
                {
                    throw new QNAPIResultFailException();
                }
            }
            catch(Exception e)
            {
                throw e;
            }
            finally
            {
                if (fsRequest != null)
                {
                    lock (LockingVar)
                    {
                        // Same lookup as the other blocking methods. It also runs when
                        // QNAPIResultFailException was thrown just above, so a failed extraction
                        // still leaves the list.
                        foreach (FSRequest _fsRequest in this.FSRequestList)
                        {
                            if (_fsRequest == fsRequest)
                            {
                                this.FSRequestList.Remove(_fsRequest);
                                fsRequest = null;
                                break;
                            }
                        }
                    }
                }
            } //finally

        } //func

        /// <summary>
        /// Callback form of extraction, with the same parameter building as the blocking overload.
        /// Here objExtData is forwarded, the response goes to pfHttpFSCallback, and the method
        /// creates its own CancellationTokenSource. It returns null when not logged in or when Send
        /// does not report Success, instead of throwing.
        /// </summary>
        public async Task<IRequestBase> ExtractedFile(
              string strExtractedFileFullName, string strToPath, string strPWD, ExtractMode extractMode
            , int partTotalFileSize, List<string> partExtractfileList, OverWrite overWrite, ExtractPathMode extractPathMode
            , Object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult sendResult = APIResult.Failure;

            if (HasLogin == false) return null;

            RequestCTX fsReqCTX = new RequestCTX();
            fsReqCTX.bAsync = true;
            fsReqCTX.lOperation = QTSHTTPOperationFS.ExtractedFile;
            fsReqCTX.lPortNum = this.ServerInfo.PortNumber;
            fsReqCTX.strHostName = this.ServerInfo.HostName;
            fsReqCTX.strUserName = this.ServerInfo.UserName;
            fsReqCTX.strPassword = this.ServerInfo.Password;
            fsReqCTX.bIsSecureConn = this.ServerInfo.IsSecureMode;
            fsReqCTX.strRequestAgentName = this.AgentName;
            fsReqCTX.nTimeOutMilliseconds = this.TimeOutMillSec;
            fsReqCTX.cancellationToken = new CancellationTokenSource();
            fsReqCTX.RequestParam = new Dictionary<String, String>();
            fsReqCTX.RequestParam.Add("sid", this.Sid);
            fsReqCTX.RequestParam.Add("ExtractedFile", strExtractedFileFullName);
            fsReqCTX.RequestParam.Add("destPath", strToPath);
            fsReqCTX.RequestParam.Add("password", strPWD);
            fsReqCTX.RequestParam1 = new Dictionary<String, UInt64>();
            if (extractMode == ExtractMode.ALL)
            {
                fsReqCTX.RequestParam.Add("extractMode", "extract_all");
                fsReqCTX.RequestParam1.Add("partTotalFileNum", 0);
            }
            else if (extractMode == ExtractMode.Part)
            {
                fsReqCTX.RequestParam.Add("extractMode", "extract_part");
                fsReqCTX.RequestParam1.Add("partTotalFileNum", (UInt64)partTotalFileSize);
                String strPartfileList = String.Empty;
                // As in the blocking overload, names are escaped into a new list and each
                // part_file entry ends with '&'.
                partExtractfileList = partExtractfileList.ConvertAll(strFileName => Uri.EscapeDataString(strFileName));
                foreach (string part in partExtractfileList)
                {
                    strPartfileList = strPartfileList + "part_file=" + part + "&";
                }
                fsReqCTX.RequestParam.Add("extractFileNameList", strPartfileList);
            }
            fsReqCTX.objExtData = objExtData;
            fsReqCTX.HttpFSSyncProgressCallback = null;
            fsReqCTX.HttpFSResponseCallback = pfHttpFSCallback;

            if (overWrite == OverWrite.OverWrite)
                fsReqCTX.RequestParam1.Add("overWrite", 1);
            else if (overWrite == OverWrite.Skip)
                fsReqCTX.RequestParam1.Add("overWrite", 0);

            if (extractPathMode == ExtractPathMode.None)
                fsReqCTX.RequestParam.Add("extractPathMode", "none");
            else if (extractPathMode == ExtractPathMode.Full)
                fsReqCTX.RequestParam.Add("extractPathMode", "full");

            FSRequest fsRequest = new FSRequest(fsReqCTX);
            lock (LockingVar)
            {
                this.FSRequestList.Add(fsRequest);
            }
            // Send is awaited even though bAsync is true. A non-Success result yields null, and an
            // exception propagates with the request still in FSRequestList.
            sendResult = await fsRequest.Send();
            {
                if (sendResult == APIResult.Success)
                {
                    return fsRequest;
                }
            }
            return null;
        }
    }
}
