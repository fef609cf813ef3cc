/*
 * Sends one file-manager command at a time to the server's CGI endpoints: setting a file's modify
 * time, compressing and extracting archives, listing archive contents, reading the domain IP list,
 * adding, listing and cancelling video transcode entries, and chunked uploads. Most routines read
 * their inputs from theFSCmdStorage, get a fresh session id through theArpcHttp, build the base
 * URL from the host, port and HTTPS flag, and post a form-encoded or multipart request. Most
 * replies go through GetWebFmCommonResponse and fsGetSuccStatus, and on failure the text from
 * GenerateStrError is written with fsWriteToStdout. Compress and extract start a server task and
 * then poll its status until it reports FIN. Each async void wrapper only queues its matching Task
 * method on the thread pool.
 */
using QtsHttp.FileStation.Result;
using QtsHttp.FileStation.Result.Collections;
using QtsHttp.FileStation.RequestBase;
using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using System.Threading.Tasks;
namespace QtsHttp.FileStation.Request
{
    public partial class FSRequest : FSRequestBase
    {
        #region Web File Manager API Subroutine
        /// <summary>
        /// Sends set_file_property for a single file (source_total=1) built from the stored source
        /// dir, name and modify time. It prints an error text only on failure and prints nothing on
        /// success.
        /// </summary>
        async Task WebFileManUpdateFileModifyTime()
        {
            // A new session id is fetched on every call rather than cached, and it travels as sid
            // in the form body.
            string strSid = theArpcHttp.getSidFromArpcResponse(await theArpcHttp.getSid() as ResultArpcResponse) as string;
            string strBaseUrl;
            string strHost = "";
            strHost = theArpcHttp.GetHost() as string;
            if (theArpcHttp.GetUseHTTPS() as bool? == true)
            {
                strBaseUrl = "https://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            else
            {
                strBaseUrl = "http://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            string strApiUrl = strBaseUrl + "/cgi-bin/filemanager/utilRequest.cgi";
            string strParameters = "func=set_file_property&sid=" + strSid;
            // Each value is percent-encoded with Uri.EscapeDataString, so slashes, spaces and
            // ampersands cannot split the form fields. EscapeDataString throws
            // ArgumentNullException if a getter returns null.
            strParameters += "&source_total=1&source_path=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileSrcDir() as string));
            strParameters += "&source_file=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileSrcName() as string)) + "&modify_time=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileModifyTime() as string));

            // The content type matches the name=value&name=value body built above.
            string strResult = await theArpcHttp.RequestPOST(strApiUrl, strParameters, "application/x-www-form-urlencoded; charset=UTF-8") as string;
            // The direct cast throws InvalidCastException if the parsed object is of another type,
            // whereas the as form used in other routines yields null instead.
            ResultWebFileManCommonResponse result = (ResultWebFileManCommonResponse)GetWebFmCommonResponse(strResult);
            // A status equal to gcFALSE is treated as failure, and GenerateStrError turns the
            // parsed reply into the printed message.
            if (fsGetSuccStatus(this, result) == (int?)gcFALSE)
            {
                fsWriteToStdout(this, GenerateStrError(this, result));
            }
        }

        /// <summary>
        /// Returns at once after queuing WebFileManCompressFiles on a pool thread. Storage values
        /// are read when that thread runs, not when this wrapper is called, so later changes to
        /// theFSCmdStorage can still reach the request.
        /// </summary>
        async void WebFileManCompressFilesAsync()
        {
            // The lambda drops the returned Task, so neither completion nor an exception from the
            // compress routine reaches this caller.
            ThreadPool.QueueUserWorkItem(o => WebFileManCompressFiles());
        }

