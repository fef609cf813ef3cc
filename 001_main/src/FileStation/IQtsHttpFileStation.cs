using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

using QtsHttp.Comm;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.FileStation.XmlResponse;
using QtsHttp.FileStationNasSystem.RequestCTX;
using QtsHttp.FileStaion;

namespace QtsHttp.FileStaion
{
	/// <summary>
	/// Chooses the archive format for CompressFiles and CompressFilesAsync. The values are fixed
	/// explicitly, so reordering the members does not change the integer each one converts to.
	/// </summary>
	public enum CompressFormatType
	{
		/// <summary>
		/// Zero is default(CompressFormatType), so a format field that is never assigned means Zip.
		/// </summary>
		Type_Zip = 0,
	    /// <summary>
	    /// Casting any int other than 0 or 1 to this type still compiles, but the result names no
	    /// member.
	    /// </summary>
	    Type_7Z	= 1
	}

	/// <summary>
	/// Passed as compressLevel to CompressFiles. The numbers do not follow size or speed: Large is
	/// 1 and Fast is 2. Never compare levels with &lt; or &gt;; test for a specific member instead.
	/// </summary>
	public enum CompressLevel
	{
		/// <summary>
		/// Zero, so a CompressLevel that is never assigned means Normal.
		/// </summary>
		Normal = 0,
	    Large = 1,
	    Fast = 2
	}

	/// <summary>
	/// Passed as encryptType next to strPWD to CompressFiles. The password and the algorithm are
	/// separate parameters, so setting one does not set the other.
	/// </summary>
	public enum CompressEncryptType
	{
		/// <summary>
		/// Zero, so an encryptType that is never assigned means AES256. This type has no member
		/// that means no encryption.
		/// </summary>
		AES256 = 0,
	    ZipCrypto = 1
	}

	/// <summary>
	/// Passed as updateMode to CompressFiles. The values 0 to 3 are fixed explicitly, so their
	/// order in source does not matter.
	/// </summary>
	public enum CompressUpdateMode
	{
	    /// <summary>
	    /// Zero, so an update mode that is never assigned means AddReplace.
	    /// </summary>
	    AddReplace = 0,
	    UpdateAdd = 1,
	    Existing = 2,
	    /// <summary>
	    /// This is 3, the highest value. An int outside 0 to 3 cast to this type matches no member.
	    /// </summary>
	    Synchronize = 3
	}

	/// <summary>
	/// Passed as extractMode to ExtractFiles. The parameter docs describe partTotalFileSize and
	/// partExtractfileList only for part extraction, so they go with Part rather than ALL.
	/// </summary>
	public enum ExtractMode
	{
		/// <summary>
		/// Zero, so an extract mode that is never assigned means the whole archive.
		/// </summary>
		ALL = 0,
	    Part = 1
	}

	/// <summary>
	/// Passed as extractPathMode to ExtractFiles, where it selects the folder structure of the
	/// extracted files.
	/// </summary>
	public enum ExtractPathMode
	{
		/// <summary>
		/// Zero, so a path mode that is never assigned means None.
		/// </summary>
		None = 0,
	    Full = 1
	}
	
	/// <summary>
	/// Passed as overWrite to ExtractFiles. CopyFile, MoveFile and their ByPath forms take a plain
	/// int nMode instead of this type.
	/// </summary>
	public enum OverWrite
	{
		/// <summary>
		/// Zero, so an overWrite value that is never assigned skips existing files rather than
		/// replacing them.
		/// </summary>
		Skip = 0,
	    /// <summary>
	    /// This member shares its name with its enum, so outside the type it is written
	    /// OverWrite.OverWrite.
	    /// </summary>
	    OverWrite = 1
	}

	/// <summary>
	/// FileStation has no explicit value and so is 1. Adding a member before it would change that
	/// number.
	/// </summary>
	public enum StationType
	{
		/// <summary>
		/// Zero, so a StationType that is never assigned means NasSystem.
		/// </summary>
		NasSystem = 0,
		FileStation
	}	

