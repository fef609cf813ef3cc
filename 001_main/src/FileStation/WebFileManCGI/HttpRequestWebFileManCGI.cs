/*
 * Holds composite format strings for File Station CGI URLs, request headers and form bodies, which
 * callers fill with `String.Format`. A caller first builds a scheme-host-port prefix from
 * `HOSTNAME_PORT`, then passes it as {0} of an endpoint template, usually with `FS_REQUEST_CGI` as
 * {1`}. Because `FS_REQUEST_CGI` ends in "?", the template's "func=" follows it directly. The
 * placeholder numbers must match the order of the arguments passed. The fields are public,
 * non-readonly instance fields, so an assignment changes only the instance it is made on.
 */
using System;

namespace QtsHttp.FileStation.WebFileManCGI
{
	public class HttpRequestWebFileManCGI
	{
		public string POST_STRING = "POST";
		public string HOSTNAME_PORT = "{0}{1}:{2}";
		/// <summary>
		/// Unlike most templates here, the login and logout paths are written out in full, so only
		/// the host prefix and, for logout, the sid go in.
		/// </summary>
		public string POST_GET_WEBFILEMANLOGOUT = "{0}/cgi-bin/filemanager/wfm2Logout.cgi?sid={1}&logout=1";
		public string POST_WEBFILEMANLOGIN = "{0}/cgi-bin/filemanager/wfm2Login.cgi";
		/// <summary>
		/// Form body for the login post; the user and pwd values are inserted exactly as passed in.
		/// </summary>
		public string WEB_FILE_AUTH_DATA = "user={0}&pwd={1}";
		/// <summary>
		/// Ends with a blank line (CRLF CRLF), which closes an HTTP header block; {0} is the body
		/// length. `FS_HEADER1` has no length and adds no-cache headers instead.
		/// </summary>
		public string FS_HEADER = "Content-Type: application/x-www-form-urlencoded; charset=UTF-8\r\n" + "Content-Length: {0}\r\n" + "Connection: Keep-Alive\r\n\r\n";
		public string FS_HEADER1 = "Cache-Control: no-cache\r\n" + "Pragma: no-cache\r\n" + "Connection: Keep-Alive\r\n\r\n";
        public string FS_REQUEST_CGI = "cgi-bin/filemanager/utilRequest.cgi?";
        /// <summary>
        /// This variant has no trailing "?", so a "{1}func=" template filled with it would have no
        /// query separator.
        /// </summary>
        public string FS_REQUEST_CGI2 = "cgi-bin/filemanager/utilRequest.cgi";
        public string GET_FIRMWARE_VERSION = "{0}/cgi-bin/authLogin.cgi";
        /// <summary>
        /// For example, with prefix P and sid S this gives
        /// "P/cgi-bin/filemanager/utilRequest.cgi?func=get_tree&amp;sid=S&amp;is_iso=0&amp;node=..."
        /// followed by the node and computer values.
        /// </summary>
        public string POST_GET_FOLDER_LIST = "{0}/{1}func=get_tree&sid={2}&is_iso=0&node={3}&qbox_user=1&qbox_computer={4}";
        public string POST_GET_FILE_LIST = "{0}/{1}func=get_list&sid={2}&is_iso=0&list_mode=all&path={3}&dir={4}&limit={5}&sort={6}&start={7}";
        public string POST_GET_FILE_STATE = "{0}/{1}func=stat&sid={2}&path={3}&file_total=1&file_name={4}";
        public string POST_GET_PATH_SRARCH = "{0}/{1}func=search&sid={2}&keyword={3}&source_path={4}&dir={5}&limit={6}&sort={7}&start={8}&qbox_user=1&qbox_computer={9}";
		public string POST_CREATE_FOLDER = "{0}/{1}func=createdir&sid={2}&dest_folder={3}&dest_path={4}&qbox_user=1&qbox_computer={5}";
        /// <summary>
        /// The delete, copy, move, rename, share and compress posts put only func and sid in the
        /// URL; the matching *_DATA string goes in the body.
        /// </summary>
        public string POST_DELETE_PATH = "{0}/{1}func=delete&sid={2}";
        /// <summary>
        /// `file_total` is fixed at 1, so each body names a single file.
        /// </summary>
        public string DELETE_DATA = "file_name={0}&file_total=1&path={1}";
        public string POST_COPY_PATH = "{0}/{1}func=copy&sid={2}";
        public string COPY_DATA = "source_file={0}&source_total=1&source_path={1}&dest_path={2}&mode={3}";
        /// <summary>
        /// The progress and status queries take a pid in {3}; the same shape is used for the
        /// compress and extract status and cancel URLs further down.
        /// </summary>
        public string GET_QUERY_PROGRESS = "{0}/{1}func=qbox_get_progress&sid={2}&pid={3}";
		public string GET_QSYNC_GET_MOVE_STATUS = "{0}/{1}func=get_move_status&sid={2}&pid={3}";
		public string GET_QSYNC_GET_COPY_STATUS = "{0}/{1}func=get_copy_status&sid={2}&pid={3}";
		public string POST_MOVE_PATH = "{0}/{1}func=move&sid={2}";
        public string MOVE_DATA = "source_file={0}&source_total=1&source_path={1}&dest_path={2}&mode={3}";
		public string GET_SHARE_LINK_LIST = "{0}/{1}func=get_share_list&sid={2}&dir={3}&limit={4}&sort={5}&start={6}&qbox_user=1";
		public string POST_DELETE_SHARE_LIST = "{0}/{1}func=delete_share&sid={2}";
		public string DELETE_SHARE_DATA = "file_total=1&download_link={0}&filename={1}";
        public string POST_UPLOAD_FILE = "{0}/{1}func=upload&sid={2}&dest_path={3}&overwrite={4}";
		public string POST_DOWNLOAD_FILE1 = "{0}/{1}func=download&sid={2}";
		/// <summary>
		/// This template has no slash and no CGI slot, so {0} must already end at the "?" of the
		/// CGI path, and the sid moves to {1}.
		/// </summary>
		public string POST_DOWNLOAD_FILE = "{0}func=download&sid={1}&isfolder=0&source_total=1&source_file={2}";
        /// <summary>
        /// `DOWNLOAD_OFFSET_FILE` and `DOWNLOAD_FILE` carry no host or path, only the query or
        /// body, and are identical except for the offset in {3}.
        /// </summary>
        public string DOWNLOAD_OFFSET_FILE = "func=download&sid={0}&isfolder=0&source_total=1&source_path={1}&source_file={2}&offset={3}";
        public string DOWNLOAD_FILE = "func=download&sid={0}&isfolder=0&source_total=1&source_path={1}&source_file={2}";
		public string POST_GET_LINK_LIST = "{0}/{1}func=get_share_link&sid={2}";
		/// <summary>
		/// {2} sits right after the `valid_duration` value with no separator, which suits the
		/// suffixes below that start with "&amp;". For example, "1" plus "&amp;day=3&amp;hour=0"
		/// gives "valid_duration=1&amp;day=3&amp;hour=0".
		/// </summary>
		public string GET_LINK_DATA = "download_type={0}&valid_duration={1}{2}&file_total=1&access_code={3}" + "&access_enabled={4}&hostname={5}&ssl={6}&file_name={7}&path={8}&network_type={9}";
		public string GET_LINK_DATA_WITH_MAIL = "download_type={0}&addressee={1}&subject={2}&content={3}" + "&valid_duration={4}{5}&file_total=1&access_code={6}" + "&access_enabled={7}&hostname={8}&ssl={9}&include_access_code={10}" + "&file_name={11}&path={12}&network_type={13}";
		public string GET_LINK_DATA_WITH_DAYS = "&day={0}&hour={1}";
		public string GET_LINK_DATA_WITH_DATETIME = "&datetime={0}";
		public string GET_LINK_DATA_WITH_EXPIRETIME = "&expire_time={0}";
		public string POST_CREATE_LINK_LIST = "{0}/{1}func=share_file&sid={2}";
		public string CREATE_LINK_WITH_MAIL_DATE = "&mail_content_date={0}";
		/// <summary>
		/// {11} is joined directly after the `link_url` value, so any text passed there needs its
		/// own leading "&amp;", as `CREATE_LINK_WITH_MAIL_DATE` has.
		/// </summary>
		public string CREATE_LINK_DATA = "download_type={0}&valid_duration={1}{2}&file_total=1&access_code={3}" + "&access_enabled={4}&hostname={5}&ssl={6}&file_name={7}&" + "path={8}&network_type={9}&link_url={10}{11}";
		/// <summary>
		/// Uses placeholders {0} through {16}; an argument list shorter than seventeen makes
		/// `String.Format` throw a `FormatException`.
		/// </summary>
		public string CREATE_LINK_DATA_WITH_MAIL = "download_type={0}&addressee={1}&subject={2}&content={3}" + "&valid_duration={4}{5}&file_total=1&access_code={6}" + "&access_enabled={7}&hostname={8}&ssl={9}&include_access_code={10}" + "&file_name={11}&path={12}&network_type={13}&link_url={14}" + "&mail_content_date={15}{16}";   
		/// <summary>
		/// Both append a single parameter to an already built body passed as {0}.
		/// </summary>
		public string CREATE_LINK_DATA_WITH_URL = "{0}&link_url={1}";
		public string CREATE_LINK_DATA_FILE_NAME = "{0}&file_name={1}";
        public string POST_RENAME_PATH = "{0}/{1}func=rename&sid={2}";
        public string RENAME_DATA = "path={0}&source_name={1}&dest_name={2}";
        /// <summary>
        /// Uses the same "stat" function as `POST_GET_FILE_STATE`, with settime=1 and an mtime
        /// value added.
        /// </summary>
        public string POST_SET_FILE_MODIFY_TIME = "{0}/{1}func=stat&sid={2}&settime=1&mtime={3}&path={4}&file_total=1&file_name={5}";
        /// <summary>
        /// The path is fixed at "/" and the code page at UTF-8; only the archive name and the
        /// paging and sorting values vary.
        /// </summary>
        public string POST_LISTCONTENT_EXTRACTEDFILE = "{0}/{1}func=get_extract_list&sid={2}&path=/" + "&extract_file={3}&code_page=UTF-8" + "&start={4}&limit={5}&sort={6}&dir={7}";
        public string POST_GET_DOMAIN_IP_LIST = "{0}/{1}func=get_domain_ip_list&sid={2}";
		public string GET_ADD_VIDEOTRANSCODE_FILE = "{0}/{1}func=video_ml_queue&sid={2}" + "&op=3&subop=0&path={3}&total=1&filename={4}";
		public string GET_DELETE_VIDEOTRANSCODE_FILE = "{0}/{1}func=delete_transcode&sid={2}" + "&op=5&path={3}&file_total=1&mode=2&file_name={4}";
		/// <summary>
		/// {5} follows a literal "&amp;" and is inserted unchanged, so it takes text already in
		/// query form.
		/// </summary>
		public string GET_TRANSCODE_FILES_LIST = "{0}/{1}func=get_list&sid={2}&path={3}&dir=ASC" + "&sort=filename&start=0&limit={4}&type=2&{5}";
		public string POST_TRAN = "{0}/{1}func=video_list&sid={2}";
		public string POST_VIDEO_TRANSCODE = "{0}/{1}func=video_ml_queue&sid={2}";
		/// <summary>
		/// As in `COMPRESS_FILES_DATA` and `EXTRACT_FILE_DATA`, the last placeholder takes a
		/// pre-joined list of file parameters, and the count placed before it is sent separately.
		/// </summary>
		public string TRAN_DATA = "source_path={0}&source_total={1}&{2}";
		public string POST_COMPRESS_FILES = "{0}/{1}func=compress&sid={2}";
		public string COMPRESS_FILES_DATA = "compress_name={0}&type={1}&level={2}&pwd={3}&encryipt={4}&path={5}" + "&total={6}&mode={7}&{8}";
		public string GET_COMPRESS_STATUS = "{0}/{1}func=get_compress_status&sid={2}&pid={3}";
		public string CANCEL_COMPRESS = "{0}/{1}func=cancel_compress&sid={2}&pid={3}";
		public string POST_EXTRACT_FILE = "{0}/{1}func=extract&sid={2}";
		public string EXTRACT_FILE_DATA = "extract_file={0}&dest_path={1}&pwd={2}&mode={3}" + "&overwrite={4}&path_mode={5}&code_page=UTF-8&part_total={6}&{7}";

