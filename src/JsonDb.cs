using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Crestron.Infrastructure;

namespace Crestron.SimplSharp
{
	/// <summary>
	/// Adds support for using the JSON database and handling changes to it.
	/// </summary>
	public static partial class JsonDb
	{
		/// <summary>
		/// Callback prototype for subscriptions. Subscription callbacks will pass the json message to a function you will specify with the signature
		/// defined by this delegate.
		/// </summary>
		/// <param name="json">String which is the message from the database</param>
		public delegate void JsonDbCallback(string json);

		/// <summary>
		/// <para>Logging levels of the JSON database library.</para>
		/// </summary>
		public enum eLoggingLevel
		{
			Error,

			Warning,

			Notice,
			
			Info,
			
			Ok
		}

		/// <summary>
		/// <para>Data store type when set a value</para>
		/// </summary>
		public enum eSaveType
		{
			/// <summary>
			/// <para>Data will not be stored</para>
			/// </summary>
			NotStored = 0,

			/// <summary>
			/// <para>Data will be stored</para>
			/// </summary>
			DataStored = 1
		}

		/// <summary>
		/// Result enumerations from a JSON DB operation.
		/// </summary>
		public enum eJsonDbResult
		{
			Success = 0,
			
			FailureUnspecified = -1,
			
			FailureInvalidKey = -2,
			
			FailureValueTooBig = -3,
			
			FailureInvalidJson = -4,
			
			FailureTimeout = -5,
			
			FailureNotImplemented = -6,
			
			FailureNotConnected = -7,
			
			FailureSetProxyError = -8,
			
			FailureJsonSet = -9,
			
			FailureJsonPublish = -10,

			FailureNullReply = -11,

			FailureErrorReply = -12,

			FailureUnexpectedReplyType = -13,

			FailureNullObject = -14,

			FailureGetProxyError = -15,

			FailureSubscriptionListInUse = -22,

			FailureInvalidCallback = -23,

			FailureDuplicate = -24
		}

		private static bool _initComplete = false;
		private static int _initResult = 0;
		private static bool _fwSupportPresent = false;
		private static bool _multiSupportPresent = false;


		/// <summary>
		/// Constructor
		/// </summary>
		static JsonDb()
		{
			try
			{
			    if (CrestronEnvironment.CurrentProgramState == eProgramStatusEventType.Stopping) return;

			    if (_initComplete) return;

				InitialParametersClass.GetPlatformModel();
				_initResult = JsonDbInitialize();
				if (_initResult != 0)
				{
					throw new SystemException(string.Format("Unable to initialize. {0}", _initResult));
				}

				_fwSupportPresent = true;
				_multiSupportPresent = true;

				//Remove all subscriptions - it's safe to always call this. 
				//If there are outstanding subscriptions from prior programs, then those callback delegates are no longer in memory and cannot be called back.
				//Therefore the program must call this with no arguments to clear these.
				JsonDBRemoveCallback(IntPtr.Zero, IntPtr.Zero);
			}
			catch (MissingMethodException)
			{
				if (_fwSupportPresent)
				{
					//first import was the older version, so this is not supported
					_multiSupportPresent = false;
				}
				else
				{
					_fwSupportPresent = false;
				}
			}
			catch (EntryPointNotFoundException)
	        {
				if (_fwSupportPresent)
				{
					//first import was the older version, so this is not supported
					_multiSupportPresent = false;
				}
				else
				{
					_fwSupportPresent = false;
				}
			}
			catch (DllNotFoundException)
			{
				if (_fwSupportPresent)
				{
					//first import was the older version, so this is not supported
					_multiSupportPresent = false;
				}
				else
				{
					_fwSupportPresent = false;
				}
			}
			catch (Exception e)
			{
				ErrorLog.Error("Exception in JsonDbInitialize: {0}", e.ToString());
			}

			_initComplete = true;
		}

		/// <summary>
		/// Determines if the firmware supports this class
		/// </summary>
		public static bool Supported
		{
			get { return _fwSupportPresent; }
		}

