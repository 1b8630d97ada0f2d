/*
 * Runs each HTTPS operation on a worker thread. Each worker object holds a request, a client or
 * callback, and sometimes a user object; its ex method does the work, reports through the
 * callback, then removes the current thread from the client's thread list unless the thread is
 * being aborted. The three response workers call TryDispatch on the client. They hand the caller
 * the body bytes, a decoded string or the response itself, report INVALID_PARAM for a null
 * response and UNKNOWN_ERROR for any exception. The stream workers split a streamed request into
 * three steps: letting user code fill the request, running the transfer command, and reading
 * headers with redirect handling. HttpsException carries the response that went with an error.
 */
using System;
using System.Text;
using Org.Mentalis.Security.Certificates;
using Crestron.SimplSharp.Ssh.Common;
using Crestron.SimplSharp;




using System.Threading;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.CrestronSockets;



namespace Crestron.SimplSharp.Net.Https
{
	/// <summary>
	/// Sends one request and hands the response body as bytes to a callback; the constructor used
	/// decides whether the plain or the Ex callback, which also receives the user object, is
	/// called.
	/// </summary>
	internal class AsyncResponseToBytes
	{
		HTTPSClientBytesCallback m_ClientBytesCallbackFunction;

		HTTPSClientBytesCallbackEx m_ClientBytesCallbackFunctionEx;

		HttpsClient m_Client;

		HttpsClientRequest m_Request;
		bool m_bUserObjectIncluded;
		object m_UserObject;

		/// <summary>
		/// Set to null by both constructors and replaced only when a response arrives, so the
		/// callback receives null whenever the error is not COMPLETED.
		/// </summary>
		byte[] m_ClientBytesObject;

		/// <summary>
		/// Clears ProcessBusy before the user callback runs, so the client already reads as idle
		/// inside the callback. m_bUserObjectIncluded picks the delegate; only the one stored by
		/// the matching initializer is set.
		/// </summary>
		private void CallbackFunction (HTTPS_CALLBACK_ERROR error)
		{
			m_Client.ProcessBusy = false;

			if (m_bUserObjectIncluded)
			{
				m_ClientBytesCallbackFunctionEx (m_ClientBytesObject, error, m_UserObject);
			}
			else
			{
				m_ClientBytesCallbackFunction (m_ClientBytesObject, error);
			}
		}

		private void InitializeAsyncToBytes(
			HTTPSClientBytesCallback callbackFunction, 
			byte [] callbackObject, 
			HttpsClient client, 
			HttpsClientRequest aRequest)
		{
			m_ClientBytesCallbackFunction = callbackFunction;
			m_ClientBytesObject = callbackObject;
			m_Client = client;
			m_Request = aRequest;
			m_bUserObjectIncluded = false;
		}

		private void InitializeAsyncToBytes(
			HTTPSClientBytesCallbackEx callbackFunction, 
			byte [] callbackObject, 
			HttpsClient client, 
			HttpsClientRequest aRequest,
			object paramUserObject)
		{
			m_ClientBytesCallbackFunctionEx = callbackFunction;
			m_ClientBytesObject = callbackObject;
			m_Client = client;
			m_Request = aRequest;
			m_UserObject = paramUserObject;
			m_bUserObjectIncluded = true;
		}

		public AsyncResponseToBytes(
			HttpsClientRequest aRequest,
			HttpsClient client, 
			HTTPSClientBytesCallback callbackFunction
			)
		{
			InitializeAsyncToBytes (callbackFunction, null, client, aRequest);
		}

		public AsyncResponseToBytes(
			HttpsClientRequest aRequest,
			HttpsClient client, 
			HTTPSClientBytesCallbackEx callbackFunction,
			object paramUserObject)
		{
			InitializeAsyncToBytes (callbackFunction, null, client, aRequest, paramUserObject);
		}


