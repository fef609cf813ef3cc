using System.Threading.Tasks;
using QtsHttp.FileStaion;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Http;
using System.Xml;
using System.Globalization;

namespace QtsHttp.ServerAPI
{
    public partial class QtsHttpFileStation : IQtsHttpFileStation
    {
        public async Task<IRequestBase> CreateFolderAsync(FileEntry parentFolderEntry, 
                                                          string strCreateFolderName, 
                                                          object objExtData, 
                                                          AsyncResponseCallback pfHttpFSCallback)
        {
            if(parentFolderEntry == null) throw new ArgumentNullException("parentFolderEntry");
            if(String.IsNullOrEmpty(strCreateFolderName)) throw new ArgumentException("strCreateFolderName");

            string strCreateFolderPath = parentFolderEntry.FullName;
            return await CreateFolderAsync(strCreateFolderPath, strCreateFolderName, objExtData, pfHttpFSCallback);
        }
        public async Task CopyFile(FileEntry fromEntry,
                        string strToPath,
                        int nMode,
                        object objExtData,
                        SyncProgressCallback pfHttpFSCallback,
                        CancellationTokenSource reqCancellation)
        {
            if(pfHttpFSCallback == null) throw new ArgumentNullException("pfHttpFSCallback");

            IRequestBase requestSession = await CopyFileAsync(fromEntry, 
                                                               strToPath, 
                                                               nMode, 
                                                               objExtData, 
                                                               null);
            ManageEntry req = (ManageEntry) requestSession;
            req.StartWork();
            while (requestSession.IsFinish() != true )
            {
                if(!pfHttpFSCallback(requestSession.GetProgress(), requestSession.GetErrorCode()))
                {
                    if(reqCancellation != null)
                        reqCancellation.Cancel();
                }
                await Task.Delay(REQ_SLEEP_INTERVAL);
            }
        }
        public async Task<IRequestBase> CopyFileAsync(FileEntry fromEntry,
                                          string strToPath,
                                          int nMode,
                                          object objExtData,
                                          AsyncResponseCallback pfHttpFSCallback)
        {
            if(fromEntry == null) throw new ArgumentNullException("fromEntry");
            if(String.IsNullOrEmpty(strToPath)) throw new ArgumentException("strToPath");
            if(String.IsNullOrEmpty(fromEntry.FullName)) throw new ArgumentException("fromEntry.FullName");
            
            return await CopyFileAsync(fromEntry.FullName, 
                                strToPath,
                                nMode,
                                objExtData,
                                pfHttpFSCallback);
        }
        public async Task MoveFile(FileEntry fromEntry,
                        string strToPath,
                        int nMode,
                        object objExtData,
                        SyncProgressCallback pfHttpFSCallback,
                        CancellationTokenSource reqCancellation)
        {
            if(pfHttpFSCallback == null) throw new ArgumentNullException("pfHttpFSCallback");

            IRequestBase requestSession = await MoveFileAsync(fromEntry, 
                                                              strToPath, 
                                                              nMode, 
                                                              objExtData, 
                                                              null);
            ManageEntry req = (ManageEntry) requestSession;
            req.StartWork();
            while (requestSession.IsFinish() != true )
            {
                if(!pfHttpFSCallback(requestSession.GetProgress(), requestSession.GetErrorCode()))
                {
                    if(reqCancellation != null)
                        reqCancellation.Cancel();
                }
                await Task.Delay(REQ_SLEEP_INTERVAL);
            }
        }
        public async Task<IRequestBase> MoveFileAsync(FileEntry fromEntry,
                                          string strToPath,
                                          int nMode,
                                          object objExtData,
                                               AsyncResponseCallback pfHttpFSCallback)
        {
            if(fromEntry == null) throw new ArgumentNullException("fromEntry");
            if(String.IsNullOrEmpty(strToPath)) throw new ArgumentException("strToPath");
            if(String.IsNullOrEmpty(fromEntry.FullName)) throw new ArgumentException("fromEntry.FullName");
            
            return await MoveFileAsync(fromEntry.FullName, 
                                strToPath,
                                nMode,
                                objExtData,
                                pfHttpFSCallback);
        }
        public async Task DeleteFile(FileEntry deleteFileEntry, CancellationTokenSource reqCancellation)
        {
            IRequestBase requestSession = await DeleteFileAsync(deleteFileEntry, null, null);
            Boolean Completed = await CheckOperationCompleted(requestSession, reqCancellation);
            if(!Completed) 
                throw new Exception("Delete file fail");
        }
        public async Task<IRequestBase> DeleteFileAsync(FileEntry deleteFileEntry,
                                          object objExtData,
                                          AsyncResponseCallback pfHttpFSCallback)
        {
            if(deleteFileEntry == null) throw new ArgumentNullException("deleteFileEntry");
            
            return await DeleteFileAsync(deleteFileEntry.FullName, 
                           objExtData,
                           pfHttpFSCallback);
        }
        public async Task CreateFolderByPath(string strCreateFolderPath, 
                                             string strCreateFolderName,
                                             CancellationTokenSource reqCancellation)
        {
            IRequestBase requestSession = await CreateFolderAsync(strCreateFolderPath, strCreateFolderName, null, null);
            Boolean Completed = await CheckOperationCompleted(requestSession, reqCancellation);
            if(!Completed) 
                throw new Exception("Create Folder fail");
        }
        public async Task<IRequestBase> CreateFolderByPathAsync(string strCreateFolderPath, 
                                                                string strCreateFolderName,
                                                                object objExtData,
                                                                AsyncResponseCallback pfHttpFSCallback)
        {
            if(String.IsNullOrEmpty(strCreateFolderPath)) throw new ArgumentException("strCreateFolderPath");
            if(String.IsNullOrEmpty(strCreateFolderName)) throw new ArgumentException("strCreateFolderName");

            String strAbsPath = MakeFileEntryPath(strCreateFolderPath);
            return await CreateFolderAsync(strAbsPath + strCreateFolderName, objExtData, pfHttpFSCallback);
        }
        public async Task CopyFileByPath(string strFromPath,
                              string strToPath,
                              int nMode,
                              object objExtData,
                              SyncProgressCallback pfHttpFSCallback,
                              CancellationTokenSource reqCancellation)
        {
            if(pfHttpFSCallback == null) throw new ArgumentNullException("pfHttpFSCallback");

            IRequestBase requestSession = await CopyFileByPathAsync(strFromPath,
                                                                    strToPath,
                                                                    nMode,
                                                                    objExtData,
                                                                    null);
            ManageEntry req = (ManageEntry) requestSession;
            req.StartWork();
            while (requestSession.IsFinish() != true )
            {
                if(!pfHttpFSCallback(requestSession.GetProgress(), requestSession.GetErrorCode()))
                {
                    if(reqCancellation != null)
                        reqCancellation.Cancel();
                }
                await Task.Delay(REQ_SLEEP_INTERVAL);
            }            
        }
        public async Task<IRequestBase> CopyFileByPathAsync(string strFromPath,
                                                string strToPath,
                                                int nMode,
                                                object objExtData,
                                                AsyncResponseCallback pfHttpFSCallback)
        {
            if(String.IsNullOrEmpty(strFromPath)) throw new ArgumentException("strFromPath");
            if(String.IsNullOrEmpty(strToPath)) throw new ArgumentException("strToPath");
            
            String strToHttpType = MakeFileEntryPath(strToPath);
            return await CopyFileAsync(strFromPath + HTTP_PATH_TYPE, 
                                strToHttpType,
                                nMode,
                                objExtData,
                                pfHttpFSCallback);
        }
        public async Task MoveFileByPath(string strFromPath,
                              string strToPath,
                              int nMode,
                              object objExtData,
                              SyncProgressCallback pfHttpFSCallback,
                              CancellationTokenSource reqCancellation)
        {
            if(pfHttpFSCallback == null) throw new ArgumentNullException("pfHttpFSCallback");

            IRequestBase requestSession = await MoveFileByPathAsync(strFromPath,
                                                                    strToPath,
                                                                    nMode,
                                                                    objExtData,
                                                                    null);
            ManageEntry req = (ManageEntry) requestSession;
            req.StartWork();
            while (requestSession.IsFinish() != true )
            {
                if(!pfHttpFSCallback(requestSession.GetProgress(), requestSession.GetErrorCode()))
                {
                    if(reqCancellation != null)
                        reqCancellation.Cancel();
                }
                await Task.Delay(REQ_SLEEP_INTERVAL);
            }            
        }
        public async Task<IRequestBase> MoveFileByPathAsync(string strFromPath,
                                                string strToPath,
                                                int nMode,
                                                object objExtData,
                                                AsyncResponseCallback pfHttpFSCallback)
        {
            if(String.IsNullOrEmpty(strFromPath)) throw new ArgumentException("strFromPath");
            if(String.IsNullOrEmpty(strToPath)) throw new ArgumentException("strToPath");
            
            String strToHttpType = MakeFileEntryPath(strToPath);
            return await MoveFileAsync(strFromPath + HTTP_PATH_TYPE, 
                                strToHttpType,
                                nMode,
                                objExtData,
                                pfHttpFSCallback);
        }
        public async Task DeleteFileByPath(String strDeletePath,
                            CancellationTokenSource reqCancellation)
        {
            IRequestBase requestSession = await DeleteFileByPathAsync(strDeletePath, null, null);
            Boolean Completed = await CheckOperationCompleted(requestSession, reqCancellation);
            if(!Completed) 
                throw new Exception("Delete file fail");
        }
        public async Task<IRequestBase> DeleteFileByPathAsync(String strDeletePath,
                                            object objExtData,
                                            AsyncResponseCallback pfHttpFSCallback)
        {
            if(String.IsNullOrEmpty(strDeletePath)) throw new ArgumentException("strDeletePath");

            if(! IsFileEntryShareFolder(strDeletePath))
                strDeletePath += HTTP_PATH_TYPE;
            return await DeleteFileAsync(strDeletePath, objExtData, pfHttpFSCallback);
        }
        public async Task<List<FileEntry>> SearchFile(string strPath,
                                   string strQuery,
                                   int nFileLimit,
                                   CancellationTokenSource reqCancellation)
        {
            IRequestBase requestSession = await SearchFileAsync(strPath, strQuery, nFileLimit, null, null);
            Boolean Completed = await CheckOperationCompleted(requestSession, reqCancellation);
            if(!Completed) 
                throw new Exception("Search file fail");
            return ((FileSearchSession)requestSession).GetSearchResult();
        }
        public async Task<IRequestBase> SearchFileAsync(string strPath,
                                         string strQuery,
                                         int nFileLimit,
                                         object objExtData,
                                         AsyncResponseCallback pfHttpFSCallback)
        {
            return await MainFileSearchAsync(strPath, 
                                            strQuery, 
                                            nFileLimit, 
                                            objExtData, 
                                            pfHttpFSCallback);
        }
        public async Task<FileStatus> GetFileStatus(string strPath,
                                 CancellationTokenSource reqCancellation)
        {
            FileStatus fileStatus = new FileStatus();
            IRequestBase requestSession = await GetFileStatusAsync(strPath, null, null);
            Boolean Completed = await CheckOperationCompleted(requestSession, reqCancellation);

            if(!Completed) 
                return null;
            if(requestSession.GetErrorCode() != STATUS_OK)
                return fileStatus;

            String strData = ((QtsHttpXMLRequest)requestSession).GetData();
            XmlDocument doc = ParseXmlString(strData);
            XmlElement rootElement = doc.DocumentElement;
            String realPath;
            String ModTime;

            if(!ParseStringFromXML(ref rootElement, TAG_FILE_REAL_PATH, out realPath))
                return fileStatus;

            if(!ParseStringFromXML(ref rootElement, TAG_FILE_MODIFIED_TIME, out ModTime))
                return fileStatus;
            fileStatus.RealPath = realPath;
            // Time format example: 2017/1/3 上午 01:34:58
            DateTime formatDateTime = DateTime.ParseExact(ModTime, USE_NATIVE_DATE_FORMAT, CultureInfo.CurrentCulture);
            fileStatus.LastModifiedTime = ((DateTimeOffset)formatDateTime).ToUnixTimeSeconds();
            return fileStatus;
        }
        public async Task<IRequestBase> GetFileStatusAsync(string strPath,
                                            object objExtData,
                                            AsyncResponseCallback pfHttpFSCallback)
        {
            if(String.IsNullOrEmpty(strPath)) throw new ArgumentException("strPath");

            Uri url = BuildFileEntryInfoRequestURL(strPath);
            QtsHttpXMLRequest requestSession = new QtsHttpXMLRequest(objExtData, url, mHostConnection, QtsHttpRequestType.FS_FILE_ENTRY_INFO, pfHttpFSCallback);
            mSessionQueue.Add(requestSession);
            return requestSession;
        }
        public async Task RenameFile(string strRenamePath,
                          string strNewName,
                          CancellationTokenSource reqCancellation)
        {
            IRequestBase requestSession = await RenameFileAsync(strRenamePath, strNewName, null, null);
            Boolean Completed = await CheckOperationCompleted(requestSession, reqCancellation);
            if(!Completed) 
                throw new Exception("Rename file fail");
        }
        public async Task<IRequestBase> RenameFileAsync(string strRenamePath,
                                         string strNewName,
                                         object objExtData,
                                         AsyncResponseCallback pfHttpFSCallback)
        {
            return await MainRenameFileAsync(strRenamePath, strNewName, objExtData, pfHttpFSCallback);       
        }

