/*
 * Defines the result codes that API calls report, grouped in blocks by hundreds: success from 0,
 * common failure at 50, network at 100, parameter at 200, server at 300, authorization at 400,
 * memory at 500, station at 600, file service at 700 and 800, and request-engine results at 900.
 * Only the first member of each block has an explicit value, and the rest count up by one from it.
 * Inserting a member in the middle of a block therefore shifts every later value in that block.
 */
using System.Linq;
using System.Runtime.CompilerServices;

namespace QtsHttp.Comm
{
	public enum APIResult
	{
	    ////////////////////////////////////////////////////////
	    //Successful
	    ////////////////////////////////////////////////////////
	    Success = 0,  
	    /// <summary>
	    /// Implicitly 1, so SuccessAbort below is 2.
	    /// </summary>
	    SuccessInprogress,
	    SuccessAbort,

	    ////////////////////////////////////////////////////////
	    //Common error
	    ////////////////////////////////////////////////////////
	    Failure = 50,

	    ////////////////////////////////////////////////////////
	    //Network error
	    ////////////////////////////////////////////////////////
	    FailureNetworkNoConnect = 100,	//Network fail
	    /// <summary>
	    /// Takes 101 by counting on from 100, which makes FailureNetworkTimeout 102.
	    /// </summary>
	    FailureNetworkConnectionFailed, //Connect server fail, need retry
	    FailureNetworkTimeout,	//Network Timeout

	    ////////////////////////////////////////////////////////
	    //Input parameter error
	    ////////////////////////////////////////////////////////
	    FailureParameterInvalid = 200,

	    ////////////////////////////////////////////////////////
	    //Server status error
	    ////////////////////////////////////////////////////////
	    FailureServerDisconnect = 300,  //Server connected failed, call login function
	    /// <summary>
	    /// Implicitly 301.
	    /// </summary>
	    FailureServerNotExist,  //No host record, remove from host list

	    ////////////////////////////////////////////////////////
	    //Incorrect password error
	    ////////////////////////////////////////////////////////
	    FailureNotAuthorization = 400,
	    /// <summary>
	    /// Implicitly 401.
	    /// </summary>
	    FailureAuthorizationFailed,

	    ////////////////////////////////////////////////////////
	    //System memory error
	    ////////////////////////////////////////////////////////
	    FailureSystemOutOfMemory= 500,    

	    ////////////////////////////////////////////////////////
	    //Station error
	    ////////////////////////////////////////////////////////
	    FailureStationUnSupported = 600,
	    /// <summary>
	    /// Implicitly 601.
	    /// </summary>
	    FailureStationNotEnabled,


	    ////////////////////////////////////////////////////////
	    //API service return errors
	    ////////////////////////////////////////////////////////
	    FailureFileExist = 700,
	    /// <summary>
	    /// Implicitly 701, with FailureFilePermissionDenied at 702.
	    /// </summary>
	    FailureFileNotExist,
	    FailureFilePermissionDenied,

	    /// <summary>
	    /// Starts a separate run at 800, so FailureFileSizeExceedLimit is 801 and stays clear of
	    /// the 700 members above.
	    /// </summary>
	    FailureUnsupportFileNameFormat = 800,
	    FailureFileSizeExceedLimit,

	    ////////////////////////////////////////////////////////
	    //Results of the File Station request engine (FileStation/Request/FSRequest.cs)
	    ////////////////////////////////////////////////////////
	    SuccessNext = 900,
	    /// <summary>
	    /// Implicitly 901. Each member below adds one, ending with
	    /// FailureRenameAccessForbiddenOfQsyncOperation at 938.
	    /// </summary>
	    UnKnown,
	    FailureTimeOut,
	    FailureUserIsNotLoggedIn,
	    FailureAuthenticationFailed,
	    FailureUserResponseForbidden,
	    FailureLoginLimitedOfTryTime,
	    FailureLogoutFailed,
	    FailureWriteAccessForbidden,
	    FailureWriteAccessForbiddenOfQuotaExceed,
	    FailureWriteAccessForbiddenOfDiskCapacity,
	    FailureWriteAccessForbiddenOfOTHER,
	    FailureWriteSecureAccessForbidden,
	    FailureWriteAccessSameNameAsSpecialShareFolder,
	    FailureWriteAccessSameNameAsSpecialPath,
	    FailureWriteAccessSameNameAsNodeOfSpecialCloud,
	    FailureWriteAccessSameNameAsNodeOfSpecialPath,
	    FailureWriteAccessSameNameAsSpecialNode,
	    FailurePathDoesNotExist,
	    FailurePathCanNotBeAccessed,
	    FailureResourceNamesMissing,
	    FailureInsufficientAccessRight,
	    FailureFSIsNotReady,
	    FailureDeleteForbidden,
	    FailureDeleteForbiddenOfVirtualShareFolder,
	    FailureDeleteAccessForbiddenOfQsyncOperation,
	    FailureNotSupport,
	    FailurePermissionDenied,
	    FailureResourceIsBusy,
	    FailureInvalidFileOrFolderName,
	    FailureTargetPathSameAsSource,
	    FailureAccessForbidden,
	    FailureFileNotOpenable,
	    FailureFileAlreadyExist,
	    FailureFolderAlreadyExist,
	    FailureCanNotOverwrite,
	    FailureRenameAccessForbiddenOfImpactOnIscsi,
	    FailureRenameAccessForbiddenOfVirtualShareFolder,
	    FailureRenameAccessForbiddenOfQsyncOperation,

	}
}