		/// <summary>
		/// Worker thread entry point. ProcessBusy is raised here and lowered in CallbackFunction,
		/// and the callback is invoked exactly once whether dispatch succeeds, returns null or
		/// throws.
		/// </summary>
		public void ex ()
		{
			HTTPS_CALLBACK_ERROR error = HTTPS_CALLBACK_ERROR.COMPLETED;
			HttpsClientResponse lResponse;
			try 
			{
				m_Client.ProcessBusy = true;
				if (m_Client.Verbose)
				{
					ErrorLog.Info ("AsyncBytesDispatch: sending \r\n");
				}

				// Blocks until the response arrives; any exception it throws is caught below and
				// turned into UNKNOWN_ERROR.
				lResponse = m_Client.TryDispatch (m_Request);

				if (m_Client.Verbose)
				{
					ErrorLog.Info ("AsyncBytesDispatch: receiving \r\n");
				}
		


				if (m_Client.Verbose)
				{
					ErrorLog.Info ("AsyncBytesDispatch: parse headers \r\n");
				}

				// A null response is reported as INVALID_PARAM with null bytes rather than as an
				// exception.
				if (lResponse == null)
				{
					error = HTTPS_CALLBACK_ERROR.INVALID_PARAM;
				}
				else
				{
					m_ClientBytesObject = lResponse.ContentBytes;
				}

			}
			catch (Exception e) 
			{
				if (m_Client.Verbose)
				{
					ErrorLog.Error ("AsyncBytesDispatch(String): " + e.ToString () + "\r\n");
				}

				error = HTTPS_CALLBACK_ERROR.UNKNOWN_ERROR;
			}
            // A ThreadAbortException is re-raised by the runtime after its catch block, so the
            // finally still runs; isAbort keeps an aborted thread from calling RemoveThread.
            bool isAbort = false;
            try
            {
                try
                {
                    CallbackFunction(error);
                }
                catch (ThreadAbortException)
                {
                    isAbort = true;
                }
                catch (Exception e)
                {
                    // Exceptions from user callbacks are always logged, not only in verbose mode,
                    // and are swallowed so the cleanup in finally still happens.
                    ErrorLog.Error("HTTPSClient AsyncBytesDispatch exception in callback: {0}", e.ToString());
                }
            }
            finally
            {
                if (!isAbort)
                {
                    m_Client.RemoveThread(Thread.CurrentThread);
                }
                if (m_Client.Verbose)
                {
                    ErrorLog.Info("AsyncBytesDispatch: Exit \r\n");
                }
            }
		}
	}


	/// <summary>
	/// Same flow as the bytes worker, but the body is decoded into a string with an encoding taken
	/// from the constructor or, when that is null, from the response's Content-Type charset.
	/// </summary>
	internal class AsyncResponseToString
	{

		HTTPSClientStringCallback m_ClientStringCallbackFunction;

		HTTPSClientStringCallbackEx m_ClientStringCallbackFunctionEx;

		HttpsClient m_Client;

		HttpsClientRequest m_Request;

		string m_ClientStringObject;

		/// <summary>
		/// Null means the encoding is chosen from the response header in ex.
		/// </summary>
		Encoding m_aEncoding;

		object m_UserObject;
		bool m_bUserObjectIncluded; 

		private void CallbackFunction (HTTPS_CALLBACK_ERROR error)
		{
			m_Client.ProcessBusy = false;

			if (m_bUserObjectIncluded)
			{
				m_ClientStringCallbackFunctionEx (m_ClientStringObject, error, m_UserObject);
			}
			else
			{
				m_ClientStringCallbackFunction (m_ClientStringObject, error);
			}
		}

		private void InitializeAsyncToString(
			HTTPSClientStringCallback callbackFunction, 
			string callbackObject, 
			HttpsClient client, 
			HttpsClientRequest aRequest,
			Encoding aEncoding)
		{
			m_ClientStringCallbackFunction = callbackFunction;
			m_ClientStringObject = callbackObject;
			m_Client = client;
			m_Request = aRequest;
			m_aEncoding = aEncoding;
			m_UserObject = null;
			m_bUserObjectIncluded = false;
		}

		private void InitializeAsyncToString(
			HTTPSClientStringCallbackEx callbackFunction, 
			string callbackObject, 
			HttpsClient client, 
			HttpsClientRequest aRequest,
			Encoding aEncoding,
			object paramUserObject)
		{
			m_ClientStringCallbackFunctionEx = callbackFunction;
			m_ClientStringObject = callbackObject;
			m_Client = client;
			m_Request = aRequest;
			m_aEncoding = aEncoding;
			m_UserObject = paramUserObject;
			m_bUserObjectIncluded = true;
		}

