/*
 * Sends HTTP GET and POST requests through HttpWebRequest's Begin/End calls, each wrapped in a
 * TaskCompletionSource so it can be awaited. A ManualResetEvent enforces a timeout on each phase,
 * and the token in RequestCancel cancels the request. A POST first obtains the request stream and
 * writes a form-encoded or multipart body, then waits for the response; a GET goes straight to the
 * response. Properties set before a call choose how results surface: with IsAsync false, failures
 * are thrown; with IsAsync true, failures return null and are reported through a callback. The
 * send methods write outcomes such as success, abort or timeout to RequestOperation and, on a 200
 * status, hand over the open response stream. Shorter overloads and a Base64 extension forward to
 * the full methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net;
using System.Text;
using System.IO;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.FileStaion;

namespace QtsHttp.TransBridge
{
    /// <summary>
    /// Holds its per-call settings as public properties, so an instance is configured first and
    /// then used for a send. Each send replaces _request with a request of its own.
    /// </summary>
    public class HttpSocketComponent
    {
        #region [Overall Variable Declaration]
        private HttpClient _httpClient = null;
        /// <summary>
        /// Set anew by each send method. The timeout branches call Abort through this field, while
        /// the completion callbacks read the request back from AsyncState.
        /// </summary>
        private HttpWebRequest _request = null;
        //Http request preset
        public string SendAgentName {get; set; }
        /// <summary>
        /// Passed to WaitOne for each phase separately: first the request stream, then the
        /// response. If left at the int default of 0, WaitOne only tests the event, so any phase
        /// not already finished counts as timed out and the request is aborted. A value of -1 waits
        /// without limit.
        /// </summary>
        public int SendTimeoutMillSec { get; set; }
        /// <summary>
        /// Must be assigned before any send, because each send reads its Token. Cancelling it
        /// completes the pending tasks as canceled and sets the timeout event, so the wait returns
        /// and a task cancelled this way is reported as SuccessAbort.
        /// </summary>
        public CancellationTokenSource RequestCancel { get; set; }
        /// <summary>
        /// Outcome of the latest send. The callbacks receive this component as sender, so they can
        /// read the outcome from here.
        /// </summary>
        public APIResult RequestOperation { get; set; }
        /// <summary>
        /// Chooses how failures surface. With false, the send methods throw TimeoutException,
        /// OperationCanceledException, the captured exception or QNAPIResultFailException. With
        /// true, they return null and report through a callback instead.
        /// </summary>
        public Boolean IsAsync { get; set; }
        public SyncProgressCallback RequestFSSyncProgressCallback { get; set; }
        /// <summary>
        /// Called by the upload loop in synchronous mode, when set, with the cumulative number of
        /// bytes counted so far.
        /// </summary>
        public SyncProgressBtyesCallback RequestFSSyncProgressBytesCallback { get; set; }
        /// <summary>
        /// Receives ResponseCTX reports from the upload method in asynchronous mode: in-progress
        /// percentages and early failures. It must be set before an asynchronous upload, because
        /// the upload method invokes it directly.
        /// </summary>
        public AsyncResponseCallback RequestAsyncResponseCallback { get; set; }

        #endregion

        #region [Http Request Operation]
    
        /// <summary>
        /// request callback
        /// </summary>
        /// <param name="sender">send object</param>
        /// <param name="returnResponse">response stream</param>
        public delegate void SendRequestCallBack(Object sender, Stream returnResponse);
        

        /// <summary>
        /// Sends one GET or POST and returns the response stream on a 200 status. A POST runs two
        /// phases, each guarded by its own timeout wait: it obtains the request stream and writes
        /// postData, then waits for the response. In synchronous mode, failures throw. In
        /// asynchronous mode, responseCallback is called with null and the method returns null; on
        /// completion, the callback receives the same stream that is returned. The caller owns the
        /// returned stream.
        /// </summary>
        public async Task<Stream> SendHttpRequestAsync(String requestMethod, String url, String postData, SendRequestCallBack responseCallback) 
        {
            // Shared with the Begin callbacks through the closure. A callback thread writes it and
            // the code after each await reads it, so it holds the last error seen in either phase.
            Exception exception = new Exception();
            exception = null;
            //GetRequest Task
            TaskCompletionSource<Stream> taskRequestStream = null;
            TaskCompletionSource<HttpWebResponse> taskGetResponse = null;
            HttpWebResponse response = null;
            Stream responseStream = null;

            // One event serves both phases. A Begin callback or the cancellation registration sets
            // it, and WaitOne turns "not set in time" into a timeout.
            ManualResetEvent timeoutEvent = new ManualResetEvent(false);
            timeoutEvent.Reset();

            //GetRequest Cancelation
            RequestCancel.Token.Register(AsyncCallback =>
            {
                // The lambda captures the variables rather than their current values, so it
                // cancels whichever tasks exist when the token fires. If the token is already
                // cancelled, Register runs this immediately while both tasks are still null, so
                // only the event gets set.
                if (taskRequestStream != null) taskRequestStream.TrySetCanceled();
                if (taskGetResponse != null) taskGetResponse.TrySetCanceled();
                timeoutEvent.Set();
            }, false);

            // CreateHttp throws UriFormatException for a malformed url and NotSupportedException
            // for a scheme other than http or https. Either happens after the cancellation
            // registration above has been made.
            _request = HttpWebRequest.CreateHttp(url);
            _request.Method = requestMethod.ToUpper();
     

            // Only POST and GET are handled, compared after upper-casing. For any other method, no
            // request is sent, no callback runs and null is returned.
            if (requestMethod.ToUpper() == "POST")            
            {
                #region [POST Method Handling]
                // postData is sent as it is, so the caller must form-encode it, for example
                // "a=1&b=x%20y".
                _request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                _request.UseDefaultCredentials = true;

                //BeginGetRequestStream
                taskRequestStream = new TaskCompletionSource<Stream>();
                // The callback runs once the connection is ready or has failed. It completes the
                // task with a result, either the stream or null, rather than faulting it, so
                // errors travel only through the shared exception variable.
                _request.BeginGetRequestStream(asyncResult =>
                {
                    try
                    {
                        HttpWebRequest httpRequest = (HttpWebRequest)asyncResult.AsyncState;
                        Stream stream = httpRequest.EndGetRequestStream(asyncResult);
                        timeoutEvent.Set();
                        taskRequestStream.TrySetResult(stream);
                    }
                    catch (WebException webEx)
                    {
                        // A response carried by the WebException is not used in this phase; only
                        // the exception is kept.
                        HttpWebResponse httpResponse = (HttpWebResponse)webEx.Response;
                        exception = webEx;
                        timeoutEvent.Set();
                        taskRequestStream.TrySetResult(null);
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                        timeoutEvent.Set();
                        taskRequestStream.TrySetResult(null);
                    }
                    
    
                }, _request);
                // Blocks the calling thread, not just the task, for up to SendTimeoutMillSec. On a
                // timeout, Abort makes EndGetRequestStream throw, so the callback still completes
                // the task with null. Example: with a value of 5000 and a server that does not
                // accept within that time, WaitOne returns false after 5000 ms and the request is
                // aborted.
                Boolean isInTime = timeoutEvent.WaitOne(this.SendTimeoutMillSec);
                if (isInTime == false) _request.Abort();

                Stream requestStream = null;
                try
                {
                    // Throws only when the cancellation registration won the race through
                    // TrySetCanceled. That TaskCanceledException is then kept in exception.
                    requestStream = await taskRequestStream.Task;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                // Checks run in this order: timeout, cancel, missing stream, error. Cancellation
                // sets the event, so a cancelled call passes the timeout check and is reported as
                // an abort rather than a timeout.
                if (IsAsync == false)
                {
					if (isInTime == false)
					{
                        // RequestOperation is not written on this branch, so it keeps the value of
                        // the previous call.
                        throw new TimeoutException();
					}

					if (taskRequestStream.Task.IsCanceled)
					{
                        this.RequestOperation = APIResult.SuccessAbort;
						throw new OperationCanceledException();
					}

                    // With no cancellation, a null stream means the callback caught an error,
                    // which is held in exception.
                    if (requestStream == null)
                    {
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        throw exception;
                    }
                    
                    if (exception != null) throw exception;
                }
                else
                {
                    // Mirrors the synchronous checks. responseStream is still null at this point,
                    // so each early exit hands the callback null.
                    if (isInTime == false)
					{
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCallback(this, responseStream);
                        return null;
					}

                    if (taskRequestStream.Task.IsCanceled)
					{
                        this.RequestOperation = APIResult.SuccessAbort;
                        responseCallback(this, responseStream);
                        return null;
					}

					if (requestStream == null)
					{
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCallback(this, responseStream);
                        return null;
					}
                
					if (exception != null) 
					{
                        this.RequestOperation = APIResult.Failure;
                        responseCallback(this, responseStream);
                        return null;
					}                
                }
                
                
                // A null postData throws ArgumentNullException here; an empty string writes no
                // bytes. Example: "n=é" becomes 4 bytes, since é takes two bytes in UTF-8.
                byte[] strBytes = Encoding.UTF8.GetBytes(postData);
                requestStream.Write(strBytes, 0, strBytes.Length);

                // Disposing the request stream ends the body, and this must happen before
                // BeginGetResponse.
                requestStream.Dispose();

                //BeginGetResponse
                taskGetResponse = new TaskCompletionSource<HttpWebResponse>();
                // Without this Reset, the event would still be set from the first phase and the
                // next WaitOne would return at once.
                timeoutEvent.Reset();
                _request.BeginGetResponse(asyncResult =>
                {
                    try
                    {
                        HttpWebRequest httpRequest = (HttpWebRequest)asyncResult.AsyncState;
                        HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.EndGetResponse(asyncResult);
                        timeoutEvent.Set();
                        taskGetResponse.TrySetResult(httpResponse);
                    }
                    catch (WebException webEx)
                    {
                        // For an HTTP error status such as 404, the WebException carries the
                        // response. The task then gets a non-null response while exception is also
                        // set, and the checks below dispose the response and report a failure.
                        HttpWebResponse httpResponse = (HttpWebResponse)webEx.Response;
                        exception = webEx;
                        timeoutEvent.Set();
                        taskGetResponse.TrySetResult(httpResponse);
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                        timeoutEvent.Set();
                        taskGetResponse.TrySetResult(null);
                    }

                }, _request);
                // Each phase gets the full timeout, so a POST can block for up to twice
                // SendTimeoutMillSec.
                isInTime = timeoutEvent.WaitOne(this.SendTimeoutMillSec);        
                if (isInTime == false) _request.Abort();

               
                try
                {
                    response = await taskGetResponse.Task;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                if (IsAsync == false)
                {
                    if (isInTime == false)
                    {
                        // In synchronous mode, the timeout check comes before the cancel check,
                        // and a response that arrived late is disposed here.
                        if (response != null) response.Dispose();
                        throw new TimeoutException();
                    }

                    if (taskGetResponse.Task.IsCanceled)
                    {
                        this.RequestOperation = APIResult.SuccessAbort;
                        throw new OperationCanceledException();
                    }
          
                    // Reaching this point with no response and no cancellation means the callback
                    // caught an error that carried no response.
                    if (response == null)
                    {
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        throw exception;
                    }

                    if (exception != null)
                    {
                        response.Dispose();
                        throw exception;
                    }


                    // Only status 200 counts as success. Any other status that did not raise a
                    // WebException, such as 204, has its response disposed and raises
                    // QNAPIResultFailException.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // The response is not disposed here, because the returned stream still
                        // reads from it; the caller owns that stream.
                        responseStream = response.GetResponseStream();
                        this.RequestOperation = APIResult.Success;
                    }
                    else
                    {
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
                        throw new Comm.QnException.QNAPIResultFailException();
                    }
                }
                else
                {
                    // The asynchronous order differs from the synchronous one: cancel, missing
                    // response, timeout, error. A timed-out call that got no response is caught by
                    // the missing-response check, which reports the same FailureNetworkTimeout.
                    if (taskGetResponse.Task.IsCanceled)
                    {
                        this.RequestOperation = APIResult.SuccessAbort;
                        responseCallback(this, responseStream);
                        return null;
                    }

                    if (response == null)
                    {
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCallback(this, responseStream);
                        return null;
                    }

                    if (isInTime == false)
                    {
                        if (response != null) response.Dispose();
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCallback(this, responseStream);
                        return null;
                    }

                    if (exception != null)
                    {
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
                        responseCallback(this, responseStream);
                        return null;
                    }


                    // A non-200 status sets Failure but does not return early, so the callback
                    // below still runs, with a null stream.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        responseStream = response.GetResponseStream();
                        this.RequestOperation = APIResult.Success;

                    }
                    else
                    {
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
                    }


                    // The callback and the return value refer to the same stream object.
                    responseCallback(this, responseStream);

                    #endregion
                }                
    
                
            }
            else if (requestMethod.ToUpper() == "GET")
            {
                #region [GET Method Handling]

                //BeginGetResponse
                taskGetResponse = new TaskCompletionSource<HttpWebResponse>();
                //Regist requestCancel
                RequestCancel.Token.Register(AsyncCallback =>
                {
                    // A second registration for the response task. The first registration also
                    // reaches taskGetResponse, because the variable is assigned before the token
                    // can fire for this phase.
                    taskGetResponse.TrySetCanceled();
                }, false);
            
                // GET has no request-stream phase, so postData is ignored and only one timeout
                // wait applies.
                _request.BeginGetResponse(asyncResult =>
                {
                    try
                    {
                        HttpWebRequest httpRequest = (HttpWebRequest)asyncResult.AsyncState;
                        HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.EndGetResponse(asyncResult);
                        timeoutEvent.Set();  
                        taskGetResponse.TrySetResult(httpResponse);

                    }
                    catch (WebException webEx)
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)webEx.Response;
                        exception = webEx;
                        timeoutEvent.Set();
                        taskGetResponse.TrySetResult(httpResponse);
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                        timeoutEvent.Set();
                        taskGetResponse.TrySetResult(null);
                    }

            
                }, _request);

                // Blocks the thread for up to SendTimeoutMillSec. On a timeout, Abort makes
                // EndGetResponse throw, so the task still completes.
                Boolean isInTime = timeoutEvent.WaitOne(this.SendTimeoutMillSec);
                if (isInTime == false) _request.Abort();

                try
                {
                    response = await taskGetResponse.Task;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }


                

                // Same synchronous order as the POST response phase: timeout, cancel, missing
                // response, error, then status.
                if (IsAsync == false)
                {
                    if (isInTime == false)
                    {
                        if (response != null) response.Dispose();
                        throw new TimeoutException();
                    }

                    if (taskGetResponse.Task.IsCanceled)
                    {
                        this.RequestOperation = APIResult.SuccessAbort;
                        throw new OperationCanceledException();
                    }

                    if (response == null)
                    {
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        throw exception;
                    }

                    if (exception != null)
                    {
                        response.Dispose();
                        throw exception;
                    }


                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        responseStream = response.GetResponseStream();
                        this.RequestOperation = APIResult.Success;
                    }
                    else
                    {
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
                        throw new Comm.QnException.QNAPIResultFailException();
                    }
                }
                else
                {
					// The asynchronous GET checks the timeout first, unlike the asynchronous POST
					// response phase.
					if (isInTime == false)
					{
                        if (response != null) response.Dispose();
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCallback(this, responseStream);
                        return null;
					}

                    if (taskGetResponse.Task.IsCanceled)
                    {
                        this.RequestOperation = APIResult.SuccessAbort;
                        responseCallback(this, responseStream);
                        return null;
                    }

					if (response == null)
					{
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCallback(this, responseStream);
                        return null;
					}

					if (exception != null)
					{
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
                        responseCallback(this, responseStream);
                        return null;
					}


					if (response.StatusCode == HttpStatusCode.OK)
					{
                        responseStream = response.GetResponseStream();
                        this.RequestOperation = APIResult.Success;

					}
					else
					{
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
					}
                    // Only the asynchronous GET path waits 50 ms before invoking the callback; the
                    // POST path calls it immediately.
                    await Task.Delay(50);
                    responseCallback(this, responseStream);
                }

                #endregion
            }
            
                
                

            // In synchronous mode, this is the 200 response stream. In asynchronous mode, it is
            // that stream, or null for a non-200 status, and the callback has already received it.
            // For methods other than POST and GET, it is null.
            return responseStream;
        }

        
        /// <summary>
        /// Runs the same steps as SendHttpRequestAsync, with the same checks, outcomes and callback
        /// rules. The byte[] overload below forwards here.
        /// </summary>
        public async Task<Stream> SendHttpRequestForDownloadAsync(String requestMethod, String url, String postData, SendRequestCallBack responseCallback)
        {
            Exception exception = new Exception();
            exception = null;
            //GetRequest Task
            TaskCompletionSource<Stream> taskRequestStream = null;
            TaskCompletionSource<HttpWebResponse> taskGetResponse = null;
            HttpWebResponse response = null;
            Stream responseStream = null;

            // Same single-event timeout scheme as SendHttpRequestAsync: either Begin callback or
            // the cancellation registration sets the event.
            ManualResetEvent timeoutEvent = new ManualResetEvent(false);
            timeoutEvent.Reset();

            //GetRequest Cancelation
            RequestCancel.Token.Register(AsyncCallback =>
            {
                // Captures the task variables, so it cancels whichever phase is pending when the
                // token fires.
                if (taskRequestStream != null) taskRequestStream.TrySetCanceled();
                if (taskGetResponse != null) taskGetResponse.TrySetCanceled();
                timeoutEvent.Set();
            }, false);

            _request = HttpWebRequest.CreateHttp(url);
            _request.Method = requestMethod.ToUpper();
         

            // Any method other than POST or GET falls through and returns null, with no request
            // sent and no callback run.
            if (requestMethod.ToUpper() == "POST")            
            {
                #region [POST Method Handling]
                _request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                _request.UseDefaultCredentials = true;

                //BeginGetRequestStream
                taskRequestStream = new TaskCompletionSource<Stream>();
                _request.BeginGetRequestStream(asyncResult =>
                {
                    try
                    {
                        HttpWebRequest httpRequest = (HttpWebRequest)asyncResult.AsyncState;
                        Stream stream = httpRequest.EndGetRequestStream(asyncResult);
                        timeoutEvent.Set();
                        taskRequestStream.TrySetResult(stream);
                    }
                    catch (WebException webEx)
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)webEx.Response;
                        exception = webEx;
                        timeoutEvent.Set();
                        taskRequestStream.TrySetResult(null);
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                        timeoutEvent.Set();
                        taskRequestStream.TrySetResult(null);
                    }
                    
    
                }, _request);
                // Blocks the thread for up to SendTimeoutMillSec. Abort on a timeout lets the
                // callback complete the task with null.
                Boolean isInTime = timeoutEvent.WaitOne(this.SendTimeoutMillSec);
                if (isInTime == false) _request.Abort();

                Stream requestStream = null;
                try
                {
                    requestStream = await taskRequestStream.Task;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                // Synchronous order: timeout, cancel, missing stream, error. Each of these throws.
                if (IsAsync == false)
                {
					if (isInTime == false)
					{
                        throw new TimeoutException();
					}

					if (taskRequestStream.Task.IsCanceled)
					{
                        this.RequestOperation = APIResult.SuccessAbort;
						throw new OperationCanceledException();
					}

                    if (requestStream == null)
                    {
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        throw exception;
                    }
                    
                    if (exception != null) throw exception;
                }
                else
                {
                    // Each asynchronous early exit passes a null stream to the callback and
                    // returns null.
                    if (isInTime == false)
					{
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCallback(this, responseStream);
                        return null;
					}

                    if (taskRequestStream.Task.IsCanceled)
					{
                        this.RequestOperation = APIResult.SuccessAbort;
                        responseCallback(this, responseStream);
                        return null;
					}

					if (requestStream == null)
					{
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCallback(this, responseStream);
                        return null;
					}
                
					if (exception != null) 
					{
                        this.RequestOperation = APIResult.Failure;
                        responseCallback(this, responseStream);
                        return null;
					}                
                }
                
                
                // postData must be non-null; it is written as UTF-8.
                byte[] strBytes = Encoding.UTF8.GetBytes(postData);
                requestStream.Write(strBytes, 0, strBytes.Length);

                requestStream.Dispose();

                //BeginGetResponse
                taskGetResponse = new TaskCompletionSource<HttpWebResponse>();
                // Reset so that the response wait is not released by the Set from the
                // request-stream phase.
                timeoutEvent.Reset();
                _request.BeginGetResponse(asyncResult =>
                {
                    try
                    {
                        HttpWebRequest httpRequest = (HttpWebRequest)asyncResult.AsyncState;
                        HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.EndGetResponse(asyncResult);
                        timeoutEvent.Set();
                        taskGetResponse.TrySetResult(httpResponse);
                    }
                    catch (WebException webEx)
                    {
                        // Error statuses arrive here with their response attached, and the later
                        // checks dispose it.
                        HttpWebResponse httpResponse = (HttpWebResponse)webEx.Response;
                        exception = webEx;
                        timeoutEvent.Set();
                        taskGetResponse.TrySetResult(httpResponse);
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                        timeoutEvent.Set();
                        taskGetResponse.TrySetResult(null);
                    }

                }, _request);
                isInTime = timeoutEvent.WaitOne(this.SendTimeoutMillSec);        
                // The response phase gets its own full timeout.
                if (isInTime == false) _request.Abort();

               
                try
                {
                    response = await taskGetResponse.Task;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                if (IsAsync == false)
                {
                    if (isInTime == false)
                    {
                        if (response != null) response.Dispose();
                        throw new TimeoutException();
                    }

                    if (taskGetResponse.Task.IsCanceled)
                    {
                        this.RequestOperation = APIResult.SuccessAbort;
                        throw new OperationCanceledException();
                    }
          
                    if (response == null)
                    {
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        throw exception;
                    }

                    if (exception != null)
                    {
                        response.Dispose();
                        throw exception;
                    }


                    // A download body is only available through the stream returned on a 200
                    // status; any other status throws here.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        responseStream = response.GetResponseStream();
                        this.RequestOperation = APIResult.Success;
                    }
                    else
                    {
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
                        throw new Comm.QnException.QNAPIResultFailException();
                    }
                }
                else
                {
                    // Asynchronous order: cancel, missing response, timeout, error.
                    if (taskGetResponse.Task.IsCanceled)
                    {
                        this.RequestOperation = APIResult.SuccessAbort;
                        responseCallback(this, responseStream);
                        return null;
                    }

                    if (response == null)
                    {
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCallback(this, responseStream);
                        return null;
                    }

                    if (isInTime == false)
                    {
                        if (response != null) response.Dispose();
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCallback(this, responseStream);
                        return null;
                    }

                    if (exception != null)
                    {
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
                        responseCallback(this, responseStream);
                        return null;
                    }


                    // On a non-200 status the callback still runs below, receiving null.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        responseStream = response.GetResponseStream();
                        this.RequestOperation = APIResult.Success;

                    }
                    else
                    {
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
                    }


                    responseCallback(this, responseStream);

                    #endregion
                }                
    
                
            }
            else if (requestMethod.ToUpper() == "GET")
            {
                #region [GET Method Handling]

                //BeginGetResponse
                taskGetResponse = new TaskCompletionSource<HttpWebResponse>();
                //Regist requestCancel
                RequestCancel.Token.Register(AsyncCallback =>
                {
                    // Marks the response task canceled when the token fires during the GET.
                    taskGetResponse.TrySetCanceled();
                }, false);
            
                // GET goes straight to the response, ignoring postData.
                _request.BeginGetResponse(asyncResult =>
                {
                    try
                    {
                        HttpWebRequest httpRequest = (HttpWebRequest)asyncResult.AsyncState;
                        HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.EndGetResponse(asyncResult);
                        timeoutEvent.Set();  
                        taskGetResponse.TrySetResult(httpResponse);

                    }
                    catch (WebException webEx)
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)webEx.Response;
                        exception = webEx;
                        timeoutEvent.Set();
                        taskGetResponse.TrySetResult(httpResponse);
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                        timeoutEvent.Set();
                        taskGetResponse.TrySetResult(null);
                    }

            
                }, _request);

                // A single timeout wait covers the whole GET.
                Boolean isInTime = timeoutEvent.WaitOne(this.SendTimeoutMillSec);
                if (isInTime == false) _request.Abort();

                try
                {
                    response = await taskGetResponse.Task;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }


                

                // Synchronous GET: timeout, cancel, missing response, error, then status.
                if (IsAsync == false)
                {
                    if (isInTime == false)
                    {
                        if (response != null) response.Dispose();
                        throw new TimeoutException();
                    }

                    if (taskGetResponse.Task.IsCanceled)
                    {
                        this.RequestOperation = APIResult.SuccessAbort;
                        throw new OperationCanceledException();
                    }

                    if (response == null)
                    {
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        throw exception;
                    }

                    if (exception != null)
                    {
                        response.Dispose();
                        throw exception;
                    }


                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        responseStream = response.GetResponseStream();
                        this.RequestOperation = APIResult.Success;
                    }
                    else
                    {
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
                        throw new Comm.QnException.QNAPIResultFailException();
                    }
                }
                else
                {
					// Asynchronous GET checks the timeout first and disposes any late response.
					if (isInTime == false)
					{
                        if (response != null) response.Dispose();
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCallback(this, responseStream);
                        return null;
					}

                    if (taskGetResponse.Task.IsCanceled)
                    {
                        this.RequestOperation = APIResult.SuccessAbort;
                        responseCallback(this, responseStream);
                        return null;
                    }

					if (response == null)
					{
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCallback(this, responseStream);
                        return null;
					}

					if (exception != null)
					{
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
                        responseCallback(this, responseStream);
                        return null;
					}


					if (response.StatusCode == HttpStatusCode.OK)
					{
                        responseStream = response.GetResponseStream();
                        this.RequestOperation = APIResult.Success;

					}
					else
					{
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
					}
                    // Waits 50 ms before the callback, as the GET path of SendHttpRequestAsync
                    // does.
                    await Task.Delay(50);
                    responseCallback(this, responseStream);
                }

                #endregion
            }
            
                
                

            // Null for unhandled methods, for asynchronous early exits and for asynchronous
            // non-200 responses.
            return responseStream;
        }

        /// <summary>
        /// Uploads requestUploadStream as a multipart/form-data POST in 1 MiB chunks. The body
        /// holds a Filename field, the file part named Filedata and an Upload field. Progress is
        /// reported per chunk, through RequestAsyncResponseCallback in asynchronous mode or
        /// RequestFSSyncProgressBytesCallback in synchronous mode. Early asynchronous failures also
        /// go to RequestAsyncResponseCallback, while the final result goes to responseCallback. The
        /// upload stream is disposed once its bytes are written, and a GET sends nothing and
        /// returns null.
        /// </summary>
        public async Task<Stream> SendHttpRequestForUploadAsync(
            String requestMethod,
            String url,
            Stream requestUploadStream, //request body
            String requestUploadPath,
            ulong requestOffset,
            SendRequestCallBack responseCallback)
        {
            Exception exception = new Exception();
            exception = null;

            //FS Common Response Callback Event
            ResponseCTX responseCTX = new ResponseCTX();

            //GetRequest Task
            TaskCompletionSource<Stream> taskRequestStream = null;
            TaskCompletionSource<HttpWebResponse> taskGetResponse = null;
            HttpWebResponse response = null;
            Stream responseStream = null;




            ManualResetEvent timeoutEvent = new ManualResetEvent(false);
            timeoutEvent.Reset();

            // Checked before cancellation is registered and before any request is created.
            // requestUploadStream must be non-null and support Length. Example: 31457281 bytes is
            // rejected, while 31457280 is accepted.
            if (requestUploadStream.Length > 31457280)
			{
				if (IsAsync == false)
				{
                    throw new Comm.QnException.QNfileSizeExceedLimitException();
				}
				else
				{
                    responseCTX.lResult = APIResult.FailureFileSizeExceedLimit;
                    responseCTX.eAPIType = APIType.UploadFile;
                    responseCTX.nProgress = 0;
                    // Asynchronous rejection reports FailureFileSizeExceedLimit with progress 0
                    // and leaves RequestOperation unchanged.
                    RequestAsyncResponseCallback(responseCTX);
                    return null;
				}

			}


            //GetRequest Cancelation
            RequestCancel.Token.Register(AsyncCallback =>
            {
                
                // Same captured-variable cancellation as the other send methods; setting the event
                // releases whichever wait is pending.
                if (taskRequestStream != null) taskRequestStream.TrySetCanceled();
                if (taskGetResponse != null) taskGetResponse.TrySetCanceled();
                timeoutEvent.Set();

            }, false);

            _request = HttpWebRequest.CreateHttp(url);
			
            _request.Method = requestMethod.ToUpper();



			// Only POST builds and sends a request. The GET branch below does nothing and leaves
			// the upload stream open.
			if (requestMethod.ToUpper() == "POST")            
            {
                #region [POST Method Handling]

                // Form fields written around the file part: Filename, holding requestUploadPath,
                // comes before it, and Upload comes after it.
                Dictionary<string, string> paramsNode = new Dictionary<string, string>();
                Dictionary<string, string> filesNode = new Dictionary<string, string>();
                paramsNode.Add("Filename", requestUploadPath);
                filesNode.Add("Upload", "Submit Query");

				// Request Head Flag 
				string boundary = "--------------" + DateTime.Now.Ticks.ToString("x") + "--------------";
				// Each part begins with CRLF, "--", the boundary and CRLF. The boundary is the
				// current tick count in hex, wrapped in runs of dashes.
				byte[] boundarybytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");                

                // The boundary declared in the header must match the one written between the
                // parts.
                _request.ContentType = "multipart/form-data; boundary=" + boundary;
                _request.UseDefaultCredentials = true;


                //BeginGetRequestStream
                taskRequestStream = new TaskCompletionSource<Stream>();
                _request.BeginGetRequestStream(asyncResult =>
                {
                    try
                    {
                        HttpWebRequest httpRequest = (HttpWebRequest)asyncResult.AsyncState;
                        Stream stream = httpRequest.EndGetRequestStream(asyncResult);
                        timeoutEvent.Set();
                        taskRequestStream.TrySetResult(stream);
                    }
                    catch (WebException webEx)
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)webEx.Response;
                        exception = webEx;
                        timeoutEvent.Set();
                        taskRequestStream.TrySetResult(null);
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                        timeoutEvent.Set();
                        taskRequestStream.TrySetResult(null);
                    }
                    
    
                }, _request);
                // Blocks the thread for up to SendTimeoutMillSec while the connection opens; Abort
                // on a timeout lets the callback complete the task.
                Boolean isInTime = timeoutEvent.WaitOne(this.SendTimeoutMillSec);
                if (isInTime == false) _request.Abort();
                Stream requestStream = null;
    
                try
                {
                    requestStream = await taskRequestStream.Task;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }




                // Unlike the plain POST, this synchronous branch sets FailureNetworkTimeout before
                // throwing TimeoutException, and a missing stream sets Failure.
                if (IsAsync == false)
                {
                    if (isInTime == false)
					{
						this.RequestOperation = APIResult.FailureNetworkTimeout;
						throw new TimeoutException();
					}

                    if (taskRequestStream.Task.IsCanceled)
					{
                        this.RequestOperation = APIResult.SuccessAbort;
						throw new OperationCanceledException();
					}

                    if (requestStream == null)
                    {
                        this.RequestOperation = APIResult.Failure;
						throw exception;
                    }
                    
                    if (exception != null) throw exception;


                }
                else
                {
                    // Asynchronous early failures here go to RequestAsyncResponseCallback with
                    // progress 0, not to responseCallback.
                    if (isInTime == false)
                    {
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCTX.lResult = APIResult.FailureNetworkTimeout;
                        responseCTX.eAPIType = APIType.UploadFile;
                        responseCTX.nProgress = 0;
                        RequestAsyncResponseCallback(responseCTX);
                        return null;
                    }

                    if (taskRequestStream.Task.IsCanceled)
                    {
                        this.RequestOperation = APIResult.SuccessAbort;
                        responseCTX.lResult = APIResult.SuccessAbort;
                        responseCTX.eAPIType = APIType.UploadFile;
                        responseCTX.nProgress = 0;
                        RequestAsyncResponseCallback(responseCTX);
                        return null;
                    }

                    if (requestStream == null)
                    {
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCTX.lResult = APIResult.Failure;
                        responseCTX.eAPIType = APIType.UploadFile;
                        responseCTX.nProgress = 0;
                        RequestAsyncResponseCallback(responseCTX);
                        return null;
                    }
                    
					if (exception != null) 
					{
                        this.RequestOperation = APIResult.Failure;
                        responseCTX.lResult = APIResult.Failure;
                        responseCTX.eAPIType = APIType.UploadFile;
                        responseCTX.nProgress = 0;
                        RequestAsyncResponseCallback(responseCTX);
                        return null;                        
					} 
                }
                

                // File Body edition
                string paramsTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n";

                // Writes one part for each field. Example: the path "a.txt" gives a boundary line,
                // then Content-Disposition: form-data; name="Filename", a blank line, "a.txt" and
                // CRLF.
                foreach (string param in paramsNode.Keys)
                {
                    //Write Boundary
					requestStream.Write(boundarybytes, 0, boundarybytes.Length);

					string paramString = string.Format(paramsTemplate, param, paramsNode[param]);
                    byte[] paramBytes = Encoding.UTF8.GetBytes(paramString);
                    requestStream.Write(paramBytes, 0, paramBytes.Length);
                }

                //Multipart Files handle
                requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                string fileFormdataTmp = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                string fileFieldName = "Filedata";
                string fileContentType = "application/octet-stream";
                // The file part header names the field Filedata, uses requestUploadPath as the
                // filename and application/octet-stream as the type, and ends with a blank line;
                // the raw bytes follow it.
                string header = string.Format(fileFormdataTmp, fileFieldName, requestUploadPath, fileContentType);
                byte[] headerbytes = Encoding.UTF8.GetBytes(header);
                requestStream.Write(headerbytes, 0, headerbytes.Length);                

                long bytesSent = 0;
                int bytesRead = 0;
                // Progress counting starts at requestOffset rather than at 0.
                bytesSent += (int)requestOffset;


                //sending source in http body
                byte[] buffer = new byte[1024 * 1024];
                if (requestUploadStream == null)
                {
                    this.RequestOperation = APIResult.Failure;
                }

                // The read happens before the cancellation test, so after a cancel one more chunk
                // may be read but is not written. The loop also ends when ReadAsync returns 0. An
                // empty stream never enters the body, so the division by Length below never sees
                // 0.
                while (requestUploadStream != null && (bytesRead = await requestUploadStream.ReadAsync(buffer, 0, buffer.Length)) > 0 && !this.RequestCancel.IsCancellationRequested)
                {
                    // Throws OperationCanceledException out of the method if cancellation lands
                    // between the loop test and this line.
                    this.RequestCancel.Token.ThrowIfCancellationRequested();
					requestStream.Write(buffer, 0, bytesRead);
					bytesSent += bytesRead;

					if (IsAsync == true)
					{
						// Example: with offset 0 and Length 2000000, the first 1048576-byte chunk
						// gives 104857600 / 2000000 = 52 percent. The last chunk brings bytesSent
						// to 2000000, which is 100 percent and so is not reported.
						int iProgressPercent = (int)((bytesSent * 100) / requestUploadStream.Length);
						// 100 percent is not sent as in-progress; completion is signalled only by
						// the final response handling.
						if (iProgressPercent != 100)
						{
							responseCTX.lResult = APIResult.SuccessInprogress;
							responseCTX.eAPIType = APIType.UploadFile;
							responseCTX.nProgress = iProgressPercent;
							responseCTX.lTotalBytesTransferred = bytesSent;
							RequestAsyncResponseCallback(responseCTX);
							// Each report adds a 50 ms pause before the next read, for example
							// about 1 second in total over 20 chunks.
							await Task.Delay(50);
						}

					}
					else
					{
                        // In synchronous mode, the callback gets the cumulative byte count, not
                        // the percentage. The percentage only decides whether to skip the report
                        // for the final chunk.
                        if (RequestFSSyncProgressBytesCallback != null)
                        {
                            int iProgressPercent = (int)((bytesSent * 100) / requestUploadStream.Length);
                            if (iProgressPercent != 100)
                            {
                                RequestFSSyncProgressBytesCallback(this, bytesSent);
                                await Task.Delay(50);
                            }

                        }
                    }


				}

                // The caller's stream is disposed here, so it cannot be reused after a call that
                // reaches this point.
                if (requestUploadStream != null)
                {
                    requestUploadStream.Dispose();
                }

                // Ends the file data before the next boundary.
                byte[] crlf = Encoding.UTF8.GetBytes("\r\n");
                requestStream.Write(crlf, 0, crlf.Length);

                //multiple files edition
                foreach (string file in filesNode.Keys)
                {
					//Write Boundary
					requestStream.Write(boundarybytes, 0, boundarybytes.Length);

					// After the file part, Upload is written with the value Submit Query, using
					// the same field template.
					string paramString = string.Format(paramsTemplate, file, filesNode[file]);
                    byte[] paramBytes = Encoding.UTF8.GetBytes(paramString);
                    requestStream.Write(paramBytes, 0, paramBytes.Length);
                }

                //Write the closing boundary
                byte[] boundarybytesTail = Encoding.UTF8.GetBytes("--" + boundary + "--");
                // The closing boundary ends with "--" and has no trailing CRLF.
                requestStream.Write(boundarybytesTail, 0, boundarybytesTail.Length);



                // Disposing the request stream finishes the body before the response is requested.
                requestStream.Dispose();

				//BeginGetResponse
				taskGetResponse = new TaskCompletionSource<HttpWebResponse>();
				// A cancel during the copy marks the response task as canceled before anything
				// more is sent.
				if (this.RequestCancel.IsCancellationRequested) taskGetResponse.TrySetCanceled();
				if (!taskGetResponse.Task.IsCanceled) timeoutEvent.Reset();
				// This if covers only the BeginGetResponse call. After a cancel, the event is
				// still set by the cancellation registration, so the wait below returns at once.
				// The await then throws into exception, and the IsCanceled checks report
				// SuccessAbort.
				if (!taskGetResponse.Task.IsCanceled) //a cancelled upload is not sent
				_request.BeginGetResponse(asyncResult =>
				{
					try
					{
						HttpWebRequest httpRequest = (HttpWebRequest)asyncResult.AsyncState;
						HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.EndGetResponse(asyncResult);
						timeoutEvent.Set();
						taskGetResponse.TrySetResult(httpResponse);
					}
					catch (WebException webEx)
					{
						HttpWebResponse httpResponse = (HttpWebResponse)webEx.Response;
						exception = webEx;
						timeoutEvent.Set();
						taskGetResponse.TrySetResult(httpResponse);
					}
					catch (Exception ex)
					{
						exception = ex;
						timeoutEvent.Set();
						taskGetResponse.TrySetResult(null);
					}

				}, _request);
				// Waits for the response with a fresh full timeout.
				isInTime = timeoutEvent.WaitOne(this.SendTimeoutMillSec);        
				if (isInTime == false) _request.Abort();


				try
				{
					response = await taskGetResponse.Task;
				}
				catch (Exception ex)
				{
					exception = ex;
				}

				// Here cancellation is checked before the timeout, unlike the synchronous branches
				// of the other send methods.
				if (IsAsync == false)
				{
                    if (taskGetResponse.Task.IsCanceled)
                    {
                        this.RequestOperation = APIResult.SuccessAbort;
                        throw new OperationCanceledException();
                    }

                    if (isInTime == false)
                    {
                        if (response != null) response.Dispose();
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        throw new TimeoutException();
                    }

       
					if (response == null)
					{
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
						throw exception;
					}

					if (exception != null)
					{
						response.Dispose();
						throw exception;
					}


					if (response.StatusCode == HttpStatusCode.OK)
					{
						responseStream = response.GetResponseStream();
                        this.RequestOperation = APIResult.Success;                       
					}
					else
					{
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
						throw new Comm.QnException.QNAPIResultFailException();
					}
				}
				else
				{
                    // Asynchronous order: cancel, missing response, timeout, error. Each is
                    // reported as a ResponseCTX with progress 0.
                    if (taskGetResponse.Task.IsCanceled)
                    {
                        this.RequestOperation = APIResult.SuccessAbort;
                        responseCTX.lResult = APIResult.SuccessAbort;
                        responseCTX.eAPIType = APIType.UploadFile;
                        responseCTX.nProgress = 0;
                        RequestAsyncResponseCallback(responseCTX);
                        return null;
                    }

					if (response == null)
					{
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCTX.lResult = APIResult.FailureNetworkTimeout;
                        responseCTX.eAPIType = APIType.UploadFile;
                        responseCTX.nProgress = 0;
                        RequestAsyncResponseCallback(responseCTX);
                        return null;
					}

					if (isInTime == false)
					{
                        if (response != null) response.Dispose();
                        this.RequestOperation = APIResult.FailureNetworkTimeout;
                        responseCTX.lResult = APIResult.FailureNetworkTimeout;
                        responseCTX.eAPIType = APIType.UploadFile;
                        responseCTX.nProgress = 0;
                        RequestAsyncResponseCallback(responseCTX);
                        return null;
					}

					if (exception != null)
					{
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
                        responseCTX.lResult = APIResult.Failure;
                        responseCTX.eAPIType = APIType.UploadFile;
                        responseCTX.nProgress = 0;
                        RequestAsyncResponseCallback(responseCTX);
                        return null;
					}


					if (response.StatusCode == HttpStatusCode.OK)
					{
						responseStream = response.GetResponseStream();
                        this.RequestOperation = APIResult.Success;

					}
					else
					{
                        response.Dispose();
                        this.RequestOperation = APIResult.Failure;
					}


					// The final outcome, whether success or a non-200 failure, goes to
					// responseCallback, not to RequestAsyncResponseCallback.
					responseCallback(this, responseStream);
				}	

                #endregion
            }
            else if (requestMethod.ToUpper() == "GET")
            {
                #region [nothing handling]
                //do nothing

                #endregion
            }

           

            // Null for the GET form and for a non-200 status in asynchronous mode.
            return responseStream;
        }

 
        #endregion

        /// <summary>
        /// The session ids of the servers this client is logged in to, by CommonFunction.ServerUniqueID
        /// </summary>
        public ConcurrentDictionary<string, string> SID { get { return _sid; } }
        /// <summary>
        /// Static, so every HttpSocketComponent instance reads and writes the same map;
        /// ConcurrentDictionary keeps updates from different threads consistent.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _sid = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Logs the request's user in to File Station again and returns the NAS's answer, empty when it can't be reached
        /// </summary>
        public async Task<string> CheckLoginStatus(QtsHttp.FileStation.Request.FSRequest request, string strFunctionName)
        {
            // Uses the overload without a callback. In synchronous mode, errors throw out of this
            // method. A null stream comes back only in asynchronous mode: on timeout,
            // cancellation, error or a non-200 status.
            Stream response = await SendHttpRequestAsync("POST", request.LoginStatusUrl(), request.LoginStatusData());
            if (response == null)
                return string.Empty;
            // Disposing the reader also disposes the response stream it reads.
            using (StreamReader reader = new StreamReader(response, Encoding.UTF8))
            {
                return await reader.ReadToEndAsync();
            }
        }

        /// <summary>
        /// The request forms without a callback: the caller reads the response from the returned stream.
        /// </summary>
        public Task<Stream> SendHttpRequestAsync(String requestMethod, String url, String postData = "")
        {
            // delegate { } leaves out the parameter list, so it converts to SendRequestCallBack
            // and ignores both arguments. Since postData defaults to "", a POST made through this
            // overload sends an empty body.
            return SendHttpRequestAsync(requestMethod, url, postData, delegate { });
        }

        public Task<Stream> SendHttpRequestForUploadAsync(String requestMethod, String url, Stream requestUploadStream, String requestUploadPath, ulong requestOffset)
        {
            // Passes a callback that does nothing. Asynchronous progress and early failures still
            // go to RequestAsyncResponseCallback.
            return SendHttpRequestForUploadAsync(requestMethod, url, requestUploadStream, requestUploadPath, requestOffset, delegate { });
        }

        /// <summary>
        /// Download with the request body as bytes; the accepted content types are not sent (only Content-Type is).
        /// </summary>
        public Task<Stream> SendHttpRequestForDownloadAsync(String requestMethod, String url, byte[] postData, String acceptTypes, SendRequestCallBack responseCallback)
        {
            // The bytes are decoded to a string here and encoded again as UTF-8 by the POST path.
            // A null array throws ArgumentNullException.
            return SendHttpRequestForDownloadAsync(requestMethod, url, Encoding.UTF8.GetString(postData), responseCallback);
        }
    }

    /// <summary>
    /// Base64 data sent as the body of a request
    /// </summary>
    public class SendBase64Data
    {
        /// <summary>
        /// Appended to postData unchanged, with no encoding step in between.
        /// </summary>
        public string Base64Data;

        /// <summary>
        /// Explicit cast from string. A null string still gives an instance, and its null
        /// Base64Data adds nothing when concatenated.
        /// </summary>
        public static explicit operator SendBase64Data(string base64Data)
        {
            return new SendBase64Data { Base64Data = base64Data };
        }
    }

    /// <summary>
    /// Adds a Base64 overload of SendHttpRequestAsync without changing HttpSocketComponent.
    /// </summary>
    public static class SendBase64DataExtension
    {
        public static Task<Stream> SendHttpRequestAsync(this HttpSocketComponent socket, String requestMethod, String url, String postData, SendBase64Data base64Data)
        {
            // Example: postData "k=" with Base64Data "abc" sends "k=abc", while a null base64Data
            // object adds nothing. A null literal passed as the fourth argument binds to the
            // instance overload that takes SendRequestCallBack, because instance methods are
            // chosen before extension methods.
            return socket.SendHttpRequestAsync(requestMethod, url, postData + (base64Data == null ? "" : base64Data.Base64Data));
        }
    }
}
