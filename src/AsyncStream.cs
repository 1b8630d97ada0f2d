using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Crestron.SimplSharp.CrestronIO;
using IAsyncResult = Crestron.SimplSharp.CrestronIO.IAsyncResult;
using AsyncCallback = Crestron.SimplSharp.CrestronIO.AsyncCallback;
using SeekOrigin = System.IO.SeekOrigin;

namespace Crestron.SimplSharp
{
	/// <summary>
	/// Class AsyncStream.
	/// </summary>
	internal class AsyncStream : Stream
	{
		#region Fields

		readonly CEvent _dataNowEvent = new CEvent(true, false); //initialized to allow the 1st reads to loop
		private System.IO.Stream memoryStream;
		private long _readPosition;
		private CCriticalSection _asyncStreamThreadCriticalSection ;
		readonly Dictionary<IAsyncResult, AsyncResultImpl> ardict = new Dictionary<IAsyncResult, AsyncResultImpl>();
		private bool _syncRead;
		private bool _closed;
		private readonly CEvent _EosEvent = new CEvent(false,false);
		private bool _eos;
		private int _timeoutRead = 300000;
		private int _timeoutWrite = 300000;
		#endregion

		public AsyncStream( CCriticalSection asyncStreamThreadCriticalSection)
			: this(new System.IO.MemoryStream(),asyncStreamThreadCriticalSection)
		{
		}

		internal AsyncStream(System.IO.MemoryStream stream, CCriticalSection asyncStreamThreadCriticalSection)
		{
			_asyncStreamThreadCriticalSection = asyncStreamThreadCriticalSection;
			memoryStream = stream;
		}



		internal override System.IO.Stream InternalStream
		{
			get { return memoryStream; }
			set
			{
				memoryStream = value;
			}
		}
		
		
		public override bool CanTimeout
		{
			get { return true; }
		}
		
		public override int ReadTimeout
		{
			get
			{
				return _timeoutRead;
			}
			set { _timeoutRead  = value; }
		}
		
		public override int WriteTimeout
		{
			get { return _timeoutWrite; }
			set { _timeoutWrite = value; }
		}

		public bool Eos { get { return _eos; } }

		public bool WaitEos(int timeout)
		{
			if (_closed)
				return false;
			return _EosEvent.Wait(timeout);
		}
		public bool WaitEos()
		{
			if (_closed)
				return false;
			return _EosEvent.Wait(_timeoutRead);
		}
		public void SetEos()
		{
			_eos = true;
			if (_closed)
				return;
			try
			{
				_asyncStreamThreadCriticalSection.Enter();
				_eos = true; // again under the lock: a read that found no data may have just reset it
				_EosEvent.Set();
				ProcessReads();
			}
			finally
			{
				_asyncStreamThreadCriticalSection.Leave();
			}
		}

		#region Overrides of Stream
		///<summary>
		///Gets a value indicating whether the current stream supports reading.
		///</summary>
		///<returns>
		///true if the stream supports reading; otherwise, false.
		///</returns>
		public override bool CanRead
		{
			get { return true; }
		}

		///<summary>
		///Gets a value indicating whether the current stream supports seeking.
		///</summary>
		///<returns>
		///true if the stream supports seeking; otherwise, false.
		///</returns>
		public override bool CanSeek
		{
			get { return false; }
		}

		///<summary>
		///Gets a value indicating whether the current stream supports writing.
		///</summary>
		///<returns>
		///true if the stream supports writing; otherwise, false.
		///</returns>
		public override bool CanWrite
		{
			get { return true; }
		}

		///<summary>
		///Gets the number of unread bytes in the stream.
		///</summary>
		///<returns>
		///A long value representing the number of unread bytes, or 0 once the stream is closed.
		///</returns>
		///<filterpriority>1</filterpriority>
		public override long Length
		{
			get
			{
				if (_closed)
					return 0;
				long res = 0;
				try
				{
					_asyncStreamThreadCriticalSection.Enter();
					res = InternalStream.Position - _readPosition;
				}
				finally
				{
					_asyncStreamThreadCriticalSection.Leave();
				}
				return res;
			}
		}

		///<summary>
		///Gets or sets the read position within the current stream.
		///</summary>
		///<returns>
		///The current read position within the stream.
		///</returns>
		///<filterpriority>1</filterpriority>
		public override long Position
		{
			get { return _readPosition; }
			set
			{
				_readPosition = value;
			}
			
		}