		public AsyncResponseToString(
			HttpsClientRequest aRequest,
			HttpsClient client, 
			Encoding aEncoding,
			HTTPSClientStringCallback callbackFunction)
		{
			InitializeAsyncToString (callbackFunction, null, client, aRequest, aEncoding);
		}

		public AsyncResponseToString(
			HttpsClientRequest aRequest, 
			HttpsClient client, 
			Encoding aEncoding,
			HTTPSClientStringCallbackEx callbackFunction,
			object paramUserObject)
		{
			InitializeAsyncToString (callbackFunction, null, client, aRequest, aEncoding, paramUserObject);
		}

		public void ex ()
		{
			HTTPS_CALLBACK_ERROR error = HTTPS_CALLBACK_ERROR.COMPLETED;
			HttpsClientResponse lResponse;
			try 
			{
				m_Client.ProcessBusy = true;
				if (m_Client.Verbose)
				{
					ErrorLog.Info ("AsyncStringDispatch: sending \r\n");
				}


				lResponse = m_Client.TryDispatch (m_Request);

				if (m_Client.Verbose)
				{
					ErrorLog.Info ("AsyncStringDispatch: receiving \r\n");
				}



				if (m_Client.Verbose)
				{
					ErrorLog.Info ("AsyncStringDispatch: parse headers \r\n");
				}

				if (lResponse == null)
				{
					error = HTTPS_CALLBACK_ERROR.INVALID_PARAM;
				}
				else
				{
					// Example: Content-Type "text/html; charset=utf-8" puts "charset=" at index
					// 11, so idx becomes 19. No later ';' exists, so next is the length 24, the
					// value is "utf-8" and UTF8 is chosen.
					if (m_aEncoding == null)
					{
						// The search is case-sensitive, so a header spelling it "Charset=" falls
						// through to the ASCII branch.
						string sCharSet = "charset=";
						string sContentType = lResponse.Header.ContentType;
						int idx = 0;
						if (sContentType == null)
						{
							// With no Content-Type header at all the body is decoded as ASCII.
							lResponse.Encoding = Encoding.ASCII;
						}
						else if ((idx = sContentType.IndexOf (sCharSet)) != -1)
						{
							idx += sCharSet.Length;

							// A following parameter ends the value at its ';', e.g. "utf-8;
							// foo=bar" yields "utf-8".
							int next = sContentType.IndexOf (";", idx);
							if (-1 == next) 
							{
								next = sContentType.Length;
							}

							// Trim removes only white space, so a quoted value such as "\"utf-8\""
							// matches none of the names below.
							string sCharSetValue = sContentType.Substring (idx, next - idx).Trim ();

							// This test stands apart from the chain below; after UTF7 is set, that
							// chain matches nothing and UTF7 stays. A charset outside these four
							// names leaves lResponse.Encoding as it already was.
							if (sCharSetValue.ToLower ().Equals ("utf-7"))
							{


								lResponse.Encoding = Encoding.UTF7;

							}

							if (sCharSetValue.ToLower ().Equals ("utf-8"))
							{


								lResponse.Encoding = Encoding.UTF8;

							}
							else if (sCharSetValue.ToLower ().Equals ("unicode"))
							{

								lResponse.Encoding = Encoding.Unicode;


							}
							else if (sCharSetValue.ToLower ().Equals ("unicodefffe"))
							{

								lResponse.Encoding = Encoding.BigEndianUnicode;

							}



						}
						else
						{
							lResponse.Encoding = Encoding.ASCII;

						}

					}
					else
					{


						// A caller-supplied encoding overrides whatever the header declares.
						lResponse.Encoding = m_aEncoding;

					}

					// The encoding is set before ContentString is read.
					m_ClientStringObject = lResponse.ContentString;
				}
			}
			catch (Exception e) 
			{
				if (m_Client.Verbose)
				{
					ErrorLog.Error ("AsyncStringDispatch(String): " + e.ToString () + "\r\n");
				}

				error = HTTPS_CALLBACK_ERROR.UNKNOWN_ERROR;
			}

			// Here the callback try and the cleanup finally form a single statement, with the same
			// abort handling as the bytes worker.
			bool isAbort = false;
			try
			{

				CallbackFunction(error);
			} 
			catch (ThreadAbortException) {
				isAbort = true;

			}
			catch (Exception e) 
			{
				ErrorLog.Error("HTTPSClient AsyncStringDispatch exception in callback: {0}", e.ToString());
			}
			finally 
			{
				if (!isAbort)
				{
					m_Client.RemoveThread (Thread.CurrentThread);
				}
				if (m_Client.Verbose)
				{
					ErrorLog.Info ("AsyncStringDispatch: Exit \r\n");
				}
			}
		}
	}