	/// <summary>
	/// Only Unknow has an explicit value. Every other member is the previous value plus one, so
	/// GetFileListCount is 1 and NASChangeFolder is 28. Inserting or removing a member shifts the
	/// number of every member after it, which changes any value already stored or exchanged as an
	/// integer. Add new members at the end.
	/// </summary>
	public enum APIType
	{
		/// <summary>
		/// Zero is default(APIType), so an APIType field that is never assigned reads as Unknow.
		/// </summary>
		Unknow = 0,

		GetFileListCount,

		GetFileList,

		GetShareFolderList,

		CreateShareLink,

		GetShareLinkList,

		DeleteShareLink,

		CreateFolder,

		CopyFile,

		MoveFile,

		DeletFile,

		UploadFile,

		DownloadFile,

		GetFileStatus,

		Search,

		Rename,

		UpdateModifyDate,

		CompressFile,

		ListContentsExtractedFile,

		ExtractedFile,

		GetDomainIpList,

		AddVideoTranscodeFile,

		DeleteVideoTranscodeFile,

		CreateChunkedUploadID,

		ChunkedUpload,

		DeleteChunkedUploadFile,

		GetTranscodeFileList,

		/// <summary>
		/// This member is 27.
		/// </summary>
		GetChunkUploadID,
		/// <summary>
		/// This is 28, the highest value. A member appended after it becomes 29.
		/// </summary>
		NASChangeFolder
	}

	/// <summary>
	/// FileStationApiV1 is the only named version.
	/// </summary>
	public enum APIVersion
	{
		/// <summary>
		/// Zero, so an APIVersion that is never assigned reads as unknown.
		/// </summary>
		VersionUnknow = 0,
		/// <summary>
		/// This is 1 by implicit numbering. A later version appended after it keeps this number
		/// unchanged.
		/// </summary>
		FileStationApiV1
	}


	public partial interface IQtsHttpFileStation
	{
		/// <summary>
		///  Synchronize CreateChunkedUploadID
		/// </summary>
		/// <param name="strUploadTempPath">Share1\upload\uploada.txt</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns>UploadID string</returns>
		Task<string> CreateChunkedUploadID(string strUploadTempPath,CancellationTokenSource reqCancellation = null);

		/// <summary>
		///  ChunkedUploadFileByPath
		/// </summary>
		/// <param name="strUploadFilePath">Src/abc/man/a.txt</param>
		/// <param name="strToFilePath">Share1/upload/uploada.txt</param>
		/// <param name="strRenameOriDestFileName">renameOriDestFileName</param>
		/// <param name="strUploadID">UploadID</param>
		/// <param name="strUploadTempPath">Share1/upload/uploada.txt</param>
		/// <param name="strMT">N</param>
		/// <param name="streamUpload">http Stream, use this when upload from android BB or  wp8</param>
		/// <param name="lpData">customer callback arg</param>
		/// <param name="pfHttpFSCallback">callback to check progress and transmitted bytes</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task ChunkedUploadFileByPath(string strUploadFilePath, 
		                                string strToFilePath, 
		                                string strRenameOriDestFileName,
		                                string strUploadID, 
		                                string strUploadTempPath, 
		                                string strMT, 
		                                Stream streamUpload,
		                                object lpData, 
		                                SyncProgressBtyesCallback pfHttpFSCallback,
		                                CancellationTokenSource reqCancellation = null);

		/// <summary>
		///  DeleteChunkedUploadFile
		/// </summary>
		/// <param name="strUploadID">UploadID</param>
		/// <param name="strUploadTempPath">Share1/upload/uploada.txt</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task DeleteChunkedUploadFile(string strUploadID, 
		                                string strUploadTempPath,
		                                CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize GetShareFolderList 
		/// </summary>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns>List<FileEntry></returns>
		Task<List<FileEntry>> GetShareFolderList(CancellationTokenSource reqCancellation = null);
		