		///<summary>
		///Closes the current stream and releases any resources (such as sockets and file handles) associated with the current stream. Instead of calling this method, ensure that the stream is properly disposed.
		///</summary>
		///<filterpriority>1</filterpriority>
		public override void Close()
		{
			if (!_closed)
			{
				try
				{
					_asyncStreamThreadCriticalSection.Enter();
					_closed = true;
					_dataNowEvent.Set();
					InternalStream.Dispose();
					foreach (var ar in ardict.Values)
						ar.Callback = null; //kill callback
					ardict.Clear();
					_asyncStreamThreadCriticalSection.Leave();	    
					_dataNowEvent.Dispose();
					_EosEvent.Dispose();
				}
				catch
				{

				}
			}
		}


		///<summary>
		///Clears all buffers for this stream and causes any buffered data to be written to the underlying device.
		///</summary>
		///<filterpriority>2</filterpriority>
		public override void Flush()
		{
			if (_closed) return;

			InternalStream.Flush();
		}

		public void Reset()
		{
			if (_closed) return;
			try
			{
				_asyncStreamThreadCriticalSection.Enter();
				ResetStream();
			}
			finally
			{
				_asyncStreamThreadCriticalSection.Leave();
			}
		}

		private void ResetStream()
		{
			_readPosition = 0;
			InternalStream.Position = 0;

			InternalStream.SetLength(0);
			_eos = false;
			_EosEvent.Reset();
		}

		/// <summary>
		/// Read
		/// </summary>
		/// <param name="buffer">byte[].</param>
		/// <param name="offset">int.</param>
		/// <param name="count">int.</param>
		/// <returns>int.</returns> 
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (_closed) return 0;
			int br = 0;
			bool locked = false;
			
			try
			{
				while (true)
				{
					_asyncStreamThreadCriticalSection.Enter();
                    locked = true;
                    if (_readPosition < InternalStream.Position)
					{
                        long lastPos = InternalStream.Position;
                        InternalStream.Position = _readPosition;
                        br = InternalStream.Read(buffer, offset, count);
						_readPosition = InternalStream.Position;
                        InternalStream.Position = lastPos;
						break;
					}
					if (Eos)
					{
						//no data but Eos. final look in stream, clear stream and return 0, setting eos to false
						//event is already set
						if (InternalStream.Length > 0)
							ResetStream();
						return 0;
					}
					// no data found ...  Client KNOWS that a read will occur so get ready for it
					_syncRead = true;
					_dataNowEvent.Reset();
					//reset stream
                    if (InternalStream.Length > 0)
                        ResetStream();
                    _asyncStreamThreadCriticalSection.Leave();
                    locked = false;
					
					// block until we get some data or timeout
					if (_dataNowEvent.Wait(_timeoutRead) && !_closed)
						continue;
					break;
				}
			}
			catch (ThreadAbortException e)
			{
                if (InitialParametersClass.IsShowExtraDevEnabled)
				    ErrorLog.Exception("AsyncStream: Read ",e);
			}
			catch (Exception ex)
			{
				ErrorLog.Error("AsyncStream: Read " + ex.ToString());
				throw;
			}
			finally
			{
				_syncRead = false;
				if (locked)
					_asyncStreamThreadCriticalSection.Leave();

			}
			
			return br;
		}


		
		public int Peek(byte[] buffer, int offset, int count)
		{
			if (_closed) return 0;
			int br = 0;
			bool locked = false;
			
			try
			{
				while (true)
				{
					_asyncStreamThreadCriticalSection.Enter();
                    locked = true;
                    if (_readPosition < InternalStream.Position)
					{
                        long lastPos = InternalStream.Position;
                        InternalStream.Position = _readPosition;
                        br = InternalStream.Read(buffer, offset, count);
						//we don't adjust our read pos. don't allow peeks with outstanding async reads
                        InternalStream.Position = lastPos;
						break;
					}
					if (Eos)
					{
						//no data but Eos. final look in stream, don't clear stream but return 0, 
						return 0;
					}
					// no data found ...  Client KNOWS that a read will occur so get ready for it
					_syncRead = true;
					_dataNowEvent.Reset();
					//reset stream
                    if (InternalStream.Length > 0)
                        ResetStream();
                    _asyncStreamThreadCriticalSection.Leave();
                    locked = false;
					
					// block until we get some data or timeout
					if (_dataNowEvent.Wait(_timeoutRead) && !_closed)
						continue;
					break;
				}
			}
			catch (ThreadAbortException e)
			{
                if (InitialParametersClass.IsShowExtraDevEnabled)
				    ErrorLog.Exception("AsyncStream: Peek ", e);
			}
			catch (Exception ex)
			{
				ErrorLog.Error("AsyncStream: Peek " + ex.ToString());
				throw;
			}
			finally
			{
				_syncRead = false; 
				if (locked)
					_asyncStreamThreadCriticalSection.Leave();
				
			}
			
			return br;
		}