		public string GET_EXTRACT_STATUS = "{0}/{1}func=get_extract_status&sid={2}&pid={3}";
		public string CANCEL_EXTRACT = "{0}/{1}func=cancel_extract&sid={2}&pid={3}";
		#region Chunk API CGI

		/// <summary>
		/// The three GET chunk templates share the shape {0} prefix, {1} CGI, {2} sid;
		/// `GET_DELETE_CHUNK_FILE` is filled by `RequestDeleteChunkedUploadFile` with the upload ID
		/// in {3} and the temp path in {4}.
		/// </summary>
		public string GET_UPLOAD_ID = "{0}/{1}func=start_chunked_upload&sid={2}&upload_root_dir={3}";
		public string GET_DELETE_CHUNK_FILE = "{0}/{1}func=delete_chunked_upload_file&sid={2}&upload_id={3}&upload_root_dir={4}";
		public string GET_UPLOADED_CHUNK_FILE_SIZE = "{0}/{1}func=get_chunked_upload_status&sid={2}" + "&upload_id={3}&upload_root_dir={4}";

		/// <summary>
		/// Compared with `POST_UPLOAD_CHUNK_FILE`, this adds `rename_dest` at {9}, which moves
		/// `upload_root_dir` to {10}; the two cannot be given the same argument list.
		/// </summary>
		public string POST_UPLOAD_CHUNK_FILE_WITH_CONFLICT_NAME = "{0}/{1}func=chunked_upload&sid={2}" + "&upload_id={3}&settime=1&mtime={4}&offset={5}&filesize={6}" + "&dest_path={7}&overwrite={8}&rename_dest={9}&upload_root_dir={10}";

		/// <summary>
		/// {5} is the byte offset of this chunk and {6} the total file size; settime=1 sends mtime
		/// {4} with every chunk.
		/// </summary>
		public string POST_UPLOAD_CHUNK_FILE = "{0}/{1}func=chunked_upload&sid={2}" + "&upload_id={3}&settime=1&mtime={4}&offset={5}&filesize={6}" + "&dest_path={7}&overwrite={8}&upload_root_dir={9}";

		#endregion

	}
}