		/// <summary>
		/// Synchronize GetFileListCount 
		/// </summary>
		/// <param name="strPath">Path</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns></returns>
		Task<int> GetFileListCount(string strPath,CancellationTokenSource reqCancellation = null);


		/// <summary>
		/// Synchronize GetFileList 
		/// </summary>
		/// <param name="strPath">Path</param>
		/// <param name="nStartIdx">Start idx</param>
		/// <param name="nFileLimit">Max count per page</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns>List<FileEntry></returns>
		Task<List<FileEntry>> GetFileList(string strPath, 
											int nStartIdx, 
											int nFileLimit,
											CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize CreateShareLink
		/// </summary>
		/// <param name="ShareLinkInfo">ShareLinkInfo</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns>ShareLink</returns>
		Task<ShareLink> CreateShareLink(ShareLinkInfo ShareLinkInfo,CancellationTokenSource reqCancellation = null);


		/// <summary>
		/// Synchronize GetShareLinkList
		/// </summary>
		/// <param name="nFileLimit">Max count per page</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns>List<ShareLink></returns>
		Task<List<ShareLink>> GetShareLinkList(int nFileLimit,CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize DeleteShareLink
		/// </summary>
		/// <param name="ShareLink">ShareLink</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task DeleteShareLink(ShareLink ShareLink,CancellationTokenSource reqCancellation = null);


		/// <summary>
		///  Synchronize CreateFolder
		/// </summary>
		/// <param name="parentFolderEntry">FileEntry</param>
		/// <param name="strCreateFolderName">create newfolder name under parentFolderEntry</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task CreateFolder(FileEntry parentFolderEntry,
							string strCreateFolderName,
							CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize CopyFile
		/// </summary>
		/// <param name="fromEntry">from FileEntry</param>
		/// <param name="strToPath">Copy to path</param>
		/// <param name="nMode">copy or not overwrite</param>
		/// <param name="lpData">customer callback arg</param>
		/// <param name="pfHttpFSCallback">callback to check progress</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task CopyFile(FileEntry fromEntry, 
						string strToPath,
						int nMode, 
						object lpData, 
						SyncProgressCallback pfHttpFSCallback,
						CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize MoveFile
		/// </summary>
		/// <param name="fromEntry">from FileEntry</param>
		/// <param name="strToPath">Move to path</param>
		/// <param name="nMode">Move or not overwrite</param>
		/// <param name="lpData">customer callback arg</param>
		/// <param name="pfHttpFSCallback">callback to check progress</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task MoveFile(FileEntry fromEntry,
						string strToPath,
						int nMode,
						object lpData,
						SyncProgressCallback pfHttpFSCallback,
						CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize DeleteFile
		/// </summary>
		/// <param name="deleteFileEntry">To delete FileEntry</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task DeleteFile(FileEntry deleteFileEntry,CancellationTokenSource reqCancellation = null);

		/// <summary>
		///  Synchronize CreateFolderByPath
		/// </summary>
		/// <param name="strCreateFolderPath">Create path</param>
		/// <param name="strCreateFolderName">Create NewFolder Name</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task CreateFolderByPath(string strCreateFolderPath,
								string strCreateFolderName,
								CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize CopyFileByPath
		/// </summary>
		/// <param name="strFromPath">From path</param>
		/// <param name="strToPath">Copy to path</param>
		/// <param name="nMode">copy or not overwrite</param>
		/// <param name="lpData">customer callback arg</param>
		/// <param name="pfHttpFSCallback">callback to check progress</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task CopyFileByPath(string strFromPath,
							string strToPath,
							int nMode,
							object lpData,
							SyncProgressCallback pfHttpFSCallback,
							CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize MoveFileByPath
		/// </summary>
		/// <param name="strFromPath">From path</param>
		/// <param name="strToPath">Move to path</param>
		/// <param name="nMode">move or not overwrite</param>
		/// <param name="lpData">customer callback arg</param>
		/// <param name="pfHttpFSCallback">callback to check progress</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task MoveFileByPath(string strFromPath,
							string strToPath,
							int nMode,
							object lpData,
							SyncProgressCallback pfHttpFSCallback,
							CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize DeleteFileByPath
		/// </summary>
		/// <param name="strDeletePath">Delete Path</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task DeleteFileByPath(string strDeletePath,CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// SearchFile
		/// </summary>
		/// <param name="strPath">Search path</param>
		/// <param name="strQuery">Search filename with match filename</param>
		/// <param name="nFileLimit">Max count per page</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns>List<FileEntry></returns>
		Task<List<FileEntry>> SearchFile(string strPath,string strQuery,int nFileLimit,CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// GetFileStatus
		/// </summary>
		/// <param name="strPath">Path</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns>FileStatus</returns>
		Task<FileStatus> GetFileStatus(string strPath,CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// RenameFile
		/// </summary>
		/// <param name="strRenamePath">Source path</param>
		/// <param name="strNewName">Rename</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task RenameFile(string strRenamePath,string strNewName,CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// UpdateFileModifyDate
		/// </summary>
		/// <param name="strUpdateFilePath">Path</param>
		/// <param name="modifyTime">timestamp</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns>FileStatus</returns>
		Task<FileStatus> UpdateFileModifyDate(string strUpdateFilePath,long modifyTime,CancellationTokenSource reqCancellation = null);

		/// <summary>
		///  CompressFiles
		/// </summary>
		/// <param name="strCompressName">Compress Name</param>
		/// <param name="compressFilePath">Compress to zip</param>
		/// <param name="totalFileNum">file count</param>
		/// <param name="fileList">need to compress filelist</param>
		/// <param name="compressFormat">CompressFormatType</param>
		/// <param name="strPWD">Compress zip file password</param>
		/// <param name="compressLevel">Comperss zip level CompressLevel</param>
		/// <param name="encryptType">encrypt algorithm as CompressEncryptType</param>
		/// <param name="updateMode">Update Mode </param>
		/// <param name="lpData">customer callback arg</param>
		/// <param name="pfHttpFSCallback">callback to check progress</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task CompressFiles(string strCompressName,
							string compressFilePath,
							int totalFileNum,
							List<FileEntry> fileList,
							CompressFormatType compressFormat,
							string strPWD,
							CompressLevel compressLevel,
							CompressEncryptType encryptType,
							CompressUpdateMode updateMode,
							object lpData,
							SyncProgressCallback pfHttpFSCallback,
							CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize ListContentsExtractedFile
		/// </summary>
		/// <param name="strExtractedFileFullName">Path</param>
		/// <param name="nStartIdx">Start idx</param>
		/// <param name="nFileLimit">Max count per page</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns>List<ExtractEntry></returns>
		Task<List<ExtractEntry>> ListContentsOfExtractedFile(string strExtractedFileFullName, 
																int nStartIdx, 
																int nFileLimit,
																CancellationTokenSource reqCancellation = null);

		/// <summary>
		///  ExtractFiles
		/// </summary>
		/// <param name="strExtractedFileFullName">Extract file path</param>
		/// <param name="strToPath">Extract to path</param>
		/// <param name="strPWD">File password if file need password</param>
		/// <param name="extractMode">Extract mode</param>
		/// <param name="partTotalFileSize">counts if partExtract</param>
		/// <param name="partExtractfileList">partExtractfileList string</param>
		/// <param name="overWrite">Overwritten existing files</param>
		/// <param name="extractPathMode">Folder Structure for Extracted Files mode</param>
		/// <param name="lpData">customer callback arg</param>
		/// <param name="pfHttpFSCallback">callback to check progress</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task ExtractFiles(string strExtractedFileFullName,
							string strToPath,
							string strPWD,
							ExtractMode extractMode,
							int partTotalFileSize,
							List<string> partExtractfileList,
							OverWrite overWrite,
							ExtractPathMode extractPathMode,
							object lpData,
							SyncProgressCallback pfHttpFSCallback,
							CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize GetDomainIPList
		/// </summary>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns>NASInfo</returns>
		Task<NASInfo> GetDomainIPList(CancellationTokenSource reqCancellation = null);


		/// <summary>
		///  Synchronize AddVideoTranscode
		/// </summary>
		/// <param name="strVideoFileFullPath">Path</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task AddVideoTranscode(string strVideoFileFullPath,CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize DeleteVideoTranscode
		/// </summary>
		/// <param name="strVideoFileFullPath">File path</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task DeleteVideoTranscode(string strVideoFileFullPath,CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize DownloadFile
		/// </summary>
		/// <param name="downloadFileEntry">Download FileEntry</param>
		/// <param name="strToFilePath">Save as FilePath</param>
		/// <param name="lOffset">From offset x</param>
		/// <param name="lpData">customer callback arg</param>
		/// <param name="pfHttpFSCallback">callback to check progress</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns>Download Stream</returns>
		Task<Stream>  DownloadFile(FileEntry downloadFileEntry,
									string strToFilePath,
									long lOffset,
									object lpData,
									SyncProgressCallback pfHttpFSCallback,
									CancellationTokenSource reqCancellation = null);
		
		/// <summary>
		///  Synchronize DownloadFileByPath
		/// </summary>
		/// <param name="strDownloadFileFullPath">Source path</param>
		/// <param name="strToFilePath">Save as FilePath</param>
		/// <param name="lOffset">From offset x</param>
		/// <param name="lpData">customer callback arg</param>
		/// <param name="pfHttpFSCallback">callback to check progress</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns>Download Stream</returns>
		Task<Stream>  DownloadFileByPath(string strDownloadFileFullPath,
								string strToFilePath,
								long lOffset,
								object lpData,
								SyncProgressCallback pfHttpFSCallback,
								CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize UploadFileByPath
		/// </summary>
		/// <param name="strUploadFilePath">Uplad from path</param>
		/// <param name="strToFilePath">Uplad to path</param>
		/// <param name="lpData">customer callback arg</param>
		/// <param name="streamUpload">http Stream, use this when upload from android BB or  wp8</param>
		/// <param name="pfHttpFSCallback">callback to check progress and transmitted bytes</param>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		Task UploadFileByPath(string strUploadFilePath,
								string strToFilePath,
								object lpData,
								Stream streamUpload,
								SyncProgressBtyesCallback pfHttpFSCallback,
								CancellationTokenSource reqCancellation = null);


		/// <summary>
		///  AsyncDestroyRequest
		/// </summary>
		/// <param name="request">ICancellableRequest</param>
		bool DestroyRequest(IRequestBase request);

		/// <summary>
		/// Get file stream url path
		/// </summary>
		/// <param name="strFileFullPath">String path</param>
		/// <returns>Full url</returns>
		string GetFileURL(string strFileFullPath);

		/// <summary>
		/// Get image  thumb stream url path
		/// </summary>
		/// <param name="strFileFullPath">String path</param>
		/// <returns>Full url</returns>
		string GetImgThumbURL(string strFileFullPath);


//////////////////////////////////////ASYNC INTERFACE///////////////////////////////////
		/// <summary>
		/// ASynchronize GetShareFolderList
		/// </summary>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> GetShareFolderListAsync(
									object lpData,
									AsyncResponseCallback pfHttpFSCallback);	

		/// <summary>
		/// ASynchronize GetFileListCount
		/// </summary>
		/// <param name="strPath">Path</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> GetFileListCountAsync(
									string strPath, 
									object lpData,
									AsyncResponseCallback pfHttpFSCallback);	
		
		/// <summary>
		/// ASynchronize GetFileList
		/// </summary>
		/// <param name="strPath">Path</param>
		/// <param name="nStartIdx">Start idx</param>
		/// <param name="nFileLimit">Max count per page</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> GetFileListAsync(string strPath, 
											int nStartIdx, 
											int nFileLimit, 
											object lpData,
											AsyncResponseCallback pfHttpFSCallback);	


		/// <summary>
		///  ASynchronize CreateChunkedUploadID
		/// </summary>
		/// <param name="strUploadTempPath">Share1/upload/uploada.txt</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>ChunkedUploadID string</returns>
		Task<IRequestBase> CreateChunkedUploadIDAsync(string strUploadTempPath,
									object lpData,
									AsyncResponseCallback pfHttpFSCallback);	
		/// <summary>
		///  ChunkedUploadFileByPath
		/// </summary>
		/// <param name="strUploadFilePath">Src/abc/man/a.txt</param>
		/// <param name="strToFilePath">Share1/upload/uploada.txt</param>
		/// <param name="strRenameOriDestFileName">renameOriDestFileName</param>
		/// <param name="strUploadID">UploadID</param>
		/// <param name="strUploadTempPath">Share1/upload/uploada.txt</param>
		/// <param name="strMT">N</param>
		/// <param name="streamUpload">http Stream, use this when upload from android BB or  wp8</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> ChunkedUploadFileByPathAsync(string strUploadFilePath, 
											string strToFilePath, 
											string strRenameOriDestFileName,
											string strUploadID, 
											string strUploadTempPath, 
											string strMT, 
											Stream streamUpload,
											object lpData,
											AsyncResponseCallback pfHttpFSCallback);	