        public async Task<FileStatus> UpdateFileModifyDate(string strUpdateFilePath, 
                                            long modifyTime,
                                            CancellationTokenSource reqCancellation)
        {
            FileStatus fileStatus = new FileStatus();
            IRequestBase requestSession = await UpdateFileModifyDateAsync(strUpdateFilePath, 
                                                                           modifyTime, 
                                                                           null, 
                                                                           null);
            Boolean Completed = await CheckOperationCompleted(requestSession, reqCancellation);
            
            if(!Completed) 
                return null;
            if(requestSession.GetErrorCode() != STATUS_OK)
                return fileStatus;
            
            String strData = ((QtsHttpXMLRequest)requestSession).GetData();
            XmlDocument doc = ParseXmlString(strData);
            XmlElement rootElement = doc.DocumentElement;
            String realPath;
            String ModTime;

            if(!ParseStringFromXML(ref rootElement, TAG_FILE_REAL_PATH, out realPath))
                return fileStatus;
            if(!ParseStringFromXML(ref rootElement, TAG_FILE_MODIFIED_TIME, out ModTime))
                return fileStatus;
            
            fileStatus.RealPath = realPath;
            // Time format example: 2017/1/3 上午 01:34:58
            DateTime formatDateTime = DateTime.ParseExact(ModTime, USE_NATIVE_DATE_FORMAT, CultureInfo.CurrentCulture);
            fileStatus.LastModifiedTime = ((DateTimeOffset)formatDateTime).ToUnixTimeSeconds();

            return fileStatus;
        }
        public async Task<IRequestBase> UpdateFileModifyDateAsync(string strUpdateFilePath,
                                                   long modifyTime,
                                                   object objExtData,
                                                   AsyncResponseCallback pfHttpFSCallback)
        {
            if(String.IsNullOrEmpty(strUpdateFilePath)) throw new ArgumentException("strUpdateFilePath");

            Uri url = BuildFileEntryInfoRequestURL(strUpdateFilePath, modifyTime);
            QtsHttpXMLRequest requestSession = new QtsHttpXMLRequest(objExtData, url, mHostConnection, QtsHttpRequestType.FS_FILE_ENTRY_SETTING, pfHttpFSCallback);
            mSessionQueue.Add(requestSession);
            return requestSession;
        }
        public async Task CompressFiles(String strCompressName,
                             String compressFilePath,
                             int totalFileNum,
                             List<FileEntry> fileList,
                             CompressFormatType compressFormat,
                             String strPWD,
                             CompressLevel compressLevel,
                             CompressEncryptType encryptType,
                             CompressUpdateMode updateMode,
                             object objExtData,
                             SyncProgressCallback pfHttpFSCallback,
                             CancellationTokenSource reqCancellation)
        {
            if(pfHttpFSCallback == null) throw new ArgumentNullException("pfHttpFSCallback");

            IRequestBase requestSession = await CompressFilesAsync(strCompressName,
                                                             compressFilePath,
                                                             totalFileNum,
                                                             fileList,
                                                             compressFormat,
                                                             strPWD,
                                                             compressLevel,
                                                             encryptType,
                                                             updateMode,
                                                             objExtData,
                                                             null);
            ManageEntry req = (ManageEntry) requestSession;
            req.StartWork();
            while (requestSession.IsFinish() != true )
            {
                if(!pfHttpFSCallback(requestSession.GetProgress(), requestSession.GetErrorCode()))
                {
                    if(reqCancellation != null)
                        reqCancellation.Cancel();
                }
                await Task.Delay(REQ_SLEEP_INTERVAL);
            }
        }
        public async Task<IRequestBase> CompressFilesAsync(String strCompressName,
                                                String compressFilePath,
                                                int totalFileNum,
                                                List<FileEntry> fileList,
                                                CompressFormatType compressFormat,
                                                String strPWD,
                                                CompressLevel compressLevel,
                                                CompressEncryptType encryptType,
                                                CompressUpdateMode updateMode,
                                                object objExtData,
                                                AsyncResponseCallback pfHttpFSCallback)
        {
            if(String.IsNullOrEmpty(strCompressName)) throw new ArgumentException("strCompressName");
            if(String.IsNullOrEmpty(compressFilePath)) throw new ArgumentException("compressFilePath");
            if(totalFileNum <= 0) throw new Exception("Wrong file num");
            if(fileList.Count <= 0) throw new Exception("Empty file list");
            Uri postUri = BuildCompressFilesUrl(strCompressName, compressFilePath, totalFileNum);
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            keyValues.Add(FORMDATA_DOP_CMD, DOP_CMD_CREATE_COMPRESS_FILE);
            keyValues.Add(FORMDATA_DOP_CMD_TYPE, DOP_CMD_TYPE_COMPRESS_FORMAT + SPLIT_FLAG + ((int)compressFormat));
            keyValues.Add(FORMDATA_DOP_CMD_EXTRA, DOP_CMD_EXTRA_COMPRESS_PWD + strPWD
                                        + SPLIT_FLAG + DOP_CMD_EXTRA_COMPRESS_LEVEL + (int)compressLevel
                                        + SPLIT_FLAG + DOP_CMD_EXTRA_COMPRESS_ENC_TYPE + (int)encryptType
                                        + SPLIT_FLAG + DOP_CMD_EXTRA_COMPRESS_UPDATE_MODE + (int)updateMode);

            String strTemp = "";
            for (int nIndex = 0; nIndex < fileList.Count; nIndex++)
            {
                FileEntry curEntry = fileList[nIndex];
                if (curEntry.EntryType == FileEntryType.ENTRY_FILE ||
                    curEntry.EntryType == FileEntryType.ENTRY_FOLDER)
                {
                    strTemp += curEntry.FullName + SPLIT_FLAG;
                }
            }

            if (strTemp.Length <= 0)
                throw new Exception("No file found");
            String strWholePath = strTemp.Remove(strTemp.Length - 1);
            keyValues.Add(FORMDATA_DOP_CMD_SOURCE_FILE, strWholePath);

            QtsHttpFormDataRequest requestSession = new QtsHttpFormDataRequest(objExtData, postUri, mHostConnection, QtsHttpRequestType.FS_COMPRESS_FILES, pfHttpFSCallback);
            requestSession.AddFormData(keyValues);
            mSessionQueue.Add(requestSession);
            return requestSession;
        }

