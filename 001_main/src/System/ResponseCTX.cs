/*
 * Holds the outcome of one API call as four settable values: the result, the API type, an untyped
 * extra payload and the originating SYSRequest. Each property reads or writes its field without
 * checks, so any value, null included, is kept as given.
 */
using QtsHttp.Comm;
using QtsHttp.System.Request;

namespace QtsHttp.System
{
    public class ResponseCTX
    {
        APIResult _lResult;
        APIType _eAPIType;
        /// <summary>
        /// Typed as object, so readers must cast it back to whatever type was stored.
        /// </summary>
        object _objExtData;
        SYSRequest _sysRequest;

        public APIResult lResult
        {
            get
            {
                return _lResult;
            }
            set
            {
                _lResult = value;
            }
        }

        public APIType eAPIType
        {
            get
            {
                return _eAPIType;
            }
            set
            {
                _eAPIType = value;
            }
        }

        public object objExtData
        {
            get
            {
                return _objExtData;
            }
            set
            {
                _objExtData = value;
            }
        }

        public SYSRequest sysRequest
        {
            get
            {
                return _sysRequest;
            }
            set
            {
                _sysRequest = value;
            }
        }
    }
}
