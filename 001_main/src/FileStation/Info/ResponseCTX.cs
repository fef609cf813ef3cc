/*
 * Plain mutable container that bundles an API result code with transfer progress, a byte count,
 * the API type, an untyped payload and the request it belongs to; it does no validation or
 * computation of its own.
 */
using System;

namespace QtsHttp.FileStaion
{
    public class ResponseCTX
    {
        private QtsHttp.Comm.APIResult _lResult;
        /// <summary>
        /// Stored exactly as given; no 0 to 100 range is enforced here.
        /// </summary>
        private int _nProgress;
        private long _lTotalBytesTransferred;
        private APIType _eAPIType;
        /// <summary>
        /// Typed as Object, so a reader must cast it back to whatever type the producer stored.
        /// </summary>
        private Object _lpData;
        private QtsHttp.FileStation.Request.FSRequest _fsRequest;

        public QtsHttp.Comm.APIResult lResult
        {
            get { return _lResult; }
            set { _lResult = value; }
        }


        public int nProgress
        {
            get { return _nProgress; }
            set { _nProgress = value; }
        }
        public long lTotalBytesTransferred
        {
            get { return _lTotalBytesTransferred; }
            set { _lTotalBytesTransferred = value; }
        }
        public APIType eAPIType
        {
            get { return _eAPIType; }
            set { _eAPIType = value; }
        }
        public Object lpData
        {
            get { return _lpData; }
            set { _lpData = value; }
        }
        public QtsHttp.FileStation.Request.FSRequest fsRequest
        {
            get { return _fsRequest; }
            set { _fsRequest = value; }
        }

        public ResponseCTX()
        {
        }
    }
}