		private static readonly Encoding _Utf8Encoding = Encoding.UTF8;
		private static readonly Dictionary<string, Dictionary<JsonDbCallback, SubscriberClass>> _callbackHandles = new Dictionary<string, Dictionary<JsonDbCallback, SubscriberClass>>(StringComparer.Ordinal);
		private static readonly CCriticalSection _callbackProtection = new CCriticalSection();

		#region Wrapper API
		private static eJsonDbResult CheckResults(int cresstoreResult)
		{
			return CheckResults((eJsonDbResult)cresstoreResult);
		}

		private static eJsonDbResult CheckResults(eJsonDbResult cresstoreResult)
		{
			if (cresstoreResult == eJsonDbResult.FailureNotConnected 
				|| cresstoreResult == eJsonDbResult.FailureJsonSet 
				|| cresstoreResult == eJsonDbResult.FailureNullReply 
				|| cresstoreResult == eJsonDbResult.FailureJsonPublish)
			{
				EmptyAllSubscriptionsMade();
			}

			return cresstoreResult;
		}

		/// <summary>
		/// <para>Specify logging level of the JsonDb native library.</para>
		/// </summary>
		/// <param name="loggingLevel">Logging level</param>
		public static void SetLoggingLevel(eLoggingLevel loggingLevel)
		{
			if (!_fwSupportPresent)
			{
				throw new NotSupportedException("JsonDb is not supported on this version of firmware. Please upgrade.");
			}

			if (!Enum.IsDefined(typeof (eLoggingLevel), loggingLevel))
			{
				throw new ArgumentOutOfRangeException("loggingLevel", "Invalid logging level specified");
			}

			JsonDbSetLogLevel((int)loggingLevel);
		}

		/// <summary>
		/// Given a JSON object/data, set the value in the database. This will fail if the DB is not online.
		/// </summary>
		/// <param name="jsonObj">JSON string</param>
		/// <returns></returns>
		public static eJsonDbResult Set(string jsonObj)
		{
			return Set(jsonObj, true, eSaveType.DataStored);
		}

		/// <summary>
		/// Given a JSON object/data, set the value in the database. This will fail if the DB is not online.
		/// </summary>
		/// <param name="jsonObj">JSON string</param>
		/// <param name="partial">If <c>true</c>, data object will be parsed as a fragment of JSON, this value should be <c>false</c> when sending a full database file</param>
		/// <param name="save">When data is set, choose whether the change will be saved to the database or routed immediately</param>
		/// <returns></returns>
		public static eJsonDbResult Set(string jsonObj, bool partial, eSaveType save)
		{
			if (!_fwSupportPresent)
			{
				throw new NotSupportedException("JsonDb is not supported on this version of firmware. Please upgrade.");
			}

		    if (string.IsNullOrEmpty(jsonObj)) return eJsonDbResult.FailureInvalidJson;

		    IntPtr pJsonObj = IntPtr.Zero;

			try
			{
				eJsonDbResult retVal;

				uint uiPartialValue = ((partial) ? (uint)1 : (uint)0);

				StringToHGlobalUTF8(jsonObj, out pJsonObj);

				if (pJsonObj != IntPtr.Zero)
				{
					retVal = CheckResults(JsonDbSet(pJsonObj, uiPartialValue, (uint)save));

				}
				else
				{
					retVal = eJsonDbResult.FailureErrorReply;
				}
				return retVal;

			}
			finally
			{
				if (pJsonObj != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pJsonObj);
				}
			}
		}

		/// <summary>
		/// Given a valid JSON object/data, retrieve a value from the database. This will fail if the DB is not online. 
		/// </summary>
		/// <param name="jsonObj">JSON string</param>
		/// <param name="result">result enumeration indicating whether the function was succcessful</param>
		/// <returns></returns>
		public static string Get(string jsonObj, out eJsonDbResult result)
		{
			return Get(jsonObj, false, out result);
		}