	/// <summary>
	/// Sends one request and hands the whole HttpsClientResponse object to the callback.
	/// </summary>
	internal class AsyncDispatch
	{
		HTTPSClientResponseCallback m_ClientResponseCallbackFunction;

		HTTPSClientResponseCallbackEx m_ClientResponseCallbackFunctionEx;
		HttpsClient m_Client;

		HttpsClientRequest m_Request;

		bool m_bUserObjectIncluded;
		object m_UserObject;

		/// <summary>
		/// Null from the constructors; set from the dispatch result in ex.
		/// </summary>
		HttpsClientResponse m_ClientResponseObject;

		private void CallbackFunction (HTTPS_CALLBACK_ERROR error)
		{
			m_Client.ProcessBusy = false;
			if (m_bUserObjectIncluded)
			{
				m_ClientResponseCallbackFunctionEx (m_ClientResponseObject, error, m_UserObject);
			}
			else
			{
				m_ClientResponseCallbackFunction (m_ClientResponseObject, error);
			}
		}

		private void InitializeAsyncDispatch(
			HTTPSClientResponseCallback callbackFunction, 
			HttpsClientResponse callbackObject, 
			HttpsClient client, 
			HttpsClientRequest aRequest)
		{
			m_ClientResponseCallbackFunction = callbackFunction;
			m_ClientResponseObject = callbackObject;
			m_Client = client;
			m_Request = aRequest;
			m_UserObject = null;
			m_bUserObjectIncluded = false;
		}

		private void InitializeAsyncDispatch(
			HTTPSClientResponseCallbackEx callbackFunction, 
			HttpsClientResponse callbackObject, 
			HttpsClient client, 
			HttpsClientRequest aRequest,
			object paramUserObject)
		{
			m_ClientResponseCallbackFunctionEx = callbackFunction;
			m_ClientResponseObject = callbackObject;
			m_Client = client;
			m_Request = aRequest;
			m_UserObject = paramUserObject;
			m_bUserObjectIncluded = true;
		}

		public AsyncDispatch(
			HttpsClientRequest aRequest,
			HttpsClient client, 
			HTTPSClientResponseCallback callbackFunction)
		{
			InitializeAsyncDispatch (callbackFunction,  null ,client, aRequest);
		}

		public AsyncDispatch(
			HttpsClientRequest aRequest,	
			HttpsClient client, 
			HTTPSClientResponseCallbackEx callbackFunction,
			object paramUserObject)
		{
			InitializeAsyncDispatch (callbackFunction,  null, client, aRequest, paramUserObject);
		}

