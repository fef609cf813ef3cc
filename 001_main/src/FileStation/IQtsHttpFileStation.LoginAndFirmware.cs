/*
 * Declares file station calls for reading the server firmware version, either awaited with a
 * cancellation source or started with caller data and a callback, and for logging in to a host and
 * logging out.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using QtsHttp.Comm;

namespace QtsHttp.FileStaion
{
    public partial interface IQtsHttpFileStation
    {
        Task<string> GetFirmwareVersion(global::System.Threading.CancellationTokenSource reqCancellation); //not null	此函數用來取得Server端的fw版本	
        Task<IRequestBase> GetFirmwareVersionAsync(object objExtData, AsyncResponseCallback fsCallback);

        Task<QtsHttp.Comm.APIResult> Login(string strHostName, string strUsername, string strPassword, bool bSecureConnection, long lPortNumber, string strComputerName);   //not null	此函數用來經由指定的Server端hostname 使用指定的使用者名稱跟合法的帳號之認證,進而取得相關存取授權	
        Task<QtsHttp.Comm.APIResult> Logout();
    }
}
