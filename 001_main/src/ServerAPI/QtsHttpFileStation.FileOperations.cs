/*
 * Exposes the file-station operations (create folder, copy, move, delete, search, status, rename,
 * modify time, compress, list archive contents) as thin public wrappers that check a few arguments
 * and hand off to lower-level helpers of the same partial class. Most operations come in two
 * forms. The awaited form takes a CancellationTokenSource and, for long-running work, a
 * SyncProgressCallback. The "Async" form takes objExtData and an AsyncResponseCallback and returns
 * the IRequestBase produced by the helper. Each entry point can also be addressed either by a
 * FileEntry or by a path string. The compiler selects the matching helper overload from the first
 * argument's type and the callback type.
 */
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
            // Because the method is async, these argument exceptions are stored in the returned
            // task and surface when the caller awaits it, not at the moment of the call.
            if(parentFolderEntry == null) throw new ArgumentNullException("parentFolderEntry");
            // Rejects both null and "" for the new folder name; a name made only of spaces still
            // passes this check.
            if(String.IsNullOrEmpty(strCreateFolderName)) throw new ArgumentException("strCreateFolderName");

            // Resolves to the CreateFolder overload that takes a FileEntry parent, unlike
            // CreateFolderByPathAsync, which passes a string path to a same-named overload.
            return await CreateFolder(parentFolderEntry, strCreateFolderName, objExtData, pfHttpFSCallback);
        }
        public async Task CopyFile(FileEntry fromEntry,
                        string strToPath,
                        int nMode,
                        object objExtData,
                        SyncProgressCallback pfHttpFSCallback,
                        CancellationTokenSource reqCancellation)
        {
            // The awaited copy requires a progress callback and checks nothing else here;
            // fromEntry, strToPath and nMode reach Copy exactly as given.
            if(pfHttpFSCallback == null) throw new ArgumentNullException("pfHttpFSCallback");

            // Passing a SyncProgressCallback and a cancellation source picks the awaited Copy
            // overload; the Async variant below reaches a different overload that takes an
            // AsyncResponseCallback.
            await Copy(fromEntry, 
                                                               strToPath, 
                                                               nMode, 
                                                               objExtData, 
                                                               pfHttpFSCallback, reqCancellation);
        }
        public async Task<IRequestBase> CopyFileAsync(FileEntry fromEntry,
                                          string strToPath,
                                          int nMode,
                                          object objExtData,
                                          AsyncResponseCallback pfHttpFSCallback)
        {
            // The async copy checks the source entry, the destination and the entry's FileName, so
            // an entry with an empty name fails here before any request is built.
            if(fromEntry == null) throw new ArgumentNullException("fromEntry");
            if(String.IsNullOrEmpty(strToPath)) throw new ArgumentException("strToPath");
            // This check reads fromEntry.FileName, so it must come after the null check on
            // fromEntry or it would throw NullReferenceException instead.
            if(String.IsNullOrEmpty(fromEntry.FileName)) throw new ArgumentException("fromEntry.FileName");
            
            // nMode is forwarded without validation; its meaning is left to the Copy helper.
            return await Copy(fromEntry, 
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
            // As with CopyFile, only the progress callback is checked before delegating to
            // FileStationMove with the cancellation source.
            if(pfHttpFSCallback == null) throw new ArgumentNullException("pfHttpFSCallback");

            await FileStationMove(fromEntry, 
                                                              strToPath, 
                                                              nMode, 
                                                              objExtData, 
                                                              pfHttpFSCallback, reqCancellation);
        }
        public async Task<IRequestBase> MoveFileAsync(FileEntry fromEntry,
                                          string strToPath,
                                          int nMode,
                                          object objExtData,
                                               AsyncResponseCallback pfHttpFSCallback)
        {
            // Mirrors CopyFileAsync: a null entry, an empty destination or an entry with no
            // FileName is rejected before FileStationMoveAsync is called.
            if(fromEntry == null) throw new ArgumentNullException("fromEntry");
            if(String.IsNullOrEmpty(strToPath)) throw new ArgumentException("strToPath");
            if(String.IsNullOrEmpty(fromEntry.FileName)) throw new ArgumentException("fromEntry.FileName");
            
            return await FileStationMoveAsync(fromEntry, 
                                strToPath,
                                nMode,
                                objExtData,
                                pfHttpFSCallback);
        }
        public async Task DeleteFile(FileEntry deleteFileEntry, CancellationTokenSource reqCancellation)
        {
            // Performs no local checks; a null entry or cancellation source goes straight to
            // FileStationDelete.
            await FileStationDelete(deleteFileEntry, reqCancellation);
        }
        public async Task<IRequestBase> DeleteFileAsync(FileEntry deleteFileEntry,
                                          object objExtData,
                                          AsyncResponseCallback pfHttpFSCallback)
        {
            // Only the entry itself is checked. objExtData and the callback may be null here and
            // are forwarded unchanged.
            if(deleteFileEntry == null) throw new ArgumentNullException("deleteFileEntry");
            
            return await FileStationDeleteAsync(deleteFileEntry, 
                           objExtData,
                           pfHttpFSCallback);
        }
        public async Task CreateFolderByPath(string strCreateFolderPath, 
                                             string strCreateFolderName,
                                             CancellationTokenSource reqCancellation)
        {
            // Forwards the parent path and folder name unchecked; the Async variant below is the
            // one that rejects empty strings.
            await FileStationCreateFolder(strCreateFolderPath, strCreateFolderName, reqCancellation);
        }
        public async Task<IRequestBase> CreateFolderByPathAsync(string strCreateFolderPath, 
                                                                string strCreateFolderName,
                                                                object objExtData,
                                                                AsyncResponseCallback pfHttpFSCallback)
        {
            // Path and name are both required. For example, ("", "New") throws here on the path
            // before the name is examined.
            if(String.IsNullOrEmpty(strCreateFolderPath)) throw new ArgumentException("strCreateFolderPath");
            if(String.IsNullOrEmpty(strCreateFolderName)) throw new ArgumentException("strCreateFolderName");

            return await CreateFolder(strCreateFolderPath, strCreateFolderName, objExtData, pfHttpFSCallback);
        }
        public async Task CopyFileByPath(string strFromPath,
                              string strToPath,
                              int nMode,
                              object objExtData,
                              SyncProgressCallback pfHttpFSCallback,
                              CancellationTokenSource reqCancellation)
        {
            // Path-based awaited copy: only the progress callback is required, and the string
            // overload of Copy is chosen by the type of strFromPath.
            if(pfHttpFSCallback == null) throw new ArgumentNullException("pfHttpFSCallback");

            await Copy(strFromPath,
                                                                    strToPath,
                                                                    nMode,
                                                                    objExtData,
                                                                    pfHttpFSCallback, reqCancellation);
        }
        public async Task<IRequestBase> CopyFileByPathAsync(string strFromPath,
                                                string strToPath,
                                                int nMode,
                                                object objExtData,
                                                AsyncResponseCallback pfHttpFSCallback)
        {
            // Both source and destination paths must be non-empty; nMode is not range-checked.
            if(String.IsNullOrEmpty(strFromPath)) throw new ArgumentException("strFromPath");
            if(String.IsNullOrEmpty(strToPath)) throw new ArgumentException("strToPath");
            
            return await Copy(strFromPath, 
                                strToPath,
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
            // Path-based awaited move delegates to Move rather than FileStationMove, which is the
            // helper the FileEntry-based MoveFile uses.
            if(pfHttpFSCallback == null) throw new ArgumentNullException("pfHttpFSCallback");

            await Move(strFromPath,
                                                                    strToPath,
                                                                    nMode,
                                                                    objExtData,
                                                                    pfHttpFSCallback, reqCancellation);
        }
        public async Task<IRequestBase> MoveFileByPathAsync(string strFromPath,
                                                string strToPath,
                                                int nMode,
                                                object objExtData,
                                                AsyncResponseCallback pfHttpFSCallback)
        {
            // Same empty-string checks as CopyFileByPathAsync, applied before the Async Move
            // overload.
            if(String.IsNullOrEmpty(strFromPath)) throw new ArgumentException("strFromPath");
            if(String.IsNullOrEmpty(strToPath)) throw new ArgumentException("strToPath");
            
            return await Move(strFromPath, 
                                strToPath,
                                nMode,
                                objExtData,
                                pfHttpFSCallback);
        }
        public async Task DeleteFileByPath(String strDeletePath,
                            CancellationTokenSource reqCancellation)
        {
            await DeleteAsync(strDeletePath, reqCancellation);
        }
        public async Task<IRequestBase> DeleteFileByPathAsync(String strDeletePath,
                                            object objExtData,
                                            AsyncResponseCallback pfHttpFSCallback)
        {
            // Only an empty or null path is rejected here; the callback is not checked.
            if(String.IsNullOrEmpty(strDeletePath)) throw new ArgumentException("strDeletePath");

            return await DeleteAsync(strDeletePath, objExtData, pfHttpFSCallback);
        }
        public async Task<List<FileEntry>> SearchFile(string strPath,
                                   string strQuery,
                                   int nFileLimit,
                                   CancellationTokenSource reqCancellation)
        {
            // Returns the helper's list directly. nFileLimit is forwarded as given, so any limit
            // rules, such as how zero or negative values are treated, belong to SearchAsync.
            return await SearchAsync(strPath, strQuery, nFileLimit, reqCancellation);
        }
        public async Task<IRequestBase> SearchFileAsync(string strPath,
                                         string strQuery,
                                         int nFileLimit,
                                         object objExtData,
                                         AsyncResponseCallback pfHttpFSCallback)
        {
            // No arguments are checked in this wrapper; path, query and limit all go straight to
            // the Async SearchAsync overload.
            return await SearchAsync(strPath, 
                                            strQuery, 
                                            nFileLimit, 
                                            objExtData, 
                                            pfHttpFSCallback);
        }
        public async Task<FileStatus> GetFileStatus(string strPath,
                                 CancellationTokenSource reqCancellation)
        {
            // Resolves to a two-argument GetFileStatusAsync overload taking the cancellation
            // source. It cannot bind to the three-argument public method below, which has no
            // optional parameters.
            return await GetFileStatusAsync(strPath, reqCancellation);
        }
        public async Task<IRequestBase> GetFileStatusAsync(string strPath,
                                            object objExtData,
                                            AsyncResponseCallback pfHttpFSCallback)
        {
            // The path must be non-empty before GetFileStatus_ASync is called.
            if(String.IsNullOrEmpty(strPath)) throw new ArgumentException("strPath");

            return await GetFileStatus_ASync(strPath, objExtData, pfHttpFSCallback);
        }
        public async Task RenameFile(string strRenamePath,
                          string strNewName,
                          CancellationTokenSource reqCancellation)
        {
            // Forwards the path and new name to Rename unchecked.
            await Rename(strRenamePath, strNewName, reqCancellation);
        }
        public async Task<IRequestBase> RenameFileAsync(string strRenamePath,
                                         string strNewName,
                                         object objExtData,
                                         AsyncResponseCallback pfHttpFSCallback)
        {
            // Unlike most Async wrappers in this class, this one performs no local argument checks
            // before calling Rename_ASync.
            return await Rename_ASync(strRenamePath, strNewName, objExtData, pfHttpFSCallback);       
        }

        public async Task<FileStatus> UpdateFileModifyDate(string strUpdateFilePath, 
                                            long modifyTime,
                                            CancellationTokenSource reqCancellation)
        {
            // The awaited form returns the FileStatus produced after the update, while
            // UpdateFileModifyDateAsync returns only the request handle. modifyTime is passed
            // through as a raw long, with no unit conversion here.
            return await UpdateModifyTimeWithFileStatusResult(strUpdateFilePath, modifyTime, reqCancellation);
        }
        public async Task<IRequestBase> UpdateFileModifyDateAsync(string strUpdateFilePath,
                                                   long modifyTime,
                                                   object objExtData,
                                                   AsyncResponseCallback pfHttpFSCallback)
        {
            // Only the file path is checked; modifyTime is not range-checked, so zero or negative
            // values reach the helper.
            if(String.IsNullOrEmpty(strUpdateFilePath)) throw new ArgumentException("strUpdateFilePath");

            return await UpdateModifyTime_ASync(strUpdateFilePath, modifyTime, objExtData, pfHttpFSCallback);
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
            // The awaited compress checks only the progress callback. Name, path, count and list
            // reach SendCompressRequestSync unvalidated.
            if(pfHttpFSCallback == null) throw new ArgumentNullException("pfHttpFSCallback");

            await SendCompressRequestSync(strCompressName,
                                                             compressFilePath,
                                                             totalFileNum,
                                                             fileList,
                                                             compressFormat,
                                                             strPWD,
                                                             compressLevel,
                                                             encryptType,
                                                             updateMode,
                                                             objExtData,
                                                             pfHttpFSCallback, reqCancellation);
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
            // The archive name and its target path must both be non-empty.
            if(String.IsNullOrEmpty(strCompressName)) throw new ArgumentException("strCompressName");
            if(String.IsNullOrEmpty(compressFilePath)) throw new ArgumentException("compressFilePath");
            // Throws a plain Exception rather than an argument exception. For example,
            // totalFileNum 0 or -1 fails here.
            if(totalFileNum <= 0) throw new Exception("Wrong file num");
            // fileList must be non-null, since Count is read directly. totalFileNum is not
            // compared with fileList.Count, so a count of 3 with a two-entry list passes both
            // checks.
            if(fileList.Count <= 0) throw new Exception("Empty file list");
            // strPWD and the format, level, encryption and update-mode values are forwarded
            // without local checks, so any combination reaches SendCompressRequestAsync.
            return await SendCompressRequestAsync(strCompressName, compressFilePath, totalFileNum, fileList, compressFormat, strPWD, compressLevel, encryptType, updateMode, objExtData, pfHttpFSCallback);
        }

        public async Task<List<ExtractEntry>> ListContentsOfExtractedFile(String strExtractedFileFullName,
                                                        int nStartIdx,
                                                        int nFileLimit,
                                                        CancellationTokenSource reqCancellation)
        {
            // Forwards the archive name, start index and limit unchecked to the awaited list
            // helper, which returns the archive's entries as ExtractEntry items.
            return await SendExtractFilesListRequestSync(strExtractedFileFullName, 
                                                                                  nStartIdx, 
                                                                                  nFileLimit, 
                                                                                  reqCancellation);
        }
        public async Task<IRequestBase> ListContentsOfExtractedFileAsync(String strExtractedFileFullName,
                                                          int nStartIdx,
                                                          int nFileLimit,
                                                          object objExtData,
                                                          AsyncResponseCallback pfHttpFSCallback)
        {
            // Only the archive name is checked. nStartIdx and nFileLimit go through as given, so
            // paging bounds are left to SendExtractFilesListRequestAsync.
            if(String.IsNullOrEmpty(strExtractedFileFullName)) throw new ArgumentException("strExtractedFileFullName");

            return await SendExtractFilesListRequestAsync(strExtractedFileFullName,
                                               nStartIdx,
                                               nFileLimit, objExtData, pfHttpFSCallback);
        }     
    }
}