		public void ex ()
		{


			HTTPS_CALLBACK_ERROR error = HTTPS_CALLBACK_ERROR.COMPLETED;
			HttpsClientResponse lResponse;
			try 
			{
				m_Client.ProcessBusy = true;
				if (m_Client.Verbose)
				{
					ErrorLog.Info ("AsyncDispatch: sending \r\n");
				}

				lResponse = m_Client.TryDispatch (m_Request);

				if (m_Client.Verbose)
				{
					ErrorLog.Info ("AsyncDispatch: receiving \r\n");
				}

				// Stored before the null check, so on INVALID_PARAM the callback receives null as
				// the response.
				m_ClientResponseObject = lResponse;
				if (lResponse == null)
				{

					error = HTTPS_CALLBACK_ERROR.INVALID_PARAM;

				}
				else
				{
				
					// Links the response back to the client that produced it.
					lResponse.ThisClient = m_Client;
				}
			}
			catch (Exception e) 
			{
				if (m_Client.Verbose)
				{
					ErrorLog.Error ("Dispatch: " + e.ToString () + "\r\n");
				}


				error = HTTPS_CALLBACK_ERROR.UNKNOWN_ERROR;
			}

            bool isAbort = false;
            try
            {
                CallbackFunction(error);
            }
            catch (ThreadAbortException)
            {
                isAbort = true;
            }
            catch (Exception e)
            {
                ErrorLog.Error("HTTPSClient AsyncDispatch exception in callback: {0}", e.ToString());
            }
            finally
            {
                // RemoveThread is wrapped in an empty catch, so a failure there neither escapes
                // the thread nor skips the exit log.
                try
                {
                    if (!isAbort)
                    {
                        m_Client.RemoveThread(Thread.CurrentThread);
                    }
                }
                catch 
                {}
                if (m_Client.Verbose)
                {
                    ErrorLog.Info("AsyncDispatch: Exit \r\n");
                }
            }
		}
	}
	
	
	/// <summary>
	/// Gives user code the request to fill; the callback always receives COMPLETED, and nothing is
	/// sent from here.
	/// </summary>
	internal class AsyncRequestStream
	{

		HttpsStreamRequestCallbackEx m_Callback;

		HttpsClientRequest m_Request;

		object m_user;


		internal AsyncRequestStream (
			HttpsClientRequest aRequest, 
			HttpsStreamRequestCallbackEx callback,
			object user)
		{
			m_Callback = callback;
			m_Request = aRequest;
			m_user = user;

		}


		public void ex ()
		{
			HTTPS_CALLBACK_ERROR error = HTTPS_CALLBACK_ERROR.COMPLETED;
            bool isAbort = false;
            try
            {
                m_Callback(m_Request, error, m_user);
            }
            catch (ThreadAbortException)
            {
                isAbort = true;
            }
            catch (Exception e)
            {
                ErrorLog.Error("HTTPSClient AsyncRequestStreamHttps exception in callback: {0}", e.ToString());
            }
            finally
            {
                if (!isAbort)
                {
                    // The client is reached through the request's ThisClient, since this worker
                    // stores no client of its own.
                    m_Request.ThisClient.RemoveThread(Thread.CurrentThread);
                }
            }

		}
	}


	/// <summary>
	/// Runs the transfer command that matches the request's type on the client's transfer client;
	/// it has no callback of its own.
	/// </summary>
	internal class AsyncExecuteStream
	{

		HttpsClient m_Client;

		HttpsClientRequest m_Request;


