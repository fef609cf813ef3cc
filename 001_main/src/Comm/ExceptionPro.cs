using System;
using QtsHttp.Comm;


namespace QtsHttp.Comm.QnException
{
    //API call did not succeed
    class QNAPIResultFailException : Exception
    {
        /// <summary>
        /// Every exception here has only a parameterless constructor, so the message is always
        /// fixed and no inner exception can be attached.
        /// </summary>
        public QNAPIResultFailException()
            : base("API default fail.")
        {
        }
    }

    //station unsupport
    class QNstationUnSupportedException : Exception
    {
        /// <summary>
        /// The classes have no access modifier, so they are internal and cannot be caught by type
        /// outside this assembly.
        /// </summary>
        public QNstationUnSupportedException()
            : base("Station is unsupported.")
        {
        }
    }
    //JSON response authpassed or not
    class QNauthorizationFailedException : Exception
    {
        public QNauthorizationFailedException()
            : base("Login fail.")
        {
        }
    }

    //Not log in
    class QNnotAuthorizationException : Exception
    {
        public QNnotAuthorizationException()
            : base("Not login.")
        {
        }
    }

    //Unsupport file name format
    class QNunsupportFileNameFormatException : Exception
    {
        /// <summary>
        /// The message states the rule: file names are limited to English.
        /// </summary>
        public QNunsupportFileNameFormatException()
            : base("File name only support English format.")
        {
        }
    }

    //file size limit
    class QNfileSizeExceedLimitException : Exception
    {
        public QNfileSizeExceedLimitException()
            : base("File size exceed limit.")
        {
        }
    }

   //ex://basketcopy _stByteArray Input is not byte[] format
    class QNparameterInvalidException : Exception
    {
        public QNparameterInvalidException()
            : base("Parameter invalid.")
        {
        }
    }

    //basketcopy have file permission denied (error_code=-1;file="/share/Public/111.jpg")
    class QNfilePermissionDeniedException : Exception
    {
        public QNfilePermissionDeniedException()
            : base("File permission denied.")
        {
        }
    }

     //File exist
     class QNfileExistException : Exception
    {
        public QNfileExistException()
            : base("File exist.")
        {
        }
    }

     //File not exist
     class QNfileNotExistException : Exception
    {
        public QNfileNotExistException()
            : base("File not exist.")
        {
        }
    }
    //User abort
     class QNSuccessAbortException : Exception
    {
        /// <summary>
        /// Despite its base type, this marks a user abort, not a failure; the message says "Success
        /// Abort." so callers can tell it apart.
        /// </summary>
        public QNSuccessAbortException()
            : base("Success Abort.")
        {
        }
    }
}