        /// <summary>
        /// Starts a server-side compress job from the stored sources and destination, then polls
        /// its status until it reports FIN or a status request fails.
        /// </summary>
        async Task WebFileManCompressFiles()
        {
            string strSid = theArpcHttp.getSidFromArpcResponse(await theArpcHttp.getSid() as ResultArpcResponse) as string;
            string strBaseUrl;
            string strHost = "";
            strHost = theArpcHttp.GetHost() as string;
            if (theArpcHttp.GetUseHTTPS() as bool? == true)
            {
                strBaseUrl = "https://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            else
            {
                strBaseUrl = "http://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            string strApiUrl = strBaseUrl + "/cgi-bin/filemanager/utilRequest.cgi";
            // source_total is the stored count, and the loop below adds one numbered
            // source_path/source_file pair per index starting at 1. Example: a total of 2 yields
            // source_path1, source_file1, source_path2 and source_file2.
            string strParameters = "func=compress&sid=" + strSid + "&source_total=" + theFSCmdStorage.getWebFileSrcTotal();
            uint? uSrcTotal = theFSCmdStorage.getWebFileSrcTotal() as uint?;
            string strSrcPath = theFSCmdStorage.getWebFileSrcDir() as string;
            // When the total is null, the lifted comparison idx <= null is false and no pairs are
            // sent. Every index reads the same stored directory and name, passed through
            // fsGetCompressSrcPath and fsGetCompressSrcFile.
            for (uint idx = 1; idx <= uSrcTotal; ++idx)
            {
                string srcPathTag = "source_path" + idx;
                srcPathTag = srcPathTag.TrimStart();
                strParameters += "&" + srcPathTag + "=" + (Uri.EscapeDataString(fsGetCompressSrcPath(theFSCmdStorage.getWebFileSrcDir() as string)));
                string srcFileTag = "source_file" + idx;
                srcFileTag = srcFileTag.TrimStart();
                string source_file = fsGetCompressSrcFile(theFSCmdStorage.getWebFileSrcName() as string);
                strParameters += "&" + srcFileTag + "=" + (Uri.EscapeDataString(source_file));
            }
            string strDstDir = theFSCmdStorage.getWebFileDstDir() as string;
            strParameters += "&dest_path=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileDstDir() as string));
            strParameters += "&dest_file=" + (Uri.EscapeDataString(fsGetCompressDstFile(theFSCmdStorage.getWebFileDstName() as string)));
            // is_folder is "1" only for a boxed true; null or false sends "0".
            strParameters += "&is_folder=" + (theFSCmdStorage.getWebFileIsFolder() as bool? == true ? "1" : "0");
            // compress_type is appended as it is, without the percent-encoding the path fields
            // get.
            strParameters += "&compress_type=" + (theFSCmdStorage.getWebFileCompressType() as string);
            // ToString on a null uint? returns an empty string, so a missing level or split size
            // goes out as an empty value rather than 0.
            strParameters += "&compress_level=" + ((theFSCmdStorage.getWebFileCompressLevel() as uint?).ToString());
            // The password is percent-encoded like the paths, so characters such as & or = cannot
            // break the form.
            strParameters += "&password=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFilePassword() as string));
            strParameters += "&split=" + ((theFSCmdStorage.getWebFileSplitSize() as uint?).ToString());
            string strResult = await theArpcHttp.RequestPOST(strApiUrl, strParameters, "application/x-www-form-urlencoded; charset=UTF-8") as string;
            ResultWebFileManCommonResponse result = GetWebFmCommonResponse(strResult) as ResultWebFileManCommonResponse;
            if (fsGetSuccStatus(this, result) == (int?)gcFALSE)
            {
                fsWriteToStdout(this, GenerateStrError(this, result));
            }
            else
            {
                // The sid field of the reply is the server's id for this compress task, separate
                // from the session id in strSid.
                string strTaskId = result.theResultWebFmCompress.sid as string;
                // The status poll keeps the session id in the query string and sends the task id
                // as sid in the body. The body's leading & leaves an empty first pair.
                string statUrl = strBaseUrl + "/cgi-bin/filemanager/utilRequest.cgi?func=compress&sid=" + strSid;
                string bstrParameter = "&act=stat&sid=" + strTaskId;
                int? nFinished = gcFALSE;
                do
                {
                    // Each pass issues one stat request. A failed status prints the error and
                    // leaves the loop at once, without sleeping.
                    strResult = await theArpcHttp.RequestPOST(statUrl, bstrParameter, "application/x-www-form-urlencoded; charset=UTF-8") as string;
                    result = GetWebFmCommonResponse(strResult) as ResultWebFileManCommonResponse;
                    if (fsGetSuccStatus(this, result) == (int?)gcFALSE)
                    {
                        fsWriteToStdout(this, GenerateStrError(this, result));
                        break;
                    }

                    // This progress line is printed on every poll, so a long job repeats it many
                    // times.
                    fsWriteToStdout(this, "Trying to compress to " + strDstDir + "/" + theFSCmdStorage.getWebFileDstName() as string + ".zip.");

                    // The loop control, contents of a string data member
                    string strCompressStatus = result.theResultWebFmCompress.status as string;
                    string sTATSFIN = "FIN";


                    // Only the exact, case-sensitive string "FIN" ends polling; any other status,
                    // including null, keeps the loop going.
                    if (strCompressStatus == sTATSFIN)
                    {
                        nFinished = gcTRUE;
                    }

                    // Thread.Sleep blocks the pool thread for 10 ms between polls. A job that
                    // takes 2 seconds therefore gets at most about 200 stat requests, fewer when
                    // the requests themselves take time.
                    Thread.Sleep(10);

                } while (nFinished == gcFALSE);
                // After FIN the last result is still the successful one, so the finish message
                // prints. After a break on failure, the result holds the failed status and nothing
                // more is printed.
                if (fsGetSuccStatus(this, result) == (int?)gcTRUE)
                {
                    fsWriteToStdout(this, "Compress finishes.");
                }
            }
        }

        /// <summary>
        /// Posts act=cancel to the compress function for the id passed in, reusing the host, port
        /// and HTTPS flag of the other routines. The reply is parsed but its status is not checked,
        /// and nothing is printed.
        /// </summary>
        async Task cancelCompress(string strSid)
        {
            string strBaseUrl;
            string strHost = "";
            strHost = theArpcHttp.GetHost() as string;
            if (theArpcHttp.GetUseHTTPS() as bool? == true)
            {
                strBaseUrl = "https://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            else
            {
                strBaseUrl = "http://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            string strApiUrl = strBaseUrl + "/cgi-bin/filemanager/utilRequest.cgi";

            string strParameters = "func=compress&sid=" + strSid;
            strParameters += "&act=cancel"; ;
            string strResult = await theArpcHttp.RequestPOST(strApiUrl, strParameters, "application/x-www-form-urlencoded; charset=UTF-8") as string;
            ResultWebFileManCommonResponse result = (ResultWebFileManCommonResponse)GetWebFmCommonResponse(strResult);
        }

        /// <summary>
        /// Queues the archive-listing routine on the thread pool and returns at once; its Task and
        /// any exception are not seen here.
        /// </summary>
        async void WebFileManListContentOfExtractedFileAsync()
        {
            ThreadPool.QueueUserWorkItem(o => WebFileManListContentOfExtractedFile());
        }

        /// <summary>
        /// Asks get_extract_file about the archive named by the stored source dir and file name.
        /// Only a failure is reported; a successful reply prints nothing here.
        /// </summary>
        async Task WebFileManListContentOfExtractedFile()
        {
            string strSid = theArpcHttp.getSidFromArpcResponse(await theArpcHttp.getSid() as ResultArpcResponse) as string;
            string strBaseUrl;
            string strHost = "";
            strHost = theArpcHttp.GetHost() as string;
            if (theArpcHttp.GetUseHTTPS() as bool? == true)
            {
                strBaseUrl = "https://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            else
            {
                strBaseUrl = "http://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            string strApiUrl = strBaseUrl + "/cgi-bin/filemanager/utilRequest.cgi";
            // path and file_name are percent-encoded, so an archive name with spaces or & stays a
            // single field.
            string strParameters = "func=get_extract_file&sid=" + strSid + "&path=" + Uri.EscapeDataString(theFSCmdStorage.getWebFileSrcDir() as string) + "&file_name=" + Uri.EscapeDataString(theFSCmdStorage.getWebFileSrcName() as string);
            string strResult = await theArpcHttp.RequestPOST(strApiUrl, strParameters, "application/x-www-form-urlencoded; charset=UTF-8") as string;
            ResultWebFileManCommonResponse result = (ResultWebFileManCommonResponse)GetWebFmCommonResponse(strResult);
            if (fsGetSuccStatus(this, result) == (int?)gcFALSE)
            {
                fsWriteToStdout(this, GenerateStrError(this, result));
            }
        }

        /// <summary>
        /// Same pattern as the other wrappers: the extract routine runs on a pool thread and this
        /// returns immediately.
        /// </summary>
        async void WebFileManExtractFileAsync()
        {
            ThreadPool.QueueUserWorkItem(o => WebFileManExtractFile());
        }

        /// <summary>
        /// Starts extracting one archive into the stored destination, then polls the job's status
        /// the same way the compress routine does.
        /// </summary>
        async Task WebFileManExtractFile()
        {
            string strSid = theArpcHttp.getSidFromArpcResponse(await theArpcHttp.getSid() as ResultArpcResponse) as string;
            string strBaseUrl;
            string strHost = "";
            strHost = theArpcHttp.GetHost() as string;
            if (theArpcHttp.GetUseHTTPS() as bool? == true)
            {
                strBaseUrl = "https://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            else
            {
                strBaseUrl = "http://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            string strApiUrl = strBaseUrl + "/cgi-bin/filemanager/utilRequest.cgi";

            string strParameters = "func=extract&sid=" + strSid;
            strParameters += "&source_path=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileSrcDir() as string));
            strParameters += "&source_file=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileSrcName() as string));
            strParameters += "&dest_path=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileDstDir() as string));
            strParameters += "&dest_file=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileDstName() as string));
            // overwrite is "1" only when the stored flag is a boxed true.
            strParameters += "&overwrite=" + (theFSCmdStorage.getWebFileOverwrite() as bool? == true ? "1" : "0");
            string strDecodeType = "";
            bool strIsNameEncodeBig5 = false;
            // A non-empty encode type is sent as codepage together with is_name_encode_big5=1. A
            // null or empty one sends an empty codepage and 0. Example: an encode type "X" yields
            // codepage=X&is_name_encode_big5=1.
            if (!string.IsNullOrEmpty(theFSCmdStorage.getWebFileEncodeType() as string))
            {
                strDecodeType = theFSCmdStorage.getWebFileEncodeType() as string;
                strIsNameEncodeBig5 = true;
            }
            strParameters += "&codepage=" + (Uri.EscapeDataString(strDecodeType));
            strParameters += "&is_name_encode_big5=" + ((strIsNameEncodeBig5 == true ? "1" : "0"));
            string strResult = await theArpcHttp.RequestPOST(strApiUrl, strParameters, "application/x-www-form-urlencoded; charset=UTF-8") as string;
            ResultWebFileManCommonResponse result = GetWebFmCommonResponse(strResult) as ResultWebFileManCommonResponse;
            if (fsGetSuccStatus(this, result) == (int?)gcFALSE)
            {
                fsWriteToStdout(this, GenerateStrError(this, result));
            }
            else
            {
                // The extract reply's sid is the task id used for the status polls below.
                string strTaskId = result.theResultWebFmExtract.sid as string;
                string statUrl = strBaseUrl + "/cgi-bin/filemanager/utilRequest.cgi?func=extract&sid=" + strSid;
                string bstrParameter = "&act=stat&sid=" + strTaskId;
                int? nFinished = gcFALSE;
                do
                {
                    // Each stat request reuses the session id in the URL and the task id in the
                    // body, as the compress poll does.
                    strResult = await theArpcHttp.RequestPOST(statUrl, bstrParameter, "application/x-www-form-urlencoded; charset=UTF-8") as string;
                    result = (ResultWebFileManCommonResponse)GetWebFmCommonResponse(strResult);
                    if (fsGetSuccStatus(this, result) == (int?)gcFALSE)
                    {
                        fsWriteToStdout(this, GenerateStrError(this, result));
                        break;
                    }

                    // Printed on every poll before the status is checked, including the pass that
                    // sees FIN.
                    fsWriteToStdout(this, "Trying to extract " + theFSCmdStorage.getWebFileSrcName() as string);

                    // The loop control, contents of a string data member
                    string strExtractStatus = result.theResultWebFmExtract.status as string;
                    string sTATSFIN = "FIN";


                    // Polling stops only on the exact string "FIN"; a failed status request ends
                    // it through the break above.
                    if (strExtractStatus == sTATSFIN)
                    {
                        nFinished = gcTRUE;
                    }

                    Thread.Sleep(10);

                } while (nFinished == gcFALSE);
                // Reached with a successful result only after FIN, since a failed poll breaks out
                // with a failing status.
                if (fsGetSuccStatus(this, result) == (int?)gcTRUE)
                {
                    fsWriteToStdout(this, "Extract finishes.");
                }
            }
        }

        /// <summary>
        /// Runs the domain IP query on a pool thread without waiting for it.
        /// </summary>
        async void WebFileManGetDomainIPListAsync()
        {
            ThreadPool.QueueUserWorkItem(o => WebFileManGetDomainIPList());
        }

        /// <summary>
        /// Posts wan_addr_and_route_list with action=domain_ip. Only a failure produces output.
        /// </summary>
        async Task WebFileManGetDomainIPList()
        {
            string strSid = theArpcHttp.getSidFromArpcResponse(await theArpcHttp.getSid() as ResultArpcResponse) as string;

            string strBaseUrl;
            string strHost = "";
            strHost = theArpcHttp.GetHost() as string;
            if (theArpcHttp.GetUseHTTPS() as bool? == true)
            {
                strBaseUrl = "https://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            else
            {
                strBaseUrl = "http://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            string strApiUrl = strBaseUrl + "/cgi-bin/filemanager/utilRequest.cgi";

            string strParameters = "func=wan_addr_and_route_list&sid=" + strSid + "&action=domain_ip";
            string strResult = await theArpcHttp.RequestPOST(strApiUrl, strParameters, "application/x-www-form-urlencoded; charset=UTF-8") as string;
            ResultWebFileManCommonResponse result = (ResultWebFileManCommonResponse)GetWebFmCommonResponse(strResult);
            if (fsGetSuccStatus(this, result) == (int?)gcFALSE)
            {
                fsWriteToStdout(this, GenerateStrError(this, result));
            }
        }

        /// <summary>
        /// Queues the transcode-list routine on the thread pool and returns.
        /// </summary>
        async void WebFileManGetTranscodeFileListAsync()
        {
            ThreadPool.QueueUserWorkItem(o => WebFileManGetTranscodeFileList());
        }

        /// <summary>
        /// Reads the transcode table from chartReq.cgi rather than utilRequest.cgi, with the
        /// session id in the body.
        /// </summary>
        async Task WebFileManGetTranscodeFileList()
        {
            string strSid = theArpcHttp.getSidFromArpcResponse(await theArpcHttp.getSid() as ResultArpcResponse) as string;
            string strBaseUrl;
            string strHost = "";
            strHost = theArpcHttp.GetHost() as string;
            if (theArpcHttp.GetUseHTTPS() as bool? == true)
            {
                strBaseUrl = "https://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            else
            {
                strBaseUrl = "http://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            string strApiUrl = strBaseUrl + "/cgi-bin/management/chartReq.cgi";
            string strResult = await theArpcHttp.RequestPOST(strApiUrl, "subfunc=transcodetbl&sid=" + strSid, "application/x-www-form-urlencoded; charset=UTF-8") as string;
            ResultWebFileManCommonResponse result = GetWebFmCommonResponse(strResult) as ResultWebFileManCommonResponse;
            if (fsGetSuccStatus(this, result) == (int?)gcFALSE)
            {
                fsWriteToStdout(this, GenerateStrError(this, result));
            }
            else
            {
                // Both sides are viewed as uint?. Lifted equality is true when they hold the same
                // number or when both are null, and in that case "No matched result." is printed.
                if ((result.theResultWebFmTranscode.transcodetbl.row as uint?) == (gcNO_MATCHED_RECORD as uint?))
                {
                    fsWriteToStdout(this, "No matched result.");
                }
            }
        }

        /// <summary>
        /// Queues the add-transcode routine on the thread pool.
        /// </summary>
        async void WebFileManAddVideoTranscodeFileAsync()
        {
            ThreadPool.QueueUserWorkItem(o => WebFileManAddVideoTranscodeFile());
        }

        /// <summary>
        /// Adds one transcode entry: the source video comes from the stored source dir and name,
        /// and the output folder and name come from the stored destination. The session id goes in
        /// both the URL query and the body.
        /// </summary>
        async Task WebFileManAddVideoTranscodeFile()
        {
            string strSid = theArpcHttp.getSidFromArpcResponse(await theArpcHttp.getSid() as ResultArpcResponse) as string;
            string strBaseUrl;
            string strHost = "";
            strHost = theArpcHttp.GetHost() as string;
            if (theArpcHttp.GetUseHTTPS() as bool? == true)
            {
                strBaseUrl = "https://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            else
            {
                strBaseUrl = "http://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            string strApiUrl = strBaseUrl + "/cgi-bin/management/chartReq.cgi?sid=" + strSid;

            string strParameters = "sid=" + strSid + "&subfunc=transcode_add";
            strParameters += "&vid_path=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileSrcDir() as string));
            strParameters += "&vid_file=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileSrcName() as string));
            // multimedia_menu is fixed to "standard" for every entry.
            strParameters += "&multimedia_menu=standard";
            // The profile field carries the base URL as built above, without percent-encoding.
            strParameters += "&profile=" + (strBaseUrl as string);
            strParameters += "&folder=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileDstDir() as string));
            strParameters += "&fname=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileDstName() as string));

            string strResult = await theArpcHttp.RequestPOST(strApiUrl, strParameters, "application/x-www-form-urlencoded; charset=UTF-8") as string;
            ResultWebFileManCommonResponse result = GetWebFmCommonResponse(strResult) as ResultWebFileManCommonResponse;
            if (fsGetSuccStatus(this, result) == (int?)gcFALSE)
            {
                fsWriteToStdout(this, GenerateStrError(this, result));
            }
        }

        /// <summary>
        /// Queues the transcode-cancel routine on the thread pool.
        /// </summary>
        async void WebFileManDeleteTranscodeFileAsync()
        {
            ThreadPool.QueueUserWorkItem(o => WebFileManDeleteTranscodeFile());
        }

        /// <summary>
        /// Sends transcode_cancel with give_up_access fixed to 1. The entry is identified by the
        /// stored destination folder and name, so these must match what was used when the entry was
        /// added.
        /// </summary>
        async Task WebFileManDeleteTranscodeFile()
        {
            string strSid = theArpcHttp.getSidFromArpcResponse(await theArpcHttp.getSid() as ResultArpcResponse) as string;
            string strBaseUrl;
            string strHost = "";
            strHost = theArpcHttp.GetHost() as string;
            if (theArpcHttp.GetUseHTTPS() as bool? == true)
            {
                strBaseUrl = "https://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            else
            {
                strBaseUrl = "http://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            string strApiUrl = strBaseUrl + "/cgi-bin/management/chartReq.cgi?sid=" + strSid;

            string strParameters = "sid=" + strSid + "&subfunc=transcode_cancel";
            strParameters += "&give_up_access=1";
            strParameters += "&folder=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileDstDir() as string));
            strParameters += "&fname=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileDstName() as string));

            string strResult = await theArpcHttp.RequestPOST(strApiUrl, strParameters, "application/x-www-form-urlencoded; charset=UTF-8") as string;
            ResultWebFileManCommonResponse result = GetWebFmCommonResponse(strResult) as ResultWebFileManCommonResponse;
            if (fsGetSuccStatus(this, result) == (int?)gcFALSE)
            {
                fsWriteToStdout(this, GenerateStrError(this, result));
            }
        }

        /// <summary>
        /// Queues the upload-id request on the thread pool.
        /// </summary>
        async void WebFileManGetChunkedUploadIDAsync()
        {
            ThreadPool.QueueUserWorkItem(o => WebFileManGetChunkedUploadID());
        }

        /// <summary>
        /// Requests a chunked upload id from utilRequest.cgi. Only a failure is reported, and the
        /// reply is not written back into theFSCmdStorage here.
        /// </summary>
        async Task WebFileManGetChunkedUploadID()
        {
            string strSid = theArpcHttp.getSidFromArpcResponse(await theArpcHttp.getSid() as ResultArpcResponse) as string;
            string strBaseUrl;
            string strHost = "";
            strHost = theArpcHttp.GetHost() as string;
            if (theArpcHttp.GetUseHTTPS() as bool? == true)
            {
                strBaseUrl = "https://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            else
            {
                strBaseUrl = "http://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            string strApiUrl = strBaseUrl + "/cgi-bin/filemanager/utilRequest.cgi";
            string strParameters = "func=chunked_upload_id&sid=" + strSid; ;

            string strResult = await theArpcHttp.RequestPOST(strApiUrl, strParameters, "application/x-www-form-urlencoded; charset=UTF-8") as string;
            ResultWebFileManCommonResponse result = (ResultWebFileManCommonResponse)GetWebFmCommonResponse(strResult);
            if (fsGetSuccStatus(this, result) == (int?)gcFALSE)
            {
                fsWriteToStdout(this, GenerateStrError(this, result));
            }
        }

        /// <summary>
        /// Queues the chunked upload on the thread pool; the file read and the request both happen
        /// on that thread.
        /// </summary>
        async void WebFileManChunkedUploadFileAsync()
        {
            ThreadPool.QueueUserWorkItem(o => WebFileManChunkedUploadFile());
        }

        /// <summary>
        /// Uploads the whole local file as a single part. On success, it replaces the stored
        /// destination name with the filename returned by the server.
        /// </summary>
        async Task WebFileManChunkedUploadFile()
        {
            string strSid = theArpcHttp.getSidFromArpcResponse(await theArpcHttp.getSid() as ResultArpcResponse) as string;
            string strBaseUrl;
            string strHost = "";
            strHost = theArpcHttp.GetHost() as string;
            if (theArpcHttp.GetUseHTTPS() as bool? == true)
            {
                strBaseUrl = "https://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            else
            {
                strBaseUrl = "http://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            string strApiUrl;
            // A destination exactly equal to gcSHARE_TMP_DIR selects cgi_temp_upload.cgi, and any
            // other destination uses utilRequest.cgi.
            if ((theFSCmdStorage.getWebFileDstDir() as string) == (gcSHARE_TMP_DIR as string))
            {
                strApiUrl = strBaseUrl + "/cgi-bin/filemanager/cgi_temp_upload.cgi";
            }
            else
            {
                strApiUrl = strBaseUrl + "/cgi-bin/filemanager/utilRequest.cgi";
            }

            // The local path is source dir + "/" + source name. File.ReadAllBytes loads the entire
            // file into memory and throws if it cannot be read, before any request is sent.
            byte[] strFileByte = File.ReadAllBytes(theFSCmdStorage.getWebFileSrcDir() as string + "/" + theFSCmdStorage.getWebFileSrcName() as string);
            ulong offset = (ulong)0;
            uint? uSrcDirLen = (uint)((theFSCmdStorage.getWebFileSrcDir() as string).Length);
            uint? uSrcFileLen = (uint)((theFSCmdStorage.getWebFileSrcName() as string).Length);

            uint? uFileSize = (uint)strFileByte.Length;

            uSrcDirLen = 0;
            // part_len equals the file length and offset stays 0, so one request carries the whole
            // file. Example: a 5,000-byte file gives total_size 5000, offset 0, part_len 5000 and
            // size 5000.
            uint? uPartLen = (uint)strFileByte.Length;
            // These parameters form an XML fragment rather than form fields, and the values are
            // inserted as plain text.
            string strParameters = "<PARAMETERS><func>chunked_upload</func>";
            string strDir = theFSCmdStorage.getWebFileDstDir() as string;
            strParameters += "<dest_path enc=\"UTF" + "-8" + "\">" + strDir + "</dest_path>";
            string strTempName = "Multipart-Upload.tmp";
            string strOrigName = theFSCmdStorage.getWebFileDstName() as string;
            // The temp name is the destination name plus a fixed suffix. Example: "report.pdf"
            // becomes "report.pdf.Multipart-Upload.tmp".
            strTempName = strOrigName + "." + strTempName;
            strParameters += "<temp_name enc=\"UTF" + "-8" + "\">" + strTempName + "</temp_name>";
            strParameters += "<stage>UPLOADING</stage>";
            strParameters += "<upload_id>" + theFSCmdStorage.getWebFileUploadID() as string + "</upload_id>";
            strParameters += "<type>" + theFSCmdStorage.getWebFileChunkUploadType() as string + "</type>";
            // A null total turns into an empty element, because Nullable.ToString returns "" when
            // there is no value.
            strParameters += "<dest_file_total>" + (theFSCmdStorage.getWebFileDstTotal() as uint?).ToString() + "</dest_file_total>";

            // The filename element carries the source name, while temp_name is derived from the
            // destination name.
            strParameters += "<filename enc=\"UTF" + "-8" + "\">" + theFSCmdStorage.getWebFileSrcName() + "</filename>";
            strParameters += "<overwrite>" + (theFSCmdStorage.getWebFileOverwrite() as bool? == true ? "1" : "0") + "</overwrite>";
            strParameters += "<total_size>" + uFileSize.ToString() + "</total_size>";
            strParameters += "<offset>" + offset.ToString() + "</offset>";
            strParameters += "<part_len>" + uPartLen.ToString() + "</part_len>";
            strParameters += "<size>" + uPartLen.ToString() + "</size></PARAMETERS>";

            // The multipart call receives the directory, both names, the full byte array, the
            // offset and the XML parameters together.
            string strResult = await theArpcHttp.PerformMultipartUploadRequest(strApiUrl, strDir, strOrigName, strTempName, strFileByte, offset, strParameters) as string;
            ResultWebFileManCommonResponse result = GetWebFmCommonResponse(strResult) as ResultWebFileManCommonResponse;
            if (fsGetSuccStatus(this, result) == (int?)gcFALSE)
            {
                fsWriteToStdout(this, GenerateStrError(this, result));
            }
            else
            {
                // Later reads of getWebFileDstName see the server-chosen filename instead of the
                // requested one.
                theFSCmdStorage.setWebFileDstName(result.theResultWebFmChunkedUpload.filename as string);
            }
        }

        /// <summary>
        /// Queues the chunked-upload deletion on the thread pool.
        /// </summary>
        async void WebFileManDeleteChunkedUploadFileAsync()
        {
            ThreadPool.QueueUserWorkItem(o => WebFileManDeleteChunkedUploadFile());
        }

        /// <summary>
        /// Asks the server to delete a partial chunked upload, identified by the stored destination
        /// dir, source file name and upload id.
        /// </summary>
        async Task WebFileManDeleteChunkedUploadFile()
        {
            string strSid = theArpcHttp.getSidFromArpcResponse(await theArpcHttp.getSid() as ResultArpcResponse) as string;
            string strBaseUrl;
            string strHost = "";
            strHost = theArpcHttp.GetHost() as string;
            if (theArpcHttp.GetUseHTTPS() as bool? == true)
            {
                strBaseUrl = "https://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            else
            {
                strBaseUrl = "http://" + strHost + ":" + theArpcHttp.GetPort() as string;
            }
            string strApiUrl = strBaseUrl + "/cgi-bin/filemanager/utilRequest.cgi";
            string strParameters = "func=delete_chunked_upload_file&sid=" + strSid;
            strParameters += "&dest_path=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileDstDir() as string));
            strParameters += "&filename=" + (Uri.EscapeDataString(theFSCmdStorage.getWebFileSrcName() as string));
            // The upload id is appended as it is, without percent-encoding, unlike the path and
            // file name.
            strParameters += "&upload_id=" + theFSCmdStorage.getWebFileUploadID() as string;

            string strResult = await theArpcHttp.RequestPOST(strApiUrl, strParameters, "application/x-www-form-urlencoded; charset=UTF-8") as string;
            ResultWebFileManCommonResponse result = (ResultWebFileManCommonResponse)GetWebFmCommonResponse(strResult);
            if (fsGetSuccStatus(this, result) == (int?)gcFALSE)
            {
                fsWriteToStdout(this, GenerateStrError(this, result));
            }
        }

        #endregion Web File Manager API Subroutine
        /// <summary>
        /// Converts the 1970-01-01 epoch to local time before subtracting, so a local-time value
        /// gives seconds since the epoch. Example: at UTC+8 the epoch reads 08:00 local, and a
        /// value of 1970-01-01 08:01 returns 60. DateTime subtraction ignores Kind, so a UTC value
        /// would be offset by the local zone.
        /// </summary>
        private double ConvertToUnixTimestamp(DateTime value)
        {
            //create Timespan by subtracting the value provided from
            //the Unix Epoch
            TimeSpan span = (value - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime());

            //return the total seconds (which is a UNIX timestamp)
            return (double)span.TotalSeconds;
        }
    }
}