		internal AsyncExecuteStream (
			HttpsClientRequest aRequest, 
			HttpsClient client)
		{

			m_Client = client;
			m_Request = aRequest;

		}
		public void ex ()
		{
			// -100 is what the error log shows when the transfer client is null, because DoCommand
			// was never called; e.g. "Error: -100 DoCommand (GET)".
			int res=-100;
			if (m_Request.ThisClient.Verbose)
			{
				ErrorLog.Info ("AsyncExecuteStream: DoCommand \r\n");
			}


			bool isAbort = false;
			try {

				// A missing transfer client or a non-zero DoCommand result marks the request
				// completed. PUT, DELETE and PATCH also set AsyncState to Complete, while POST and
				// GET set only IsCompleted. Any other request type does nothing.
				if (m_Request.RequestType == RequestType.Post)
				{
					if (m_Client.client == null || ((res = m_Client.client.DoCommand (CrestronFileTransferClient.FTCCmdRequest.POST)) != 0))
					{
						m_Request.IsCompleted = true;
						if (m_Request.ThisClient.Verbose)
						{
							ErrorLog.Info (string.Format ("Error: {0} DoCommand (POST)\r\n", res));
						}
					}
				}
				else if (m_Request.RequestType == RequestType.Get)
				{
					if (m_Client.client == null || ((res = m_Client.client.DoCommand (CrestronFileTransferClient.FTCCmdRequest.GET)) != 0))
					{
						m_Request.IsCompleted = true;
						if (m_Request.ThisClient.Verbose)
						{
							ErrorLog.Info (string.Format ("Error: {0} DoCommand (GET)\r\n", res));
						}
					}
				}
				else if (m_Request.RequestType == RequestType.Put)
				{
					if (m_Client.client == null || ((res = m_Client.client.DoCommand (CrestronFileTransferClient.FTCCmdRequest.PUT)) != 0))
					{
						m_Request.IsCompleted = true;
						m_Request.AsyncState = AsyncStreamStateEnum.Complete;

						if (m_Request.ThisClient.Verbose)
						{
							ErrorLog.Info (string.Format ("Error: {0} DoCommand (PUT)\r\n", res));
						}
					}
				}
				else if (m_Request.RequestType == RequestType.Delete)
				{
					if (m_Client.client == null || ((res = m_Client.client.DoCommand (CrestronFileTransferClient.FTCCmdRequest.DELETE)) != 0))
					{
						m_Request.IsCompleted = true;
						m_Request.AsyncState = AsyncStreamStateEnum.Complete;

						if (m_Request.ThisClient.Verbose)
						{
							ErrorLog.Info (string.Format ("Error: {0} DoCommand (DELETE)\r\n", res));
						}
					}
				}
				else if (m_Request.RequestType == RequestType.Patch)
				{
					if (m_Client.client == null || ((res = m_Client.client.DoCommand (CrestronFileTransferClient.FTCCmdRequest.PATCH)) != 0))
					{
						m_Request.IsCompleted = true;
						m_Request.AsyncState = AsyncStreamStateEnum.Complete;
						if (m_Request.ThisClient.Verbose)
						{
							ErrorLog.Info (string.Format ("Error: {0} DoCommand (PATCH)\r\n", res));
						}
					}
				}
			} catch (ThreadAbortException) {
				isAbort = true;

			}
			catch (Exception e) {
				// Exceptions here are logged only in verbose mode and otherwise vanish; no error
				// reaches user code from this worker.
				if (m_Request.ThisClient.Verbose) {
					ErrorLog.Error ("AsyncExecuteStream: " + e.ToString () + "\r\n");
				}

			}
			finally {
				if (!isAbort) { 
					m_Client.RemoveThread (Thread.CurrentThread);
				}
			}
			// The exit log is written after the thread has been removed from the client's list.
			if (m_Request.ThisClient.Verbose)
			{
				ErrorLog.Info ("AsyncExecuteStream: Exit DoCommand \r\n");
			}

		}
	}



	/// <summary>
	/// Reads response headers from the client's header stream, following 3xx redirects while
	/// auto-redirect is on, then passes the request to the callback.
	/// </summary>
	internal class AsyncResponseStream
	{

		HttpsStreamResponseCallbackEx m_Callback;

		HttpsClientRequest m_Request;

		object m_user;

		HttpsClientResponse lResponse;


		internal AsyncResponseStream (
			HttpsClientRequest aRequest, 
			HttpsStreamResponseCallbackEx callback,
			object user)
		{
			m_Callback = callback;
			m_Request = aRequest;
			m_user = user;

		}


