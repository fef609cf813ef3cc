using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

using SolteNia.Comm;
using SolteNia.FileStation.WebFileManDataStructure;
using SolteNia.FileStation.XmlResponse;
using SolteNia.System.XmlResponse;
using SolteNia.FileStaion;
using SolteNia.System;

namespace SolteNia.FileStationNasSystem.RequestCTX
{
    /// <summary>
    ///  Cmd Operations
    /// </summary>
    public enum SOLTENIAOperationFS
    {
        UnKnown = 256,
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

    public enum SOLTENIAOperationSys
    {
        Unknown = 512,
        Login = 513,
        Logout,
        GetSystemSetting,
        EnableFileStstion,
    }
}