		public int PeekByte(int offset)//relative to the current position, offset is 0 based
		{
			if (_closed) return 0;
			int res = 0;
			bool locked = false;
			
			try
			{
				while (true)
				{
					_asyncStreamThreadCriticalSection.Enter();
                    locked = true;
                    if (_readPosition + offset < InternalStream.Position)
					{
                        long lastPos = InternalStream.Position;
                        InternalStream.Position = _readPosition + offset;
                        res = InternalStream.ReadByte();
                        InternalStream.Position = lastPos;
						break;
					}
					if (Eos)
					{
						//no data but Eos. final look in stream, don't clear stream but return -1
						return -1;
					}
					// no data found ...  Client KNOWS that a read will occur so get ready for it
					_syncRead = true;
					_dataNowEvent.Reset();
					//reset stream
                    if (InternalStream.Length > 0)
                        ResetStream();
                    _asyncStreamThreadCriticalSection.Leave();
                    locked = false;
					
					// block until we get some data or timeout
                    if (_dataNowEvent.Wait(_timeoutRead) && !_closed)
						continue;
					res = -1;
					break;
				}
			}
			catch (ThreadAbortException e)
			{
                if (InitialParametersClass.IsShowExtraDevEnabled)
				    ErrorLog.Exception("AsyncStream: PeekByte ", e);
			}
			catch (Exception ex)
			{
				ErrorLog.Error("AsyncStream: PeekByte " + ex.ToString());
				throw;
			}
			finally
			{
				_syncRead = false; 
				if (locked)
					_asyncStreamThreadCriticalSection.Leave();
				
			}
			
			return res;
		}

		internal sealed class AsyncResultImpl : IAsyncResult
		{
			private object _state;
			private AsyncCallback _callback;
			private byte[] _buffer;
			private int _offset;
			private int _count;
			private bool _isWrite;
			private bool _completedSynchronously;
			private bool _isCompleted;
			private CEvent _asyncWaitHandle; 
			private int _bytesRead;
			private bool _endXxxCalled;
			private Exception _exception;
			
			// no access to the inner stream's actual async context; never used
			public object InnerObject { get { return null; } }

			public AsyncResultImpl(byte[] buffer, int offset, int count, AsyncCallback callback, object state, bool isWrite)
			{
				_callback = callback;
				_state = state;
				_buffer = buffer;
				_offset = offset;
				_count = count;
				_isWrite = isWrite;
			}
			
			internal Exception Exception
			{
				get { return _exception;}
				set { _exception = value; }
			}
			
			internal bool EndCalled
			{
				get { return _endXxxCalled; }
				set { _endXxxCalled = value; }
			}
			
			internal bool IsWrite { get { return _isWrite; } }
			
			internal int BytesRead
			{
				get { return _bytesRead; }
				set { _bytesRead = value; }
			}
			
			internal AsyncCallback Callback
			{
				get { return _callback; }
				set { _callback = value; }
			}
			
			internal byte[] Buffer { get { return _buffer; } }
			
			internal int Offset { get { return _offset; } }
			
			internal int Count { get { return _count; } }

			public object AsyncState
			{
				get { return _state; }
				internal set { _state = value; }
			}
			
			public CEventHandle AsyncWaitHandle
			{
				get
				{
					if (_asyncWaitHandle==null)
						_asyncWaitHandle = new CEvent(false,false);
					return _asyncWaitHandle;
				}
			}
			
			public void SetAsyncWaitHandle()
			{
				if (_asyncWaitHandle != null)
					_asyncWaitHandle.Set();
			}
			
			public void ResetAsyncWaitHandle()
			{
				if (_asyncWaitHandle != null)
					_asyncWaitHandle.Reset();
			}
			
			public bool CompletedSynchronously
			{
				get { return _completedSynchronously; }
				internal set { _completedSynchronously = value; }
			}
			