		/// <summary>
		///  DeleteChunkedUploadFile
		/// </summary>
		/// <param name="strUploadID">UploadID</param>
		/// <param name="strUploadTempPath">Share1/upload/uploada.txt</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> DeleteChunkedUploadFileAsync(string strUploadID, 
											string strUploadTempPath,
											object lpData,
											AsyncResponseCallback pfHttpFSCallback);	


		/// <summary>
		/// ASynchronize CreateShareLink
		/// </summary>
		/// <param name="ShareLinkInfo">ShareLinkInfo</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> CreateShareLinkAsync(ShareLinkInfo ShareLinkInfo,
											object lpData,
											AsyncResponseCallback pfHttpFSCallback);	

		/// <summary>
		/// ASynchronize GetShareLinkList
		/// </summary>
		/// <param name="nFileLimit">Max count per page</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> GetShareLinkListAsync(int nFileLimit,
											object lpData,
											AsyncResponseCallback pfHttpFSCallback);	
		/// <summary>
		/// ASynchronize DeleteShareLink
		/// </summary>
		/// <param name="ShareLink">ShareLink</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> DeleteShareLinkAsync(ShareLink ShareLink,
											object lpData,
											AsyncResponseCallback pfHttpFSCallback);	

		/// <summary>
		///  ASynchronize CreateFolder
		/// </summary>
		/// <param name="parentFolderEntry">FileEntry</param>
		/// <param name="strCreateFolderName">create newfolder name under parentFolderEntry</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> CreateFolderAsync(FileEntry parentFolderEntry,
							string strCreateFolderName,
							object lpData,
							AsyncResponseCallback pfHttpFSCallback);	

		/// <summary>
		/// ASynchronize CopyFile
		/// </summary>
		/// <param name="fromEntry">from FileEntry</param>
		/// <param name="strToPath">Copy to path</param>
		/// <param name="nMode">copy or not overwrite</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> CopyFileAsync(FileEntry fromEntry, 
						string strToPath,
						int nMode, 
						object lpData, 
						AsyncResponseCallback pfHttpFSCallback);	

		/// <summary>
		/// ASynchronize MoveFile
		/// </summary>
		/// <param name="fromEntry">from FileEntry</param>
		/// <param name="strToPath">Move to path</param>
		/// <param name="nMode">Move or not overwrite</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> MoveFileAsync(FileEntry fromEntry,
						string strToPath,
						int nMode,
						object lpData,
						AsyncResponseCallback pfHttpFSCallback);

		/// <summary>
		/// ASynchronize DeleteFile
		/// </summary>
		/// <param name="deleteFileEntry">To delete FileEntry</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> DeleteFileAsync(FileEntry deleteFileEntry,
											object lpData,
											AsyncResponseCallback pfHttpFSCallback);	

		/// <summary>
		///  Synchronize CreateFolderByPath
		/// </summary>
		/// <param name="strCreateFolderPath">Create path</param>
		/// <param name="strCreateFolderName">Create NewFolder Name</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> CreateFolderByPathAsync(
											string strCreateFolderPath,
											string strCreateFolderName,
											object lpData,
											AsyncResponseCallback pfHttpFSCallback);

		/// <summary>
		/// ASynchronize CopyFileByPath
		/// </summary>
		/// <param name="strFromPath">From path</param>
		/// <param name="strToPath">Copy to path</param>
		/// <param name="nMode">copy or not overwrite</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> CopyFileByPathAsync(string strFromPath,
						string strToPath,
						int nMode,
						object lpData,
						AsyncResponseCallback pfHttpFSCallback);

		/// <summary>
		/// ASynchronize MoveFileByPath
		/// </summary>
		/// <param name="strFromPath">From path</param>
		/// <param name="strToPath">Move to path</param>
		/// <param name="nMode">move or not overwrite</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> MoveFileByPathAsync(string strFromPath,
						string strToPath,
						int nMode,
						object lpData,
						AsyncResponseCallback pfHttpFSCallback);

		/// <summary>
		/// ASynchronize DeleteFileByPath
		/// </summary>
		/// <param name="strDeletePath">Delete Path</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> DeleteFileByPathAsync(string strDeletePath,
											object lpData,
											AsyncResponseCallback pfHttpFSCallback);	

		/// <summary>
		/// ASynchronize SearchFile
		/// </summary>
		/// <param name="strPath">Search path</param>
		/// <param name="strQuery">Search filename with match filename</param>
		/// <param name="nFileLimit">Max count per page</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> SearchFileAsync(string strPath, 
											string strQuery, 
											int nFileLimit, 
											object lpData,
											AsyncResponseCallback pfHttpFSCallback);

		/// <summary>
		/// ASynchronize GetFileStatus
		/// </summary>
		/// <param name="strPath">Path</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> GetFileStatusAsync(string strPath,
												object lpData,
												AsyncResponseCallback pfHttpFSCallback);		

		/// <summary>
		/// ASynchronize RenameFile
		/// </summary>
		/// <param name="strRenamePath">Source path</param>
		/// <param name="strNewName">Rename</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> RenameFileAsync(string strRenamePath,
											string strNewName,
											object lpData,
											AsyncResponseCallback pfHttpFSCallback);		

		/// <summary>
		/// ASynchronize UpdateFileModifyDate
		/// </summary>
		/// <param name="strUpdateFilePath">Path</param>
		/// <param name="modifyTime">timestamp</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> UpdateFileModifyDateAsync(string strUpdateFilePath,
												long modifyTime,
												object lpData,
												AsyncResponseCallback pfHttpFSCallback);		

		/// <summary>
		/// ASynchronize CompressFiles
		/// </summary>
		/// <param name="strCompressName">Compress Name</param>
		/// <param name="compressFilePath">Compress to zip</param>
		/// <param name="totalFileNum">file count</param>
		/// <param name="fileList">need to compress filelist</param>
		/// <param name="compressFormat">CompressFormatType</param>
		/// <param name="strPWD">Compress zip file password</param>
		/// <param name="compressLevel">Comperss zip level CompressLevel</param>
		/// <param name="encryptType">encrypt algorithm as CompressEncryptType</param>
		/// <param name="updateMode">Update Mode </param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> CompressFilesAsync(string strCompressName,
							string compressFilePath,
							int totalFileNum,
							List<FileEntry> fileList,
							CompressFormatType compressFormat,
							string strPWD,
							CompressLevel compressLevel,
							CompressEncryptType encryptType,
							CompressUpdateMode updateMode,
							object lpData,
							AsyncResponseCallback pfHttpFSCallback);		

		/// <summary>
		/// Synchronize ListContentsExtractedFile
		/// </summary>
		/// <param name="strExtractedFileFullName">Path</param>
		/// <param name="nStartIdx">Start idx</param>
		/// <param name="nFileLimit">Max count per page</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> ListContentsOfExtractedFileAsync(
											string strExtractedFileFullName,
											int nStartIdx,
											int nFileLimit,
											object lpData,
											AsyncResponseCallback pfHttpFSCallback);		

		/// <summary>
		/// ASynchronize ExtractFiles
		/// </summary>
		/// <param name="strExtractedFileFullName">Extract file path</param>
		/// <param name="strToPath">Extract to path</param>
		/// <param name="strPWD">File password if file need password</param>
		/// <param name="extractMode">Extract mode</param>
		/// <param name="partTotalFileSize">counts if partExtract</param>
		/// <param name="partExtractfileList">partExtractfileList string</param>
		/// <param name="overWrite">Overwritten existing files</param>
		/// <param name="extractPathMode">Folder Structure for Extracted Files mode</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> ExtractFilesAsync(string strExtractedFileFullName,
							string strToPath,
							string strPWD,
							ExtractMode extractMode,
							int partTotalFileSize,
							List<string> partExtractfileList,
							OverWrite overWrite,
							ExtractPathMode extractPathMode,
							object lpData,
							AsyncResponseCallback pfHttpFSCallback);		

		/// <summary>
		/// ASynchronize GetDomainIPList
		/// </summary>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> GetDomainIPListAsync(object lpData, AsyncResponseCallback pfHttpFSCallback);		

		/// <summary>
		///  ASynchronize AddVideoTranscode
		/// </summary>
		/// <param name="strVideoFileFullPath">Path</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> AddVideoTranscodeAsync(string strVideoFileFullPath,object lpData, AsyncResponseCallback pfHttpFSCallback);		

		/// <summary>
		/// ASynchronize DeleteVideoTranscode
		/// </summary>
		/// <param name="strVideoFileFullPath">File path</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> DeleteVideoTranscodeAsync(string strVideoFileFullPath,object lpData, AsyncResponseCallback pfHttpFSCallback);		

		/// <summary>
		/// ASynchronize DownloadFile
		/// </summary>
		/// <param name="downloadFileEntry">Download FileEntry</param>
		/// <param name="strToFilePath">Save as FilePath</param>
		/// <param name="lOffset">From offset x</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> DownloadFileAsync(FileEntry downloadFileEntry,
									string strToFilePath,
									long lOffset,
									object lpData,
									AsyncResponseCallback pfHttpFSCallback);		

		/// <summary>
		/// ASynchronize DownloadFileByPath
		/// </summary>
		/// <param name="strDownloadFileFullPath">Source path</param>
		/// <param name="strToFilePath">Save as FilePath</param>
		/// <param name="lOffset">From offset x</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> DownloadFileByPathAsync(string strDownloadFileFullPath,
								string strToFilePath,
								long lOffset,
								object lpData,
								AsyncResponseCallback pfHttpFSCallback);		

		/// <summary>
		/// ASynchronize UploadFileByPath
		/// </summary>
		/// <param name="strUploadFilePath">Uplad from path</param>
		/// <param name="strToFilePath">Uplad to path</param>
		/// <param name="streamUpload">http Stream, use this when upload from android BB or  wp8</param>
		/// <param name="lpData">Data will pass to callback function as param</param>
		/// <param name="pfHttpFSCallback">Callback when proceed is finished</param>
		/// <returns>IRequestBase</returns>
		Task<IRequestBase> UploadFileByPathAsync(string strUploadFilePath,
								string strToFilePath,
								Stream streamUpload,
								object lpData,
								AsyncResponseCallback pfHttpFSCallback);		
	}

}
