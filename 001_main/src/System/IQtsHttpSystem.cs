using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Net.Http;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;

using QtsHttp.Comm;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.FileStation.XmlResponse;
using QtsHttp.System.XmlResponse;

namespace QtsHttp.System
{
	/// <summary>
	/// Tells the callback which operation a ResponseCTX reports, so one AsyncResponseCallback can
	/// serve every call. Unknown is the zero default.
	/// </summary>
	public enum APIType
	{
		Unknown = 0,
		Login,
		Logout,
		GetSystemSetting,
		EnableFileStation,
	}

	/// <summary>
	/// Zero is VersionUnknown, so an unset field reads as unknown rather than as SystemApiV1.
	/// </summary>
	public enum APIVersion
	{
		VersionUnknown =0,
		SystemApiV1
	}

    /// <summary>
    /// Each operation comes in two forms. The Task form completes with the result. The Async form
    /// returns a request handle and reports through the supplied callback.
    /// </summary>
    public interface IQtsHttpSystem
    {
        /// <summary>
        /// AsyncDestroyRequest
        /// </summary>
        /// <param name="request">ICancellableRequest</param>
        bool DestroyRequest(IRequestBase request);

		/// <summary>
		/// Synchronize Get system settings
		/// </summary>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
		/// <returns>SettingInfo</returns>
        Task<SettingInfo> GetSystemSetting(CancellationTokenSource reqCancellation = null);

		/// <summary>
		/// Synchronize Enable File Station
		/// </summary>
		/// <param name="reqCancellation">Support CancellationToken, can be null</param>
        Task EnableFileStation(CancellationTokenSource reqCancellation = null);


////////////////////////////////ASYNCHRONIZE INTERFACE//////////////////////////////////
		/// <summary>
		/// ASyn Get System Setting
		/// </summary>
		Task<IRequestBase> GetSystemSettingAsync(object objExtData, AsyncResponseCallback systemCallback);
		
		/// <summary>
		/// ASyn Enable File Station
		/// </summary>
		Task<IRequestBase> EnableFileStationAsync(object objExtData, AsyncResponseCallback systemCallback);
    }



	/// <summary>
	/// Async callback delegate
	/// </summary>
	public delegate void AsyncResponseCallback(ResponseCTX responseCTX);


    /// <summary>
    /// Define CancellableRequest Operate interface
    /// </summary>
    public interface IRequestBase
    {
        /// <summary>
        /// Abort the async Request
        /// </summary>
        /// <returns></returns>
        bool Abort();

		/// <summary>
		/// Get system setting result
		/// </summary>
		SettingInfo ResponseSystemSetting();
    }
}
