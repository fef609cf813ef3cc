using System.Runtime.Serialization;

namespace QtsHttp.FileStation.Result.Collections
{
    /// <summary>
    /// The JSON answer of the NAS to a Web File Manager request (utilRequest.cgi, cgi_temp_upload.cgi, chartReq.cgi).
    /// status is 1 on success. The other members hold the part of the answer that belongs to the request sent, e.g.
    /// {"status":1,"compress":{"sid":"42","status":"FIN"}}, {"status":1,"chunked_upload":{"filename":"a.txt"}} or
    /// {"status":1,"transcode":{"transcodetbl":{"row":3}}}. A part the answer doesn't have reads as empty.
    /// </summary>
    [DataContract]
    public class ResultWebFileManCommonResponse
    {
        /// <summary>
        /// These stay null until deserialization sets them or a property getter below first reads
        /// them.
        /// </summary>
        private ResultWebFmTask compress;
        private ResultWebFmTask extract;
        private ResultWebFmChunkedUpload chunkedUpload;
        private ResultWebFmTranscode transcode;

        /// <summary>
        /// 1 on success, otherwise the NAS's error code
        /// </summary>
        [DataMember]
        public int status;

        /// <summary>
        /// Answer to func=compress: the task id, and the task status on act=stat
        /// </summary>
        [DataMember(Name = "compress")]
        public ResultWebFmTask theResultWebFmCompress
        {
            // Reading never yields null, because an absent part is created empty on first read. To
            // tell whether the answer had it, check sid or status for null, not the part itself.
            // Serialization reads through these getters too, so every part is written out, empty
            // ones included.
            get { return compress ?? (compress = new ResultWebFmTask()); }
            set { compress = value; }
        }

        /// <summary>
        /// Answer to func=extract: the task id, and the task status on act=stat
        /// </summary>
        [DataMember(Name = "extract")]
        public ResultWebFmTask theResultWebFmExtract
        {
            get { return extract ?? (extract = new ResultWebFmTask()); }
            set { extract = value; }
        }

        /// <summary>
        /// Answer to func=chunked_upload: the name the file is stored under
        /// </summary>
        [DataMember(Name = "chunked_upload")]
        public ResultWebFmChunkedUpload theResultWebFmChunkedUpload
        {
            get { return chunkedUpload ?? (chunkedUpload = new ResultWebFmChunkedUpload()); }
            set { chunkedUpload = value; }
        }

        /// <summary>
        /// Answer to chartReq.cgi subfunc=transcodetbl: the transcode table
        /// </summary>
        [DataMember(Name = "transcode")]
        public ResultWebFmTranscode theResultWebFmTranscode
        {
            get { return transcode ?? (transcode = new ResultWebFmTranscode()); }
            set { transcode = value; }
        }

        /// <summary>
        /// A compress or extract task on the NAS
        /// </summary>
        [DataContract]
        public class ResultWebFmTask
        {
            /// <summary>
            /// Task id, sent back as sid= with act=stat
            /// </summary>
            [DataMember]
            public string sid;

            /// <summary>
            /// Task status; "FIN" when the task is done
            /// </summary>
            [DataMember]
            public string status;
        }

        /// <summary>
        /// This is an empty instance with filename null when the answer has no chunked_upload part.
        /// </summary>
        [DataContract]
        public class ResultWebFmChunkedUpload
        {
            [DataMember]
            public string filename;
        }

        [DataContract]
        public class ResultWebFmTranscode
        {
            private ResultWebFmTranscodeTable table;

            [DataMember]
            public ResultWebFmTranscodeTable transcodetbl
            {
                // Same lazy creation as the outer parts, so a transcode part without transcodetbl
                // reads as row 0.
                get { return table ?? (table = new ResultWebFmTranscodeTable()); }
                set { table = value; }
            }
        }

        /// <summary>
        /// row is unsigned, so the answer must carry a non-negative whole number for it to
        /// deserialize.
        /// </summary>
        [DataContract]
        public class ResultWebFmTranscodeTable
        {
            /// <summary>
            /// Number of rows (files) in the transcode table
            /// </summary>
            [DataMember]
            public uint row;
        }
    }
}