        public async Task<List<ExtractEntry>> ListContentsOfExtractedFile(String strExtractedFileFullName,
                                                        int nStartIdx,
                                                        int nFileLimit,
                                                        CancellationTokenSource reqCancellation)
        {
            IRequestBase requestSession = await ListContentsOfExtractedFileAsync(strExtractedFileFullName, 
                                                                                  nStartIdx, 
                                                                                  nFileLimit, 
                                                                                  null, 
                                                                                  null);
            Boolean Completed = await CheckOperationCompleted(requestSession, reqCancellation);
            if(!Completed) 
                throw new Exception("Get list content fail");

            return ((QtsExtractFileListRequest)requestSession).GetExtractEntry();
        }
        public async Task<IRequestBase> ListContentsOfExtractedFileAsync(String strExtractedFileFullName,
                                                          int nStartIdx,
                                                          int nFileLimit,
                                                          object objExtData,
                                                          AsyncResponseCallback pfHttpFSCallback)
        {
            if(String.IsNullOrEmpty(strExtractedFileFullName)) throw new ArgumentException("strExtractedFileFullName");

            Uri getUri = BuildListContentsOfExtractedFileUrl(strExtractedFileFullName,
                                               nStartIdx,
                                               nFileLimit);
            QtsExtractFileListRequest requestSession = new QtsExtractFileListRequest(objExtData, getUri, mHostConnection, QtsHttpRequestType.FS_LIST_EXTRACTED_FILE, pfHttpFSCallback);
            mSessionQueue.Add(requestSession);
            return requestSession;
        }     
    }
}