		public void ex ()
		{
			HTTPS_CALLBACK_ERROR error = HTTPS_CALLBACK_ERROR.COMPLETED;

			try
			{
				if (m_Request.ThisClient != null && m_Request.ThisClient.client != null)
				{
					lResponse = new HttpsClientResponse (m_Request.ThisClient.client,HttpsClientStreamType.StreamInterface);
					// The response is published on the client before any header is read.
					m_Request.ThisClient.ResponseStream = lResponse;
                    do 
                    {

                        lResponse.Header.ReadHeaderStream(m_Request.ThisClient.client.IncomingHeaderStream);

                        // IsCompleted is set by the execute worker when its command fails; the
                        // content stream is then marked at end of stream and reading stops.
                        if (m_Request.IsCompleted)
                        {
                            ((AsyncStream)lResponse.ContentStream).SetEos();
                            break;
                        }

                        // For a 3xx response the Location header becomes the response URL, the
                        // headers are cleared and the redirect count goes up.
                        if (lResponse.Code >= 300 && lResponse.Code <= 399)

                        {
                            string newLocation = lResponse.Header.GetHeaderValue("Location");
                            string origUrl = m_Request.Url.ToString();

                            if (newLocation != null && lResponse != null)
                            {
                                if (!newLocation.Contains("https://") && !newLocation.Contains("http://"))
                                {
                                    newLocation = m_Request.Url.Protocol + "://" + m_Request.Url.HostnameAndPort + newLocation;
                                }
                                lResponse.ResponseUrl = newLocation;
                            }

                            if (lResponse != null)
                            {
                                // Clearing the headers lets the next ReadHeaderStream pass start
                                // from an empty header set.
                                lResponse.Header.Clear();
                            }
                            m_Request.ThisClient.CurrentNumberOfRedirects++;



                        }
                        else
                        {
                            // A non-redirect response ends the chain: ResponseUrl is the request
                            // URL and the counter goes back to zero.
                            m_Request.ThisClient.ResponseStream.ResponseUrl = m_Request.Url.ToString();
                            m_Request.ThisClient.CurrentNumberOfRedirects = 0;
                        }

                    } while (m_Request.ThisClient.AllowAutoRedirect && lResponse != null && lResponse.Code >= 300 && lResponse.Code <= 399 && m_Request.ThisClient.CurrentNumberOfRedirects <= m_Request.ThisClient.MaximumAutomaticRedirections);

                    // The loop continues while the count is at most the maximum, so with a maximum
                    // of 5 a sixth header is read. If it is 3xx the count reaches 6 and this
                    // throws; if not, the count is reset and nothing is thrown.
                    if (m_Request.ThisClient.CurrentNumberOfRedirects >= m_Request.ThisClient.MaximumAutomaticRedirections)
                    {
                        // This exception is caught just below and reported to the callback as
                        // UNKNOWN_ERROR.
                        throw new HttpsException("Maximum Number of Redirects has been reached.", lResponse);
                    }

				}
				else
				{
					
					// Without a client or transfer client nothing is read, but the callback still
					// runs with INVALID_PARAM.
					error = HTTPS_CALLBACK_ERROR.INVALID_PARAM;
				}
			}
			catch (ThreadAbortException)
			{
				// An abort while headers are read returns at once, with no callback and no
				// RemoveThread.
				return;
			}
			catch (Exception e)
			{
				if (m_Request.ThisClient.Verbose)
				{
					ErrorLog.Error ("AsyncResponseStream: " + e.ToString () + "\r\n");
				}

				error = HTTPS_CALLBACK_ERROR.UNKNOWN_ERROR;
			}
			
			bool isAbort = false;
			try
			{
				m_Callback(m_Request, error, m_user);
			} 
			catch (ThreadAbortException) {
				isAbort = true;

			}
			catch(Exception e) 
			{
                ErrorLog.Error("HTTPSClient AsyncDispatch exception in callback: {0}", e.ToString());
			}
			finally 
			{
				// ThisClient is checked here as well because the INVALID_PARAM path can reach this
				// point with it null.
				if (!isAbort && m_Request.ThisClient != null)
				{
					m_Request.ThisClient.RemoveThread (Thread.CurrentThread);
				}
				if (m_Request.ThisClient != null && m_Request.ThisClient.Verbose)
				{
					ErrorLog.Info ("AsyncResponseStream: response done.");
				}					
			}

		}		
	}
	

    #region HttpException


    /// <summary>
    /// Exception that carries the HttpsClientResponse in effect when it was raised, readable
    /// through Response.
    /// </summary>
    public class HttpsException : Exception
    {
        HttpsClientResponse fResponse;

        /// <summary>
        /// With no message, the base Exception default message is used.
        /// </summary>
        public HttpsException(HttpsClientResponse aHttpResponse)
        {
            fResponse = aHttpResponse;
        }


        public HttpsException(string message, HttpsClientResponse aHttpResponse) : base(message)
        {
            fResponse = aHttpResponse;
        }


        public HttpsException(string message, HttpsClientResponse aHttpResponse, Exception e) : base(message, e)
        {
            fResponse = aHttpResponse;
        }


        public HttpsClientResponse Response
        {
            get { return fResponse; }
        }


    }
    #endregion
}
