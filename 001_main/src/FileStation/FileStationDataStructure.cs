/*
 * Holds static numeric constants for the web file manager API: QTypeDef gives success and failure
 * markers, and the other classes group path-information and share-link option values.
 */
using System;

namespace QtsHttp.FileStation.WebFileManDataStructure
{
	public class QTypeDef
	{
		public static int Q_OK = 1;
		public static int Q_FAILED = -1;
	}
	
	/*------------------ API GetPathFolderInformation ------------------ */
	public class DsGetPathFolderInformation
	{	
		/// <summary>
		/// 0xFFFFFFFF sets all 32 low bits of the 64-bit field.
		/// </summary>
		public static UInt64	WFM_PATH_INFO_ALL = 0xFFFFFFFF;		
	}
	
	/*------------------ API GetShareLink ------------------ */
	public class DsGetShareLink
	{
	    public static UInt64	WFM_CREATE_DOWNLOAD_TYPE = 0x00000002;

	    public static UInt64	WFM_INTERNET_NETWORK_TYPE = 0x00000001;

	    /// <summary>
	    /// Duration types are 1, 2 and 3, so they are alternatives compared by equality; 3 equals
	    /// 1|2 and cannot be tested as a bit mask.
	    /// </summary>
	    public static UInt64	WFM_VALID_DURATION_FOREVER_TYPE = 0x00000001;

	    public static UInt64	WFM_VALID_DURATION_SPECIFIED_TIME_TYPE = 0x00000002;

	    public static UInt64	WFM_VALID_DURATION_PERIOD_OF_TIME_TYPE = 0x00000003;

	    public static UInt64	WFM_NODE_TYPE_FILE = 0x00000001;

	    public static UInt64	WFM_NODE_TYPE_FOLDER = 0x00000002;		
	}
}
