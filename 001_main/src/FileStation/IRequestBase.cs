/*
 * Declares the progress and completion callback delegates and the request handle interface that
 * the async File Station calls return. A caller can abort the handle or read its result through
 * one Response method per result kind.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;

using QtsHttp.Comm;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.FileStation.XmlResponse;

namespace QtsHttp.FileStaion
{
    /// <summary>
    /// Reports a running byte total as a long, where SyncProgressCallback below reports an int
    /// progress value.
    /// </summary>
    public delegate void SyncProgressBtyesCallback(object lpData, long lTotalBytesTransferred);
    public delegate void SyncProgressCallback(object lpData, int nProgress);
    public delegate void AsyncResponseCallback(ResponseCTX responseCTX);

	public interface IRequestBase
	{
		bool Abort();

		int ResponseFileListCount();

		List<FileEntry> ResponseFileList();

		List<ExtractEntry> ResponseExtractFileList();

		ShareLink ResponseShareLink();

		List<ShareLink> ResponseShareLinkList();

		FileStatus	ResponseFileStatus();

		NASInfo	 ResponseNASInfo();

		string ResponseChunkUploadID();

		Stream ResponseDownloadStream();
	}
}