		/// <summary>
		/// Given a valid JSON object/data, retrieve a value from the database. This will fail if the DB is not online. 
		/// </summary>
		/// <param name="jsonObj">JSON string</param>
		/// <param name="partial">If <c>true</c>, data object will be parsed as a fragment of JSON</param>
		/// <param name="result">result enumeration indicating whether the function was succcessful</param>
		/// <returns></returns>
		public static string Get(string jsonObj, bool partial, out eJsonDbResult result)
		{
			if (!_fwSupportPresent)
			{
				throw new NotSupportedException("JsonDb is not supported on this version of firmware. Please upgrade.");
			}

			if (string.IsNullOrEmpty(jsonObj))
			{
				result = eJsonDbResult.FailureInvalidJson;
				return string.Empty;
			}

			IntPtr jsonPtr = IntPtr.Zero;

			try
			{
				string returnValue = string.Empty;

				uint selectivePartial = partial ? (uint)1 : (uint)0;

				jsonPtr = MiscUtils.StringToHGlobalAnsi(jsonObj);

				if (jsonPtr != IntPtr.Zero)
				{
					uint newDataSize;
					IntPtr returnData;
					unsafe
					{
						void** memoryReference;
						returnData = JsonDbGet(jsonPtr, selectivePartial, out newDataSize, out result, out memoryReference);
						try
						{
							
							if (result == eJsonDbResult.Success && returnData != IntPtr.Zero)
							{
								if (newDataSize > 0)
								{
									byte[] stringData = new byte[newDataSize];
									Marshal.Copy(returnData, stringData, 0, (int)newDataSize);
									returnValue = _Utf8Encoding.GetString(stringData, 0, (int)newDataSize);
								}

							}
							else
							{
								CheckResults(result);
							}
						}
						catch (Exception)
						{
							Logger.Error("Failure parsing information from the database.");
							if (InitialParametersClass.IsShowExtraDevEnabled)
						    {
                                Logger.Error(string.Format("JsonDb Get failed for object: '{0}'", jsonObj));
						    }

					        returnValue = string.Empty;
						}
						finally
						{
							JsonDbFreeReply(memoryReference);
						}
					}
				}
				else
				{
					result = eJsonDbResult.FailureErrorReply;
				}

				return returnValue;
			}
			catch
			{
				Logger.Error("Failure getting information from the database.");
			}
			finally
			{
				if (jsonPtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(jsonPtr);
				}
			}

			result = eJsonDbResult.FailureUnspecified;
			return string.Empty;
		}


		#region private helper functions


		private static bool AddHandle(string subscription, SubscriberClass subObject)
		{
			bool returnValue = true;
			try
			{
				_callbackProtection.Enter();
				Dictionary<JsonDbCallback, SubscriberClass> subscriptionDictionary = null;
				if (!_callbackHandles.TryGetValue(subscription, out subscriptionDictionary))
				{
					subscriptionDictionary = new Dictionary<JsonDbCallback, SubscriberClass>();
				}
				subscriptionDictionary.Add(subObject.Usercallback, subObject);
				_callbackHandles[subscription] = subscriptionDictionary;
			}
			catch (Exception e)
			{
				ErrorLog.Exception(string.Format("Unable to add subscriber class to subscription dictionary: {0}", subscription), e);
				returnValue = false;
			}
			//this is the last method called, protect it with a finally
			finally
			{
				if(!_callbackProtection.Disposed)
					_callbackProtection.Leave();
			}
			return returnValue;
		}

		private static IntPtr GetPointer(string subscription, JsonDbCallback callback)
		{
			IntPtr returnValue = IntPtr.Zero;
			try
			{
				_callbackProtection.Enter();

				if (_callbackHandles.ContainsKey(subscription) == false)
					return returnValue;

				if (_callbackHandles[subscription].ContainsKey(callback))
					returnValue = _callbackHandles[subscription][callback].CallbackPointer;
			}
			catch (Exception e)
			{
				ErrorLog.Exception(string.Format("Unable to retrieve pointer from subscription: {0}", subscription), e);
				returnValue = IntPtr.Zero;
			}
			finally
			{
				if (!_callbackProtection.Disposed)
					_callbackProtection.Leave();
			}
			return returnValue;
		}

