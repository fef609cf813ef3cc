using System.Collections.Generic;
using System.Threading.Tasks;
using QtsHttp.Comm;

namespace QtsHttp.FileStaion
{
    public interface IQtsHttpFileStation
    {
        Task<string> GetFirmwareVersion(global::System.Threading.CancellationTokenSource reqCancellation); //not null	此函數用來取得Server端的fw版本	
        Task<IRequestBase> GetFirmwareVersionAsync(object objExtData, AsyncResponseCallback fsCallback);

        Task<QtsHttp.Comm.APIResult> Login(string strHostName, string strUsername, string strPassword, bool bSecureConnection, long lPortNumber, string strComputerName);   //not null	此函數用來經由指定的Server端hostname 使用指定的使用者名稱跟合法的帳號之認證,進而取得相關存取授權	
        Task<QtsHttp.Comm.APIResult> Logout();

        Task<List<FileEntry>> GetShareFolderList(global::System.Threading.CancellationTokenSource reqCancellation);    //not null	取得Server端的Share FolderList	
        Task<IRequestBase> GetShareFolderListAsync(object objExtData, AsyncResponseCallback fsCallback);

        Task<int> GetFileListCount(string strPath, global::System.Threading.CancellationTokenSource reqCancellation);  //not null	取得指定folder list總數	
        Task<IRequestBase> GetFileListCountAsync(string strPath, object objExtData, AsyncResponseCallback pfHttpFSCallback);

        Task<List<FileEntry>> GetFileList(string strPath, int nStartIdx, int nFileLimit, global::System.Threading.CancellationTokenSource reqCancellation);  //not null	此函數是在指定的parameter後,所回傳的file and folder詳細資訊	
        Task<IRequestBase> GetFileListAsync(string strPath, int nStartIdx, int nFileLimit, object objExtData, AsyncResponseCallback pfHttpFSCallback);

        string GetFileURL(string strFileFullPath); //not null	此函數是可組成一個完整的檔案url以利下發API匯通共同存取相同檔案	
        string GetImgThumbURL(string strFileFullPath); //not null	此函數是可組成一個完整的media file url以利下發API與dmc.../Firetv/MediaServer連線後可下發到Client show出相關預覽圖	

        Task UploadFileByPath(string strUploadFilePath, string strToFilePath, object objExtData, global::System.IO.Stream streamUpload, SyncProgressBtyesCallback pfHttpFSCallback, global::System.Threading.CancellationTokenSource reqCancellation);	//not null	此函數用來從本地端Pad源頭執行upload file,on-going	
        Task<IRequestBase> UploadFileByPathAsync(string strUploadFilePath, string strToFilePath, global::System.IO.Stream streamUpload, object objExtData, AsyncResponseCallback fsCallback);

        Task<global::System.IO.Stream> DownloadFile(FileEntry downloadFileEntry, string strToFilePath, long lOffset, object objExtData, SyncProgressCallback pfHttpFSCallback, global::System.Threading.CancellationTokenSource reqCancellation);	//not null	此函數用來從本地端Pad源頭執行download file,on-going	
        Task<IRequestBase> DownloadFileAsync(FileEntry downloadFileEntry, string strToFilePath, long lOffset, object objExtData, AsyncResponseCallback pfHttpFSCallback);	//not null	此函數用來從本地端Pad源頭執行download file,on-going	
        Task<global::System.IO.Stream> DownloadFileByPath(string strDownloadFileFullPath, string strToFilePath, long lOffset, object objExtData, SyncProgressCallback pfHttpFSCallback, global::System.Threading.CancellationTokenSource reqCancellation);	//not null	此函數用來從本地端Pad源頭執行download file,on-going	
        Task<IRequestBase> DownloadFileByPathAsync(string strDownloadFileFullPath, string strToFilePath, long lOffset, object objExtData, AsyncResponseCallback pfHttpFSCallback);	//not null	此函數用來從本地端Pad源頭執行download file,on-going	

        Task<ShareLink> CreateShareLink(ShareLinkInfo ShareLinkInfo, global::System.Threading.CancellationTokenSource reqCancellation);  //not null	此函數是可以經由ShareLinkInfo中所夾帶的指定特殊參數下達給Server端,Server端然後提供相對應功能回覆此函數並印證某檔案具備的共享功能特性	
        Task<IRequestBase> CreateShareLinkAsync(ShareLinkInfo ShareLinkInfo, object objExtData, AsyncResponseCallback pfHttpFSCallback);

        Task<List<ShareLink>> GetShareLinkList(int nFileLimit, global::System.Threading.CancellationTokenSource reqCancellation);    //not null	此函數是可以經由指定取得Server端某檔案具備的共享功能特性之檔案清單	
        Task<IRequestBase> GetShareLinkListAsync(int nFileLimit, object objExtData, AsyncResponseCallback pfHttpFSCallback);

        Task DeleteShareLink(ShareLink ShareLink, global::System.Threading.CancellationTokenSource reqCancellation);

        Task<IRequestBase> DeleteShareLinkAsync(ShareLink ShareLink, object objExtData, AsyncResponseCallback pfHttpFSCallback);
        Task CreateFolder(FileEntry parentFolderEntry, string strCreateFolderName, global::System.Threading.CancellationTokenSource reqCancellation);
    }
}
