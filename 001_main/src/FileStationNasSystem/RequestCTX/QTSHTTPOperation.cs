/*
 * Numbers the command operations of the two request families. File-station operations start at 256
 * and system operations at 512, so their values do not overlap: the file-station members end at
 * 290.
 */
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

using QtsHttp.Comm;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.FileStation.XmlResponse;
using QtsHttp.System.XmlResponse;
using QtsHttp.FileStaion;
using QtsHttp.System;

namespace QtsHttp.FileStationNasSystem.RequestCTX
{
    /// <summary>
    ///  Cmd Operations
    /// </summary>
    public enum QTSHTTPOperationFS
    {
        UnKnown = 256,
        /// <summary>
        /// The explicit 257 is the same value 256 would imply. Later members count on from it, with
        /// Logout at 258 and GetFirmwareVersion at 290.
        /// </summary>
        Login = 257,
        Logout,
        GstShareFolderList,
        GetFileListCount,
        GetFileList,
        GetFileStatus,
        Search,

        CreateFolder,
        Delete,
        Copy,
        QueryProgress,
        Move,

        CreateShareLink,
        GetShareLinkList,
        DeleteShareLink,

        UploadFile,
        DownloadFile,

        Rename,
        UpdateModifyTime,

        CompressFiles,
        CancelCompress,
        GetCompressStatus,

        ListContentsExtractedFile,
        ExtractedFile,
        CancelExtract,
        GetExtractStatus,

        GetDomainIPList,
        GetTranscodeList,
        AddVideoTransCode,
        DeleteVideoTransCode,
        CreateChunkedUploadID,
        ChunkedUpload,
        DeleteChunkedUploadFile,
        GetFirmwareVersion
    }

    public enum QTSHTTPOperationSys
    {
        Unknown = 512,
        /// <summary>
        /// Later members count on from here: Logout is 514, GetSystemSetting 515 and
        /// EnableFileStstion 516.
        /// </summary>
        Login = 513,
        Logout,
        GetSystemSetting,
        EnableFileStstion,
    }
}