		private static bool RemoveHandles(string subscription)
		{
			bool returnValue = true;
			try
			{
			    if (_callbackProtection.Disposed) return false;

			    _callbackProtection.Enter();

				Dictionary<JsonDbCallback, SubscriberClass> subscriptionDictionary = null;
				if (!_callbackHandles.TryGetValue(subscription, out subscriptionDictionary))
				{
					return returnValue;
				}

				foreach (SubscriberClass subscriber in subscriptionDictionary.Values)
				{
					subscriber.CallbackHandle.Free();
				}
				_callbackHandles.Remove(subscription);
			}
			catch (Exception e)
			{
				ErrorLog.Exception(string.Format("Unable to remove handle(s) from subscription: {0}", subscription), e);
				returnValue = false;
			}
			finally
			{
				if (!_callbackProtection.Disposed)
					_callbackProtection.Leave();
			}
			return returnValue;
		}


		private static bool RemoveHandle(string subscription, JsonDbCallback callback)
		{
			bool returnValue = true;
			try
			{
				if (_callbackProtection.Disposed) return false;

				_callbackProtection.Enter();

				_callbackHandles[subscription][callback].CallbackHandle.Free();
				_callbackHandles[subscription].Remove(callback);
			}
			catch (Exception e)
			{
				ErrorLog.Exception(string.Format("Unable to remove handle(s) from subscription: {0}", subscription), e);
				returnValue = false;
			}
			finally
			{
				if (!_callbackProtection.Disposed)
					_callbackProtection.Leave();
			}
			return returnValue;
		}

