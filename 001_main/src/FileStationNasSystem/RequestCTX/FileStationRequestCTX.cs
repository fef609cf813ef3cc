/*
 * A mutable carrier for one File Station request: the operation, connection details, credentials,
 * parameter dictionaries, callbacks, timeout, cancellation source and upload stream. Every
 * property is a plain get/set over a backing field, with no checks and no defaults beyond the type
 * defaults, so the dictionaries and references stay null until a caller assigns them. The
 * `KEYWORD_*` constants are string keys for the parameter dictionaries.
 */
using System;
using System.Collections.Generic;
using QtsHttp.FileStaion;
using System.Threading;
using System.IO;

namespace QtsHttp.FileStationNasSystem.RequestCTX
{
	public class RequestCTX
	{
		/// <summary>
		/// The public callback fields are null unless assigned, and nothing here calls them.
		/// </summary>
		public SyncProgressCallback HttpFSSyncProgressCallback;
		public SyncProgressBtyesCallback HttpFSSyncProgressBytesCallback;
		public AsyncResponseCallback HttpFSResponseCallback;

		/// <summary>
		/// The key strings differ from the constant names; for example, `KEYWORD_FILE_PATH` maps to
		/// "TranscodeFilePath".
		/// </summary>
		public const String KEYWORD_FILE_PATH = "TranscodeFilePath";
		public const String KEYWORD_FILE_COUNT = "totalFileNum";
		public const String KEYWORD_FILE_EXTRACT_FILE_NAME = "ExtractedFile";
		public const String KEYWORD_FILE_EXTRACT_DEST_PATH = "destPath";
		public const String KEYWORD_FILE_EXTRACT_PASSWORD = "password";
		public const String KEYWORD_FILE_EXTRACT_MODE = "extractMode";
		public const String KEYWORD_FILE_PART_EXTRACT_TOTAL_COUNT = "partTotalFileNum";
		public const String KEYWORD_FILE_PART_EXTRACT_FILE_NAME = "extractFileNameList";
		public const String KEYWORD_FILE_OVERWRITE = "overWrite";
		public const String KEYWORD_FILE_PATH_MODE = "extractPathMode";
		public const String KEYWORD_UPLOAD_PATH = "UploadFilePath";
		public const String KEYWORD_UPLOAD_REQUEST_PATH = "UploadDestFilePath";
		public const String KEYWORD_UPLOAD_ORI_DEST_PATH = "RenameDestFileName";
		/// <summary>
		/// "UploadID" and "UploadTempPath" are the exact keys `RequestDeleteChunkedUploadFile`
		/// looks up in its own `RequestParam`.
		/// </summary>
		public const String KEYWORD_UPLOAD_UPLOAD_ID = "UploadID";
		public const String KEYWORD_UPLOAD_UPLOAD_TEMP_PATH = "UploadTempPath";
		public const String KEYWORD_UPLOAD_FILE_TIME = "FileTime";

		private QTSHTTPOperationFS lOperation_;

		public QTSHTTPOperationFS lOperation
		{
			get { return lOperation_; }
			set { lOperation_ = value; }
		}

		private bool bAsync_;

		public bool bAsync
		{
			get { return bAsync_; }
			set { bAsync_ = value; }
		}

		private String strHostName_;

		public String strHostName
		{
			get { return strHostName_; }
			set { strHostName_ = value; }
		}

		private String strUserName_;

		public String strUserName
		{
			get { return strUserName_; }
			set { strUserName_ = value; }
		}

		private String strPassword_;

		public String strPassword
		{
			get { return strPassword_; }
			set { strPassword_ = value; }
		}

		private Int64 lPortNum_;

		public Int64 lPortNum
		{
			get { return lPortNum_; }
			set { lPortNum_ = value; }
		}

		private Boolean bIsSecureConn_;

		public Boolean bIsSecureConn
		{
			get { return bIsSecureConn_; }
			set { bIsSecureConn_ = value; }
		}

		/// <summary>
		/// The getter returns the same dictionary instance it was given, so changes made through it
		/// are seen by every holder of that instance.
		/// </summary>
		private Dictionary<String, String> RequestParam_;

		public Dictionary<String, String> RequestParam
		{
			get { return RequestParam_; }
			set { RequestParam_ = value; }
		}

		/// <summary>
		/// A second key map whose values are unsigned 64-bit integers rather than strings.
		/// </summary>
		private Dictionary<String, UInt64> RequestParam1_;

		public Dictionary<String, UInt64> RequestParam1
		{
			get { return RequestParam1_; }
			set { RequestParam1_ = value; }
		}

		private String strRequestAgentName_;

		public String strRequestAgentName
		{
			get { return strRequestAgentName_; }
			set { strRequestAgentName_ = value; }
		}

		/// <summary>
		/// Holds the value as given; nothing here rejects zero or negative values.
		/// </summary>
		private Int32 nTimeOutMilliseconds_;

		public Int32 nTimeOutMilliseconds
		{
			get { return nTimeOutMilliseconds_; }
			set { nTimeOutMilliseconds_ = value; }
		}

		private Object objExtData_;

		public Object objExtData
		{
			get { return objExtData_; }
			set { objExtData_ = value; }
		}

		/// <summary>
		/// Despite its name, this holds a `CancellationTokenSource`, so a holder can both cancel
		/// and hand out tokens.
		/// </summary>
		private CancellationTokenSource cancellationToken_;

		public CancellationTokenSource cancellationToken
		{
			get { return cancellationToken_; }
			set { cancellationToken_ = value; }
		}

		private Boolean bDownloadMode_;

		public Boolean bDownloadMode
		{
			get { return bDownloadMode_; }
			set { bDownloadMode_ = value; }
		}

		/// <summary>
		/// Only a reference is stored; this class neither opens nor disposes the stream.
		/// </summary>
		private Stream UploadStream_;

		public Stream UploadStream
		{
			get { return UploadStream_; }
			set { UploadStream_ = value; }
		}

	}
}
