/*
 * Builds and sends the archive operations of a file station session over HTTP: compressing files
 * into an archive, listing the entries inside an archive, and extracting all or selected entries
 * to a destination folder. Every method follows the same path: it checks HasLogin, fills a
 * RequestCTX with connection details from ServerInfo, AgentName and TimeOutMillSec, puts string
 * parameters in RequestParam and numeric ones in RequestParam1 as UInt64, wraps the context in an
 * FSRequest, registers it in the shared FSRequestList under LockingVar, and awaits Send. The Sync
 * variants take the caller's CancellationTokenSource, throw when not logged in, and remove the
 * request from FSRequestList in a finally block. The Async variants create their own
 * CancellationTokenSource, carry objExtData and a response callback, return null when not logged
 * in or when Send does not report Success, and otherwise return the FSRequest as an IRequestBase.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;

using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStation;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStaion;
using QtsHttp.FileStationNasSystem.RequestCTX;

namespace QtsHttp.ServerAPI
{
    public partial class QtsHttpFileStation
    {
        /// <summary>
        /// Compresses the entries of fileList on the server into one archive and awaits the whole
        /// send before returning, with progress going to pfHttpFSCallback; no APIResult is handed
        /// back to the caller.
        /// </summary>
        public async Task SendCompressRequestSync(string strCompressName, string compressFilePath, int totalFileNum, List<FileEntry> fileList, CompressFormatType compressFormat, string strPWD, CompressLevel compressLevel, 
                                                                    CompressEncryptType encryptType, CompressUpdateMode updateMode, object objExtData, SyncProgressCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            APIResult retAPISus = APIResult.Failure;
            // Not being logged in is an error here, whereas SendCompressRequestAsync returns null
            // in the same case; nothing is built or registered before this check.
            if (!HasLogin)
                throw new QNnotAuthorizationException();

            // Connection settings are copied from ServerInfo into the context at call time, so
            // changing ServerInfo afterwards does not alter this request.
            RequestCTX reqCTX = new RequestCTX();
            // bAsync false pairs with a progress callback and a null response callback below; the
            // Async variants set the opposite combination.
            reqCTX.bAsync = false;
            reqCTX.lOperation = QTSHTTPOperationFS.CompressFiles;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.strUserName = ServerInfo.UserName;
            reqCTX.strPassword = ServerInfo.Password;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // The caller's own CancellationTokenSource is stored on the context, unlike the Async
            // variants, which each create a fresh one.
            reqCTX.cancellationToken = reqCancellation;

            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam.Add("sid", Sid);
            reqCTX.RequestParam.Add("compressName", strCompressName);
            // Only 7z and zip are mapped; any other CompressFormatType adds no compressFormat key
            // at all.
            if (compressFormat == CompressFormatType.Type_7Z)
            {
                reqCTX.RequestParam.Add("compressFormat", "7z");
            }
            else if (compressFormat == CompressFormatType.Type_Zip)
            {
                reqCTX.RequestParam.Add("compressFormat", "zip");
            }
            // The password is added even when empty or null, since Dictionary.Add accepts a null
            // value and only a null key throws.
            reqCTX.RequestParam.Add("password", strPWD);
            // Level, encryption and update mode follow the same pattern: each recognised enum
            // value maps to one fixed string, and an unmatched value simply omits that key.
            if (compressLevel == CompressLevel.Normal)
            {
                reqCTX.RequestParam.Add("compressLevel", "normal");
            }
            else if (compressLevel == CompressLevel.Large)
            {
                reqCTX.RequestParam.Add("compressLevel", "large");
            }
            else if (compressLevel == CompressLevel.Fast)
            {
                reqCTX.RequestParam.Add("compressLevel", "fast");
            }
            // When encryptType is neither AES256 nor ZipCrypto, no compressEncrypt key is sent.
            if (encryptType == CompressEncryptType.AES256)
            {
                reqCTX.RequestParam.Add("compressEncrypt", "AES256");
            }
            else if (encryptType == CompressEncryptType.ZipCrypto)
            {
                reqCTX.RequestParam.Add("compressEncrypt", "ZipCrypto");
            }
            // Update modes are sent as the digits 0 to 3 in the order AddReplace, UpdateAdd,
            // Existing, Synchronize.
            if (updateMode == CompressUpdateMode.AddReplace)
            {
                reqCTX.RequestParam.Add("compressUpdateMode", "0");
            }
            else if (updateMode == CompressUpdateMode.UpdateAdd)
            {
                reqCTX.RequestParam.Add("compressUpdateMode", "1");
            }
            else if (updateMode == CompressUpdateMode.Existing)
            {
                reqCTX.RequestParam.Add("compressUpdateMode", "2");
            }
            else if (updateMode == CompressUpdateMode.Synchronize)
            {
                reqCTX.RequestParam.Add("compressUpdateMode", "3");
            }
            reqCTX.RequestParam.Add("compressFilePath", compressFilePath);

            // Builds one query-style string with a compress_file entry per file, joined by '&';
            // comparing the running count with fileList.Count leaves the '&' off after the last
            // entry. For 'a b.txt' and 'c.txt' the result is
            // 'compress_file=a%20b.txt&compress_file=c.txt'; an empty list yields an empty string,
            // and a null fileList throws NullReferenceException in the foreach.
            string strParam = string.Empty;
            int fileIndex = 0;
            foreach (FileEntry file in fileList)
            {
                fileIndex++;
                if (fileIndex == fileList.Count)
                    strParam = strParam + "compress_file=" + Uri.EscapeDataString(file.FileName);
                else
                    strParam = strParam + "compress_file=" + Uri.EscapeDataString(file.FileName) + "&";
            }
            // The whole list goes in as one pre-encoded string value, because a Dictionary could
            // not hold the repeated compress_file key as separate entries.
            reqCTX.RequestParam.Add("compressFileNameList", strParam);

            reqCTX.RequestParam1 = new Dictionary<string, UInt64>();
            // The int is cast to UInt64 in the default unchecked context, so a negative count such
            // as -1 would become 18446744073709551615 rather than throw.
            reqCTX.RequestParam1.Add("totalFileNum", (UInt64)totalFileNum);

            reqCTX.objExtData                   = null;
            reqCTX.HttpFSSyncProgressCallback   = pfHttpFSCallback;
            reqCTX.HttpFSResponseCallback       = null;

            // The request is registered in the shared FSRequestList before Send, so it is listed
            // for the whole time it is in flight; the lock serialises this Add with the Remove in
            // finally and with the other methods here that add to the list.
            FSRequest fsArchiveRequest = new FSRequest(reqCTX);
            lock (LockingVar)
            {
                FSRequestList.Add(fsArchiveRequest);
            }
            // Whether Send returns or throws, the finally block removes this request from
            // FSRequestList, so a failed send leaves no entry behind; any exception then continues
            // to the caller.
            try
            {
                APIResult retCode = await fsArchiveRequest.Send();
                retAPISus = retCode;
            }
            catch (Exception except)
            {
                throw except;
            }
            finally
            {
                if (fsArchiveRequest != null)
                {
                    lock (LockingVar)
                    {
                        // The loop breaks right after Remove because continuing to enumerate a
                        // List<T> after changing it would throw InvalidOperationException;
                        // matching uses == so only this request object is removed, unless
                        // FSRequest overloads ==.
                        foreach (FSRequest fsTemp in FSRequestList)
                        {
                            if (fsTemp == fsArchiveRequest)
                            {
                                FSRequestList.Remove(fsTemp);
                                fsArchiveRequest = null;
                                break;
                            }
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Sends the same compress request as SendCompressRequestSync, then returns the FSRequest
        /// as an IRequestBase on Success and null on any other result. This method does not remove
        /// the request from FSRequestList, so it stays registered after returning.
        /// </summary>
        public async Task<IRequestBase> SendCompressRequestAsync(string strCompressName, string compressFilePath, int totalFileNum, List<FileEntry> fileList, CompressFormatType compressFormat, string strPWD, CompressLevel compressLevel,
                                                                    CompressEncryptType encryptType, CompressUpdateMode updateMode, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult retAPISus = APIResult.Failure;
            // Returns null instead of throwing when not logged in, so a null result covers both
            // this case and a send that did not succeed.
            if (!HasLogin)
                return null;

            RequestCTX reqCTX = new RequestCTX();
            reqCTX.bAsync = true;
            reqCTX.lOperation = QTSHTTPOperationFS.CompressFiles;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.strUserName = ServerInfo.UserName;
            reqCTX.strPassword = ServerInfo.Password;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // A new CancellationTokenSource is created for each request; no token from the caller
            // is linked to it.
            reqCTX.cancellationToken = new CancellationTokenSource();

            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam.Add("sid", Sid);
            reqCTX.RequestParam.Add("compressName", strCompressName);
            // The parameter mapping from here to totalFileNum matches SendCompressRequestSync key
            // for key, including leaving out keys for unmatched enum values.
            if (compressFormat == CompressFormatType.Type_7Z)
            {
                reqCTX.RequestParam.Add("compressFormat", "7z");
            }
            else if (compressFormat == CompressFormatType.Type_Zip)
            {
                reqCTX.RequestParam.Add("compressFormat", "zip");
            }
            reqCTX.RequestParam.Add("password", strPWD);
            if (compressLevel == CompressLevel.Normal)
            {
                reqCTX.RequestParam.Add("compressLevel", "normal");
            }
            else if (compressLevel == CompressLevel.Large)
            {
                reqCTX.RequestParam.Add("compressLevel", "large");
            }
            else if (compressLevel == CompressLevel.Fast)
            {
                reqCTX.RequestParam.Add("compressLevel", "fast");
            }
            if (encryptType == CompressEncryptType.AES256)
            {
                reqCTX.RequestParam.Add("compressEncrypt", "AES256");
            }
            else if (encryptType == CompressEncryptType.ZipCrypto)
            {
                reqCTX.RequestParam.Add("compressEncrypt", "ZipCrypto");
            }
            if (updateMode == CompressUpdateMode.AddReplace)
            {
                reqCTX.RequestParam.Add("compressUpdateMode", "0");
            }
            else if (updateMode == CompressUpdateMode.UpdateAdd)
            {
                reqCTX.RequestParam.Add("compressUpdateMode", "1");
            }
            else if (updateMode == CompressUpdateMode.Existing)
            {
                reqCTX.RequestParam.Add("compressUpdateMode", "2");
            }
            else if (updateMode == CompressUpdateMode.Synchronize)
            {
                reqCTX.RequestParam.Add("compressUpdateMode", "3");
            }
            reqCTX.RequestParam.Add("compressFilePath", compressFilePath);

            // Same '&'-joined, percent-encoded compress_file list as the sync path; an empty
            // fileList gives an empty string.
            string strParam = string.Empty;
            int fileIndex = 0;
            foreach (FileEntry file in fileList)
            {
                fileIndex++;
                if (fileIndex == fileList.Count)
                    strParam = strParam + "compress_file=" + Uri.EscapeDataString(file.FileName);
                else
                    strParam = strParam + "compress_file=" + Uri.EscapeDataString(file.FileName) + "&";
            }
            reqCTX.RequestParam.Add("compressFileNameList", strParam);

            reqCTX.RequestParam1 = new Dictionary<string, UInt64>();
            reqCTX.RequestParam1.Add("totalFileNum", (UInt64)totalFileNum);

            // Unlike the sync compress path, objExtData is carried on the context and the response
            // callback is set while the progress callback stays null.
            reqCTX.objExtData                  = objExtData;
            reqCTX.HttpFSSyncProgressCallback  = null;
            reqCTX.HttpFSResponseCallback      = pfHttpFSCallback;

            FSRequest fsArchiveRequest = new FSRequest(reqCTX);
            lock (LockingVar)
            {
                FSRequestList.Add(fsArchiveRequest);
            }
            // An exception from Send is not caught here, so it reaches the caller while the
            // request remains in FSRequestList.
            APIResult retCode = await fsArchiveRequest.Send();
            retAPISus = retCode;
            if (retAPISus == APIResult.Success)
            {
                return fsArchiveRequest as IRequestBase;
            }
            else
            {
                return null;
            }
        }

        #region ======== Extract with sync mode ========

        /////////////////////////////////////////////////////////////////////
        // Function:        SendExtractFilesListRequestSync
        // 
        // Description:     Send Extract Request with sync mode.
        // 
        // Parameters:      strExtractedFileFullName  - extracted file
        //                  nStartIdx                 - The starting index offset of the listing.
        //                  nFileLimit                - The number of file of this request for listing
        //                  reqCancellation           - Cancellation of the request
        // Returns:         List<ExtractEntry>        - return a list of the compressed file that you select
        // 
        /////////////////////////////////////////////////////////////////////
        public async Task<List<ExtractEntry>> SendExtractFilesListRequestSync(string strExtractedFileFullName,
                                                                               int nStartIdx,
                                                                               int nFileLimit,
                                                                               CancellationTokenSource reqCancellation)
        {
            APIResult retAPISus = APIResult.Failure;
            // Throws instead of returning an empty list when not logged in.
            if (!HasLogin)
                throw new QNnotAuthorizationException();

            RequestCTX reqCTX = new RequestCTX();
            reqCTX.bAsync = false;
            reqCTX.lOperation = QTSHTTPOperationFS.ListContentsExtractedFile;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.strUserName = ServerInfo.UserName;
            reqCTX.strPassword = ServerInfo.Password;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = reqCancellation;

            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam.Add("sid", Sid);
            reqCTX.RequestParam.Add("ExtractedFile", strExtractedFileFullName);
            // Listing always asks for the same sort, filename ascending, whatever page is
            // requested.
            reqCTX.RequestParam.Add("Sort", "filename");
            reqCTX.RequestParam.Add("SortDir", "ASC");

            reqCTX.RequestParam1 = new Dictionary<string, UInt64>();
            // Both paging values are cast from int to UInt64 unchecked; nStartIdx 50 with
            // nFileLimit 25 asks for a page starting at offset 50 with up to 25 entries, while a
            // negative value would wrap to a very large number.
            reqCTX.RequestParam1.Add("startIndex", (UInt64)nStartIdx);
            reqCTX.RequestParam1.Add("limit", (UInt64)nFileLimit);

            // No extra data or callbacks are set, because this method returns the parsed entry
            // list directly.
            reqCTX.objExtData = null;
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = null;

            FSRequest fsArchiveRequest = new FSRequest(reqCTX);
            lock (LockingVar)
            {
                FSRequestList.Add(fsArchiveRequest);
            }
            // The list starts empty so a non-Success result returns an empty list rather than
            // null; it is replaced with ResponseExtractFileList() only when Send reports Success.
            List<ExtractEntry> extractFileList = new List<ExtractEntry>();
            try
            {
                APIResult retCode = await fsArchiveRequest.Send();
                retAPISus = retCode;
                if (retAPISus == APIResult.Success)
                {
                    extractFileList = fsArchiveRequest.ResponseExtractFileList();
                }
            }
            catch (Exception except)
            {
                throw except;
            }
            finally
            {
                // Same unregister step as the compress path: remove by reference, then break
                // before the enumerator sees the changed list.
                if (fsArchiveRequest != null)
                {
                    lock (LockingVar)
                    {
                        foreach (FSRequest fsTemp in FSRequestList)
                        {
                            if (fsTemp == fsArchiveRequest)
                            {
                                FSRequestList.Remove(fsTemp);
                                fsArchiveRequest = null;
                                break;
                            }
                        }
                    }
                }
            }
            // Reached only when Send did not throw, and after the finally block has already
            // removed the request.
            return extractFileList;
        }

        /////////////////////////////////////////////////////////////////////
        // Function:        SendExtractFilesRequestSync
        // 
        // Description:     Send Extract Request with sync mode.
        // 
        /////////////////////////////////////////////////////////////////////
        public async Task SendExtractFilesRequestSync(string strExtractedFileFullName, string strToPath, string strPWD,
                                                                ExtractMode extractMode, int partTotalFileSize, List<string> partExtractfileList,
                                                                OverWrite overWrite, ExtractPathMode extractPathMode,
                                                                object objExtData, SyncProgressCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            APIResult retAPISus = APIResult.Failure;
            // Extracts the whole archive or a chosen subset into strToPath and awaits completion,
            // with progress going to pfHttpFSCallback; not being logged in throws.
            if (!HasLogin)
                throw new QNnotAuthorizationException();

            RequestCTX reqCTX = new RequestCTX();
            reqCTX.bAsync = false;
            reqCTX.lOperation = QTSHTTPOperationFS.ExtractedFile;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.strUserName = ServerInfo.UserName;
            reqCTX.strPassword = ServerInfo.Password;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = reqCancellation;

            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam.Add("sid", Sid);
            reqCTX.RequestParam.Add("ExtractedFile", strExtractedFileFullName);
            // File names are declared as utf-8 through encodename, and the password is sent even
            // when empty.
            reqCTX.RequestParam.Add("encodename", "utf-8");
            reqCTX.RequestParam.Add("destPath", strToPath);
            reqCTX.RequestParam.Add("password", strPWD);
            reqCTX.RequestParam1 = new Dictionary<string, UInt64>();
            // partTotalFileSize goes under the key partTotalFileNum whatever extractMode is, so it
            // is sent in ALL mode too.
            reqCTX.RequestParam1.Add("partTotalFileNum", (UInt64)partTotalFileSize);

            // ALL sends extractFiles as '[]' and no extractFileNameList; every other ExtractMode
            // value is handled as partial extraction.
            if (extractMode == ExtractMode.ALL)
            {
                reqCTX.RequestParam.Add("extractMode", "extract_all");
                reqCTX.RequestParam.Add("extractPartial", "False");
                reqCTX.RequestParam.Add("extractFiles", "[]");
            }
            else
            {
                reqCTX.RequestParam.Add("extractMode", "extract_part");
                reqCTX.RequestParam.Add("extractPartial", "True");
                #region Construct the extract files string with format as below
                // File list with each file in a line. Please refer to below example.
                // [
                // “file1”,
                // “file2”,
                // … ,
                // ”file3”
                // ]
                string extractFileString = "[";
                int indexNum = 0;
                foreach (var indexString in partExtractfileList)
                {
                    indexNum++;
                    extractFileString = extractFileString + "'" + "\"" + indexString + "\"'";
                    if (indexNum != partTotalFileSize)
                        extractFileString = extractFileString + ",\r\n";
                    else
                        extractFileString = extractFileString + "\r\n";
                }
                extractFileString = extractFileString + "]";
                // ConvertAll returns a new list, so reassigning the parameter percent-encodes the
                // names without changing the caller's list; a null partExtractfileList has already
                // thrown NullReferenceException in the foreach above.
                partExtractfileList = partExtractfileList.ConvertAll(strFileName => Uri.EscapeDataString(strFileName));
                // string.Join puts '&part_file=' between names and the leading 'part_file=' covers
                // the first: ['x y', 'z'] becomes 'part_file=x%20y&part_file=z', while an empty
                // list gives just 'part_file='.
                reqCTX.RequestParam.Add("extractFileNameList", "part_file=" + string.Join("&part_file=", partExtractfileList));
                #endregion
            }
            // Only None maps to 'none'; every other ExtractPathMode value sends 'full'.
            if (extractPathMode == ExtractPathMode.None)
            {
                reqCTX.RequestParam.Add("extractPathMode", "none");
            }
            else
            {
                reqCTX.RequestParam.Add("extractPathMode", "full");
            }

            // Overwrite handling is split over two keys, overWrite 0 or 1 in the numeric map and
            // rename 'true' or 'false' in the string map. Skip sends 0 and false, the value whose
            // integer is 2 sends 0 and true, OverWrite sends 1 and false, and any other value
            // sends neither key.
            if (overWrite == OverWrite.Skip)
            {
                reqCTX.RequestParam1.Add("overWrite", 0);
                reqCTX.RequestParam.Add("rename", "false");
            }
            else if ((int)overWrite == 2)
            {
                reqCTX.RequestParam1.Add("overWrite", 0);
                reqCTX.RequestParam.Add("rename", "true");
            }
            else if (overWrite == OverWrite.OverWrite)
            {
                reqCTX.RequestParam1.Add("overWrite", 1);
                reqCTX.RequestParam.Add("rename", "false");
            }

            // objExtData is kept on the context here alongside the progress callback, while the
            // response callback stays null.
            reqCTX.objExtData = objExtData;
            reqCTX.HttpFSSyncProgressCallback = pfHttpFSCallback;
            reqCTX.HttpFSResponseCallback = null;

            FSRequest fsArchiveRequest = new FSRequest(reqCTX);
            lock (LockingVar)
            {
                FSRequestList.Add(fsArchiveRequest);
            }
            // The try/finally gives the same guarantee as the compress path: the request is
            // unregistered on every exit, and exceptions from Send still reach the caller.
            try
            {
                APIResult retCode = await fsArchiveRequest.Send();
                retAPISus = retCode;
            }
            catch (Exception except)
            {
                throw except;
            }
            finally
            {
                if (fsArchiveRequest != null)
                {
                    lock (LockingVar)
                    {
                        // Removal stops at the first match and breaks out before the enumerator
                        // could detect the changed list.
                        foreach (FSRequest fsTemp in FSRequestList)
                        {
                            if (fsTemp == fsArchiveRequest)
                            {
                                FSRequestList.Remove(fsTemp);
                                fsArchiveRequest = null;
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region ======== Extract with Async mode ========
        /////////////////////////////////////////////////////////////////////
        // Function:        SendExtractFilesListRequestAsync
        // 
        // Description:     Send Extract Request with Async mode.
        // 
        /////////////////////////////////////////////////////////////////////
        public async Task<IRequestBase> SendExtractFilesListRequestAsync(string strExtractedFileFullName, int nStartIdx, int nFileLimit,
                                                                object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult retAPISus = APIResult.Failure;
            // Returns null when not logged in; unlike SendExtractFilesListRequestSync, no entries
            // are read from the response here, and only the request object is returned on Success.
            if (!HasLogin)
                return null;

            RequestCTX reqCTX = new RequestCTX();
            reqCTX.bAsync = true;
            reqCTX.lOperation = QTSHTTPOperationFS.ListContentsExtractedFile;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.strUserName = ServerInfo.UserName;
            reqCTX.strPassword = ServerInfo.Password;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // A fresh CancellationTokenSource per request; the sort and paging parameters below
            // are the same as in the sync listing.
            reqCTX.cancellationToken = new CancellationTokenSource();

            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam.Add("sid", Sid);
            reqCTX.RequestParam.Add("ExtractedFile", strExtractedFileFullName);
            reqCTX.RequestParam.Add("Sort", "filename");
            reqCTX.RequestParam.Add("SortDir", "ASC");

            reqCTX.RequestParam1 = new Dictionary<string, UInt64>();
            reqCTX.RequestParam1.Add("startIndex", (UInt64)nStartIdx);
            reqCTX.RequestParam1.Add("limit", (UInt64)nFileLimit);

            reqCTX.objExtData = objExtData;
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = pfHttpFSCallback;

            FSRequest fsArchiveRequest = new FSRequest(reqCTX);
            lock (LockingVar)
            {
                FSRequestList.Add(fsArchiveRequest);
            }
            // The request stays in FSRequestList after this method returns, on either result, and
            // an exception from Send propagates with the entry still registered.
            APIResult retCode = await fsArchiveRequest.Send();
            retAPISus = retCode;
            if (retAPISus == APIResult.Success)
            {
                return fsArchiveRequest as IRequestBase;
            }
            else
            {
                return null;
            }

        }

        /////////////////////////////////////////////////////////////////////
        // Function:        SendExtractFilesRequestAsync
        // 
        // Description:     Send Extract Request with Async mode.
        // 
        /////////////////////////////////////////////////////////////////////
        public async Task<IRequestBase> SendExtractFilesRequestAsync(string strExtractedFileFullName, string strToPath, string strPWD,
                                                                ExtractMode extractMode, int partTotalFileSize, List<string> partExtractfileList,
                                                                OverWrite overWrite, ExtractPathMode extractPathMode,
                                                                object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult retAPISus = APIResult.Failure;
            // Returns null when not logged in; the parameter building below matches
            // SendExtractFilesRequestSync, except that extractPartial is sent in lower case.
            if (!HasLogin)
                return null;

            RequestCTX reqCTX = new RequestCTX();
            reqCTX.bAsync = true;
            reqCTX.lOperation = QTSHTTPOperationFS.ExtractedFile;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.strUserName = ServerInfo.UserName;
            reqCTX.strPassword = ServerInfo.Password;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = new CancellationTokenSource();

            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam.Add("sid", Sid);
            reqCTX.RequestParam.Add("ExtractedFile", strExtractedFileFullName);
            reqCTX.RequestParam.Add("encodename", "utf-8");
            reqCTX.RequestParam.Add("destPath", strToPath);
            reqCTX.RequestParam.Add("password", strPWD);
            reqCTX.RequestParam1 = new Dictionary<string, UInt64>();
            reqCTX.RequestParam1.Add("partTotalFileNum", (UInt64)partTotalFileSize);

            if (extractMode == ExtractMode.ALL)
            {
                reqCTX.RequestParam.Add("extractMode", "extract_all");
                reqCTX.RequestParam.Add("extractPartial", "false");
                reqCTX.RequestParam.Add("extractFiles", "[]");
            }
            else
            {
                reqCTX.RequestParam.Add("extractMode", "extract_part");
                reqCTX.RequestParam.Add("extractPartial", "true");
                #region Construct the extract files string with format as below
                // File list with each file in a line. Please refer to below example.
                // [
                // “file1”,
                // “file2”,
                // … ,
                // ”file3”
                // ]
                string extractFileString = "[";
                int indexNum = 0;
                foreach (var indexString in partExtractfileList)
                {
                    indexNum++;
                    extractFileString = extractFileString + "'" + "\"" + indexString + "\"'";
                    if (indexNum != partTotalFileSize)
                        extractFileString = extractFileString + ",\r\n";
                    else
                        extractFileString = extractFileString + "\r\n";
                }
                extractFileString = extractFileString + "]";
                // Names are percent-encoded into a new list and joined into one part_file string
                // exactly as in the sync extract; an empty list still yields 'part_file='.
                partExtractfileList = partExtractfileList.ConvertAll(strFileName => Uri.EscapeDataString(strFileName));
                reqCTX.RequestParam.Add("extractFileNameList", "part_file=" + string.Join("&part_file=", partExtractfileList));
                #endregion
            }
            if (extractPathMode == ExtractPathMode.None)
            {
                reqCTX.RequestParam.Add("extractPathMode", "none");
            }
            else
            {
                reqCTX.RequestParam.Add("extractPathMode", "full");
            }

            // Same two-key overwrite mapping as the sync extract; an unmatched OverWrite value
            // adds neither overWrite nor rename.
            if (overWrite == OverWrite.Skip)
            {
                reqCTX.RequestParam1.Add("overWrite", 0);
                reqCTX.RequestParam.Add("rename", "false");
            }
            else if ((int)overWrite == 2)
            {
                reqCTX.RequestParam1.Add("overWrite", 0);
                reqCTX.RequestParam.Add("rename", "true");
            }
            else if (overWrite == OverWrite.OverWrite)
            {
                reqCTX.RequestParam1.Add("overWrite", 1);
                reqCTX.RequestParam.Add("rename", "false");
            }

            reqCTX.objExtData = objExtData;
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = pfHttpFSCallback;

            FSRequest fsArchiveRequest = new FSRequest(reqCTX);
            lock (LockingVar)
            {
                FSRequestList.Add(fsArchiveRequest);
            }
            // On Success the FSRequest is returned as IRequestBase and stays in FSRequestList; any
            // other APIResult returns null with the entry also left registered.
            APIResult retCode = await fsArchiveRequest.Send();
            retAPISus = retCode;
            if (retAPISus == APIResult.Success)
            {
                return fsArchiveRequest as IRequestBase;
            }
            else
            {
                return null;
            }

        }
        #endregion
    }
}