		private static void EmptyAllSubscriptionsMade()
		{
            if (CrestronEnvironment.CurrentProgramState == eProgramStatusEventType.Stopping) return;

			try
			{
				_callbackProtection.Enter();

				//this will be called when something bad happened on the other side and is used to resubscribe for a database error condition
			    foreach (var subscription in _callbackHandles) 
				{
                    if (CrestronEnvironment.CurrentProgramState == eProgramStatusEventType.Stopping) return;
				    try
				    {
				        foreach (var subscriber in subscription.Value.Values)
				        {
				            subscriber.CallbackHandle.Free();
				        }
				    }
				    catch (Exception e)
					{
                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            ErrorLog.Error(string.Format("Exception attempting to free handle for subscription '{0}': {1}", subscription.Key, e.ToString()));
                        }
				    }
				}
				_callbackHandles.Clear();
			}
			catch (Exception e)
			{
				Logger.Error(string.Format("Unable to clear subscriptions: {0}", e));
			}
			finally
			{
				if (!_callbackProtection.Disposed)
					_callbackProtection.Leave();
			}
		}

		private static bool SubscriptionAlreadyMade(string subscription)
		{
			bool returnValue = true;
			try
			{
				_callbackProtection.Enter();
				returnValue = _callbackHandles.ContainsKey(subscription);
			}
			catch (Exception e)
			{
				ErrorLog.Exception(string.Format("Unable to check for subscription: {0}", subscription), e);
				returnValue = false;
			}
			finally
			{
				if (!_callbackProtection.Disposed)
					_callbackProtection.Leave();
			}
			return returnValue;
		}

		#endregion

		/// <summary>
		/// Used to prevent memory from being allocated for data that will not be used.
		/// </summary>
		private partial class SubscriberClass
		{
			/// <summary>
			/// Delegate called when the callback is ready.
			/// </summary>
			/// <param name="json">Json information</param>
			public delegate void JsonDbCallbackThreeSeries(IntPtr json);

			/// <summary>
			/// The actual method called by the callback
			/// </summary>
			public readonly JsonDbCallback Usercallback;

			/// <summary>
			/// A reference to keep .NET from cleaning up memory early.
			/// </summary>
			private readonly JsonDbCallbackThreeSeries NativeCallback;

			/// <summary>
			/// A garbage collected handle to a reference/pointer to the function which should be called when data is ready
			/// </summary>
			public GCHandle CallbackHandle;

			/// <summary>
			/// A reference to a pointer of the actual function responsible for calling the UserCallback when the data is ready
			/// </summary>
			public IntPtr CallbackPointer;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="usrCallback">The method that is called when an event/data message is received</param>
			public SubscriberClass(JsonDbCallback usrCallback)
			{
				NativeCallback = WrapperCallback;
				Usercallback = usrCallback;

				CallbackHandle = GCHandle.Alloc(NativeCallback);
				CallbackPointer = Marshal.GetFunctionPointerForDelegate(NativeCallback);
			}

			~SubscriberClass()
			{
				if (CallbackHandle.IsAllocated)
				{
					CallbackHandle.Free();
				}
			}
		}

		/// <summary>
		/// Initializes the native database library.
		/// </summary>
		/// <returns>result value of initialization</returns>
		[DllImport("JsonDb", EntryPoint = "JsonDbInitialize")]
		private static extern int JsonDbInitialize();

		[DllImport("JsonDb", EntryPoint = "JsonDbShutdown")]
		private static extern void JsonDbShutdown();

		/// <summary>
		/// Get a value (or partial value) from the proxy database.
		/// </summary>
		/// <param name="json">Get data from database</param>
		/// <param name="partial">Selective data will be returned if <c>1</c></param>
		/// <param name="valueSize">Size of the returned data in bytes</param>
		/// <param name="cresstoreResult">Result of the operation</param>
		/// <param name="pp_reply">Reply to be released with <c>JsonDbFreeReply</c></param>
		/// <returns></returns>
		[DllImport("JsonDb", EntryPoint = "JsonDbGet")]
		private static extern unsafe IntPtr JsonDbGet(IntPtr json, uint partial, out uint valueSize, out eJsonDbResult cresstoreResult, out void** pp_reply);

		/// <summary>
		/// Set a value in the proxy database
		/// </summary>
		/// <param name="json">Data to be set</param>
		/// <param name="partial">Selective data will be set if <c>1</c>, otherwise, full database file will be set</param>
		/// <param name="save">Data store type</param>
		/// <returns></returns>
		[DllImport("JsonDb", EntryPoint = "JsonDbSet")]
		private static extern int JsonDbSet(IntPtr json, uint partial, uint save);

		[DllImport("JsonDb", EntryPoint = "JsonDbFreeReply")]
		private static extern unsafe void JsonDbFreeReply(void** p_reply);

		[DllImport("JsonDb", EntryPoint = "JsonDbSubscribe")]
		private static extern int JsonDbSubscribe(IntPtr json, IntPtr pCresStoreCallBack);

		[DllImport("JsonDb", EntryPoint = "JsonDBUnsubscribe")]
		private static extern int JsonDBUnsubscribe(IntPtr json);

		[DllImport("JsonDb", EntryPoint = "JsonDBRemoveCallback")]
		private static extern int JsonDBRemoveCallback(IntPtr json, IntPtr pCresStoreCallBack);

		[DllImport("JsonDb", EntryPoint = "JsonDbIgnoreOwnSets")]
		private static extern int JsonDbIgnoreOwnSets(uint ignore);

		[DllImport("JsonDb", EntryPoint = "JsonDbSetLogLevel")]
		private static extern int JsonDbSetLogLevel(int loggingLevel);

		[DllImport("JsonDb", EntryPoint = "JsonDbSetTimeout")]
		private static extern uint JsonDbSetTimeout(uint timeout);

		[DllImport("JsonDb", EntryPoint = "JsonDbReconnectSettings")]
		private static extern void JsonDbReconnectSettings(uint attempts, uint delay);
		#endregion Wrapper API

		/// <summary>
		/// Subscribe to database events
		/// </summary>
		/// <param name="subscription">JSON object to subscribe to</param>
		/// <param name="callback">Method to call when event occurs on subscribed object</param>
		/// <returns>JsonDb result. Successful if result equals zero.</returns>
		public static eJsonDbResult Subscribe(string subscription, JsonDbCallback callback)
		{
			return Subscribe(subscription, new[] { callback });
		}

		/// <summary>
		/// <para>Subscribe to events. These are stored and invoked firing each callback for matching events
        /// <list type="bullet">
		///     <item>Callbacks cannot be specified as <c>null</c> values.</item>
		///     <item>A callback cannot be specified more than once.</item>
		/// </list>
        /// </para>
		/// </summary>
		/// <param name="subscription">JSON object to subscribe to</param>
		/// <param name="callbacks">Methods, one or more, to call when event occurs on subscribed object</param>
		/// <returns>JsonDb result. Successful if results equals zero.</returns>
		public static eJsonDbResult Subscribe(string subscription, params JsonDbCallback[] callbacks)
		{
			if (!_fwSupportPresent)
			{
				throw new NotSupportedException("JsonDb is not supported on this version of firmware. Please upgrade.");
			}

			if (!_multiSupportPresent && callbacks.Length > 1)
			{
                throw new NotSupportedException("Multiple subscriptions is not supported on this version of firmware. Please Upgrade.");
			}

			if (string.IsNullOrEmpty(subscription)) return eJsonDbResult.FailureInvalidKey;

		    IntPtr subKeyPtr = IntPtr.Zero;

			try
			{
				subKeyPtr = MiscUtils.StringToHGlobalAnsi(subscription);

				eJsonDbResult retVal = eJsonDbResult.FailureUnspecified;
				
				if (subKeyPtr != IntPtr.Zero)
				{
					if (SubscriptionAlreadyMade(subscription))
					{
						if (!_multiSupportPresent)
						{
							ErrorLog.Error("Specified subscription is already present. '{0}'", subscription);
							return eJsonDbResult.FailureDuplicate;
						}

						foreach (var callback in callbacks)
						{
							if (GetPointer(subscription, callback) != IntPtr.Zero)
							{
								ErrorLog.Error(
									"{0} callback is already present for subscription '{1}'. No subscriptions will be made.",
									callbacks.Length == 1 ? "The" : "A", subscription);
								return eJsonDbResult.FailureDuplicate;
							}
						}
					}

					for (int i = 0; i < callbacks.Length; i++)
					{
						if (Array.IndexOf(callbacks, callbacks[i]) != i)
						{
							ErrorLog.Error("A callback is specified more than once for subscription '{0}'. No subscriptions will be made.", subscription);
							return eJsonDbResult.FailureDuplicate;
						}
					}

					foreach (var callback in callbacks)
					{
						var subHandle = new SubscriberClass(callback);

						retVal = (eJsonDbResult)JsonDbSubscribe(subKeyPtr, subHandle.CallbackPointer);

						if (retVal == eJsonDbResult.Success)
						{
							if (AddHandle(subscription, subHandle))
								continue;

							subHandle.CallbackHandle.Free();
							return eJsonDbResult.FailureUnspecified;
						}

						subHandle.CallbackHandle.Free();
						return retVal;
					}
				}
				else
				{
					retVal = eJsonDbResult.FailureErrorReply;
				}

				return retVal;
			}
			catch (Exception e)
			{
				ErrorLog.Error(e.ToString());
				return eJsonDbResult.FailureUnspecified;
			}
			finally
			{
				if (subKeyPtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(subKeyPtr);
				}
			}
		}

		#region Unsubscribe

		/// <summary>
		/// Unsubscribe to events with this object
		/// </summary>
		/// <param name="subscription">JSON object to subscribe to</param>
		/// <returns>JsonDb result. Successful if result equals zero.</returns>
		public static eJsonDbResult Unsubscribe(string subscription)
		{
			if (!_fwSupportPresent)
			{
				throw new NotSupportedException("JsonDb is not supported on this version of firmware. Please upgrade.");
			}

			if (string.IsNullOrEmpty(subscription)) return eJsonDbResult.FailureInvalidKey;

		    if (!SubscriptionAlreadyMade(subscription)) return eJsonDbResult.FailureInvalidKey;

		    IntPtr subKeyPtr = IntPtr.Zero;
			try
			{
				subKeyPtr = MiscUtils.StringToHGlobalAnsi(subscription);
				eJsonDbResult retVal;

				if (subKeyPtr != IntPtr.Zero)
				{
					retVal = CheckResults(JsonDBUnsubscribe(subKeyPtr));
					RemoveHandles(subscription);
				}
				else
				{
					retVal = eJsonDbResult.FailureErrorReply;
				}

				return retVal;
			}
			catch (Exception e)
			{
				ErrorLog.Error(e.ToString());
				return eJsonDbResult.FailureUnspecified;
			}
			finally
			{
				if (subKeyPtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(subKeyPtr);
				}
			}
		}

		/// <summary>
		/// Unsubscribe one or more callbacks from an object
		/// </summary>
		/// <param name="subscription">JSON object to subscribe to</param>
		/// <param name="callbacks">Methods, one or more, to call when event occurs on subscribed object</param>
		/// <returns>JsonDb result. Successful if result equals zero.</returns>
		public static eJsonDbResult Unsubscribe(string subscription, params JsonDbCallback[] callbacks)
		{
			if (!_fwSupportPresent)
			{
				throw new NotSupportedException("JsonDb is not supported on this version of firmware. Please upgrade.");
			}

			if (!_multiSupportPresent)
			{
				throw new NotSupportedException("Multiple subscriptions is not supported on this version of firmware. Please Upgrade.");
			}

			if (string.IsNullOrEmpty(subscription)) return eJsonDbResult.FailureInvalidKey;

		    IntPtr subKeyPtr = IntPtr.Zero;
			IntPtr callback = IntPtr.Zero;
			var retVal = eJsonDbResult.FailureInvalidKey;
			try
			{
				subKeyPtr = MiscUtils.StringToHGlobalAnsi(subscription);
				foreach (var ucallback in callbacks)
				{
					callback = GetPointer(subscription, ucallback);
					if (subKeyPtr != IntPtr.Zero && callback != IntPtr.Zero)
					{
						retVal = CheckResults(JsonDBRemoveCallback(subKeyPtr, callback));
						RemoveHandle(subscription, ucallback);
					}
					else
					{
						return eJsonDbResult.FailureErrorReply;
					}
				}

				return retVal;
			}
			catch (Exception e)
			{
				ErrorLog.Error(e.ToString());
				return eJsonDbResult.FailureUnspecified;
			}
			finally
			{
				if (subKeyPtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(subKeyPtr);
				}
			}
		}
		#endregion Unsubscribe

		/// <summary>
		/// <para>Specify whether to (false) or not to (true) receive event notifications for data that you set.</para>
		/// </summary>
		/// <param name="ignore">Indicating ignore your own sets or not</param>
		/// <returns>JsonDb result. Successful if result equals zero.</returns>
		public static eJsonDbResult IgnoreOwnSets(bool ignore)
		{
			if (!_fwSupportPresent)
			{
				throw new NotSupportedException("JsonDb is not supported on this version of firmware. Please upgrade.");
			}

			uint ignoreVal = ignore ? (uint)1 : (uint)0;

			return CheckResults(JsonDbIgnoreOwnSets(ignoreVal));
		}

		/// <summary>
		/// Closes out the communication with the database
		/// </summary>
		public static void Shutdown()
		{
			if (!_fwSupportPresent) return;

			JsonDbShutdown();
		}

		/// <summary>
		/// <para>Specify attempts and delay time between the end of last attempt and beginning of the new one until the connection
		/// succeeds.</para>
		/// </summary>
		/// <param name="attempts">Number of attempts that would be made to connect to the database.</param>
		/// <param name="delay">Time in seconds to wait between attempts.</param>
		public static void ReconnectSettings(uint attempts, uint delay)
		{
			try
			{
				JsonDbReconnectSettings(attempts, delay);
			}
			catch (Exception e)
			{
				if (e is MissingMethodException || e is EntryPointNotFoundException)
				{
					if (InitialParametersClass.IsShowExtraEnabled)
					{
						ErrorLog.Info("This method is not supported on this version of firmware. Please upgrade.");
					}
				}
			}
		}

		/// <summary>
		/// How long to wait to connect to the JSON DB until an establish message is returned.
		/// </summary>
		/// <param name="timeout">Length of time to wait between connections, in milliseconds</param>
		/// <returns>The previous timeout setting in milliseconds</returns>
		public static uint SetTimeout(uint timeout)
		{
			try
			{
				return JsonDbSetTimeout(timeout);
			}
			catch (Exception e)
			{
				if (e is MissingMethodException || e is EntryPointNotFoundException)
				{
					if (InitialParametersClass.IsShowExtraEnabled)
					{
						ErrorLog.Info("This method is not supported on this version of firmware. Please upgrade.");
					}
				}
			}

			return 0;
		}
	}
}
