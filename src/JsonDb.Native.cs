using System;
using System.Runtime.InteropServices;

namespace Crestron.SimplSharp
{
	public static partial class JsonDb
	{
		/// <summary>
		/// Copies the string as NUL-terminated UTF-8 into unmanaged memory that the caller frees with Marshal.FreeHGlobal.
		/// </summary>
		private static void StringToHGlobalUTF8(string s, out IntPtr pString)
		{
			byte[] bytes = _Utf8Encoding.GetBytes(s);
			pString = Marshal.AllocHGlobal(bytes.Length + 1);
			Marshal.Copy(bytes, 0, pString, bytes.Length);
			Marshal.WriteByte(pString, bytes.Length, 0);
		}

		private partial class SubscriberClass
		{
			/// <summary>
			/// Called by the native library with the changed JSON as NUL-terminated UTF-8; hands it on to the user's callback.
			/// </summary>
			private void WrapperCallback(IntPtr json)
			{
				try
				{
					int length = NativeInterop.CoreDLL.strlen(json);
					byte[] data = new byte[length];
					Marshal.Copy(json, data, 0, length);
					Usercallback(_Utf8Encoding.GetString(data, 0, length));
				}
				catch (Exception e)
				{
					ErrorLog.Exception("Exception in JsonDb subscription callback", e);
				}
			}
		}
	}
}