			public bool IsCompleted
			{				
				get { return _isCompleted; }
				internal set { _isCompleted = value; }
			}
		}

		
		public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			if (_closed)
				return null;
			AsyncResultImpl ar = new AsyncResultImpl(buffer, offset, count, callback, state, false);
			if ( (_readPosition < InternalStream.Position) || Eos)
			{
                try
                {
                    if (_readPosition < InternalStream.Position)
                    {
                        ar.BytesRead = Read(buffer, offset, count);
                    }
                    else
                    {
                        //eos, nothing left to read
                        ar.BytesRead = 0;
                    }
                }
                catch (Exception ex)
                {
                    ar.Exception = ex;
                }
                finally
                {
                    ar.CompletedSynchronously = true;
                    ar.IsCompleted = true;
                    ar.SetAsyncWaitHandle();
                }
                if (ar.Callback != null) ar.Callback(ar);

				return ar;
			}
			try
			{
				_asyncStreamThreadCriticalSection.Enter();
				ardict.Add(ar, ar);
			}
			finally
			{
				_asyncStreamThreadCriticalSection.Leave();
			}
			return ar;
		}

		public override int EndRead(IAsyncResult asyncResult)
		{
			if (_closed)
				return 0;
			AsyncResultImpl ar = asyncResult as AsyncResultImpl;
			
			if (ar == null)
				throw new ArgumentNullException("asyncResult");
			
			_asyncStreamThreadCriticalSection.Enter();
			ardict.Remove(ar);
			bool endXxxCalled = ar.EndCalled;
			ar.EndCalled = true;
			_asyncStreamThreadCriticalSection.Leave();
			
			if (ar.IsWrite)
				throw new ArgumentException( "asyncResult");
			if (endXxxCalled)   
				throw new InvalidOperationException("asyncResult");
			if (ar.Exception != null)
				throw ar.Exception;
			if (!ar.IsCompleted) //hasn't finished yet
			{
				ar.IsCompleted = true;
				ar.CompletedSynchronously = true;
				ar.BytesRead = Read(ar.Buffer, ar.Offset, ar.Count);
				ar.SetAsyncWaitHandle();
				if (ar.Callback != null) ar.Callback(ar);
			}
			
			return ar.BytesRead;
		}

		/// <summary>
		/// Seeking is not supported.
		/// </summary>
		/// <param name="offset">long.</param>
		/// <param name="origin">SeekOrigin.</param>
		/// <returns>long.</returns>
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new Exception(string.Format("{0} does not support seeking", GetType().FullName));
		}
		public override void SetLength(long value)
		{
			throw new Exception(string.Format("{0} does not support SetLength", GetType().FullName));
		}
		public override void Write(byte[] buffer, int offset, int count)
		{
			if (_closed)
				return;
			try
			{
				_asyncStreamThreadCriticalSection.Enter();
				InternalStream.Write(buffer, offset, count);
			}
			catch (ThreadAbortException e)
			{
                if (InitialParametersClass.IsShowExtraDevEnabled)
				    ErrorLog.Exception("AsyncStream: Write ",e);
			}
			catch (Exception ex)
			{
				ErrorLog.Error("AsyncStream: Write " + ex.ToString());
				throw;
			}
			finally
			{
				ProcessReads();
				_asyncStreamThreadCriticalSection.Leave();
			}
		}

		public void Write(IntPtr buffer, int offset, int count)
		{
			if (_closed)
				return;
			try
			{
				_asyncStreamThreadCriticalSection.Enter();
			    for (int i = offset; i < offset + count; i++)
					InternalStream.WriteByte(System.Runtime.InteropServices.Marshal.ReadByte(buffer, i));
			}
			catch (ThreadAbortException e)
			{
                if (InitialParametersClass.IsShowExtraDevEnabled)
				    ErrorLog.Exception("AsyncStream: Write ",e);
			}
			catch (Exception ex)
			{
				ErrorLog.Error("AsyncStream: Write " + ex.ToString());
				throw;
			}
			finally
			{
				ProcessReads();
				_asyncStreamThreadCriticalSection.Leave();
			}
		}

		#endregion

		private void ProcessReads()
		{
			if (_syncRead)
			{
				_dataNowEvent.Set();
				return;
			}
			if (ardict.Count == 0)
				return;
			foreach (IAsyncResult sar in ardict.Keys)
			{
                AsyncResultImpl ar = ardict[sar];
                if (!ar.IsCompleted)
                {
                    if ((_readPosition < InternalStream.Position) || Eos)
                    {
                        if (_readPosition < InternalStream.Position)
                        {
                            long lastPos = InternalStream.Position;
                            InternalStream.Position = _readPosition;
                            ar.BytesRead = InternalStream.Read(ar.Buffer, ar.Offset, ar.Count);
                            _readPosition = InternalStream.Position;
                            InternalStream.Position = lastPos;
                        }
                        else
                        {
                            //eos, clear stream
                            if (InternalStream.Length > 0)
                                ResetStream();
                            ar.BytesRead = 0;
                        }
                        ar.IsCompleted = true;
                        ar.SetAsyncWaitHandle();
                        if (ar.Callback != null)
                            CrestronThreadPool.QueueUserWorkItem(state =>
                                {
                                    if (state == null) return;
                                    var cb = ((AsyncResultImpl)state).Callback;
                                    if (cb != null) cb((IAsyncResult)state);
                                },
                                ar);
                        continue;
                    }
                    if (InternalStream.Length <= 0)
                        break;
                    ResetStream();
                    break;
                }
			}
		}
	}
}
