/*
 * Holds the numeric result codes of a File Station request and two conversions into them.
 * FromAPIResult maps an APIResult onto the NAS-side code that PerformEntireRequestAsync stores in
 * response_code. ParseLoginSid pulls the session id out of a login answer and returns an empty
 * string for a failed or unreadable login.
 */
using QtsHttp.Comm;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.Json.Parser;

namespace QtsHttp.FileStationNasSystem.ResponseExecute
{
    /// <summary>
    /// Result codes of a File Station request: the transport's (m_ResultCode) and the NAS's (response_code)
    /// </summary>
    public static class ResultCode
    {
        /// <summary>
        /// Codes 0 to 2 are also what PerformEntireRequestAsync stores as the transport result.
        /// Within this class, FromAPIResult produces only 0, 1, 2, 10, 11, 12 and 13.
        /// </summary>
        public const int Result_Success = 0;
        public const int Result_Failure = 1;
        public const int Result_Timeout = 2;
        public const int Result_SessionTimeout = 3;
        public const int Result_ParameterInvalid = 10;
        public const int Result_PermissionDenied = 11;
        public const int Result_FileAlreadyExist = 12;
        public const int Result_PathOutOfRange = 13;
        public const int Result_AccessForbidden = 20;
        public const int Result_CanNotOverwrite = 21;
        public const int Result_DeleteAccessForbiddenOfQsyncOperation = 22;
        public const int Result_DeleteForbidden = 23;
        public const int Result_DeleteForbiddenOfVirtualShareFolder = 24;
        public const int Result_FileNotOpenable = 25;
        public const int Result_FolderAlreadyExist = 26;
        public const int Result_InsufficientAccessRight = 27;
        public const int Result_InvalidFileOrFolderName = 28;
        public const int Result_NotReady = 29;
        public const int Result_NotSupport = 30;
        public const int Result_PathCanNotBeAccessed = 31;
        public const int Result_ReadAccessForbiddenOfInsufficientAccessRight = 32;
        public const int Result_RenameAccessForbiddenOfImpactOnIscsi = 33;
        public const int Result_RenameAccessForbiddenOfQsyncOperation = 34;
        public const int Result_RenameAccessForbiddenOfVirtualShareFolder = 35;
        public const int Result_ResourceIsBusy = 36;
        public const int Result_ResourceNamesMissing = 37;
        public const int Result_TargetPathSameAsSource = 38;
        public const int Result_TargetPathSameAsSourcePath = 39;
        public const int Result_WriteAccessForbidden = 40;
        public const int Result_WriteAccessForbiddenOfDiskCapacity = 41;
        public const int Result_WriteAccessForbiddenOfFSCheckingQuota = 42;
        public const int Result_WriteAccessForbiddenOfFSNotReponding = 43;
        public const int Result_WriteAccessForbiddenOfMONGODHealth = 44;
        public const int Result_WriteAccessForbiddenOfQuotaExceed = 45;
        public const int Result_WriteAccessSameNameAsNodeOfSpecialCloud = 46;
        public const int Result_WriteAccessSameNameAsNodeOfSpecialPath = 47;
        public const int Result_WriteAccessSameNameAsSpecialNode = 48;
        public const int Result_WriteAccessSameNameAsSpecialPath = 49;
        public const int Result_WriteAccessSameNameAsSpecialShareFolder = 50;
        public const int Result_WriteSecureAccessForbidden = 51;

        /// <summary>
        /// The NAS's answer code for the result a request ended with
        /// </summary>
        public static int FromAPIResult(APIResult lResult)
        {
            // Only six results have their own code; every other one, including SuccessAbort,
            // becomes Result_Failure (1). FailureFileNotExist maps to Result_PathOutOfRange (13).
            // FailureNetworkTimeout maps to Result_Timeout (2), the same value m_ResultCode takes
            // for a timeout.
            switch (lResult)
            {
                case APIResult.Success:
                    return Result_Success;
                case APIResult.FailureParameterInvalid:
                    return Result_ParameterInvalid;
                case APIResult.FailureFilePermissionDenied:
                    return Result_PermissionDenied;
                case APIResult.FailureFileExist:
                    return Result_FileAlreadyExist;
                case APIResult.FailureFileNotExist:
                    return Result_PathOutOfRange;
                case APIResult.FailureNetworkTimeout:
                    return Result_Timeout;
                default:
                    return Result_Failure;
            }
        }

        /// <summary>
        /// The session id of a File Station login answer, or an empty string when the login failed
        /// </summary>
        public static string ParseLoginSid(string strResponse)
        {
            // A login counts only with status QTypeDef.Q_OK and a non-empty sid. A null parse
            // result, any other status or a missing sid all give an empty string.
            LoginResponse response = JsonParser.Deserialize<LoginResponse>(strResponse);
            if (response == null || response.status != QTypeDef.Q_OK || string.IsNullOrEmpty(response.sid))
                return string.Empty;
            return response.sid;
        }
    }
}
