/*
 * Defines the platform CryptographicException and the internal extension methods that map standard
 * .NET I/O, XML and cryptographic exceptions to platform types. Wrapper members catch a failure
 * and call LogAndProcessException, which may log it, maps it through ProcessException and returns
 * the result for the caller to throw. Exceptions of any other type come back unchanged.
 */
using System;
using Crestron.SimplSharp;

namespace Crestron.SimplSharp.Cryptography.X509Certificates
{
    public class CryptographicException : SystemException
	{
        public CryptographicException()
        {
        }

		/// <summary>
		/// Uses the message that the .NET exception builds for the HRESULT; the .NET exception
		/// itself is discarded.
		/// </summary>
		public CryptographicException(int hr) :
			base(new System.Security.Cryptography.CryptographicException(hr).Message)
		{
		}

		public CryptographicException(string message) :
			base(message)
		{
		}

		public CryptographicException(string message, Exception inner) :
			base(message, inner)
		{
		}

		/// <summary>
		/// The .NET exception formats format with insert, and only the resulting message is kept.
		/// </summary>
		public CryptographicException(string format, string insert) :
			base(new System.Security.Cryptography.CryptographicException(format, insert).Message)
		{
		}
	}
}

namespace Crestron.SimplSharp
{
	// A helper function for converting exceptions
	internal static class SystemExceptionExtensions
	{
		/// <summary>
		/// Keeps the message and the inner exception, if there is one, but not the original
		/// exception or its stack trace.
		/// </summary>
		internal static Cryptography.X509Certificates.CryptographicException GetCrestronException(this System.Security.Cryptography.CryptographicException ex)
		{
			var inner = ex.InnerException;
			if (inner != null)
			{
				return new Cryptography.X509Certificates.CryptographicException(ex.Message, inner);
			}
			return new Cryptography.X509Certificates.CryptographicException(ex.Message);
		}

		internal static CrestronIO.IOException GetCrestronException(this System.IO.IOException ex)
		{
			return new CrestronIO.IOException(ex);
		}

		internal static CrestronIO.DirectoryNotFoundException GetCrestronException(this System.IO.DirectoryNotFoundException ex)
		{
			return new CrestronIO.DirectoryNotFoundException(ex);
		}

		internal static CrestronIO.FileNotFoundException GetCrestronException(this System.IO.FileNotFoundException ex)
		{
			return new CrestronIO.FileNotFoundException(ex);
		}

		internal static CrestronIO.EndOfStreamException GetCrestronException(this System.IO.EndOfStreamException ex)
		{
			return new CrestronIO.EndOfStreamException(ex);
		}

		internal static CrestronIO.PathTooLongException GetCrestronException(this System.IO.PathTooLongException ex)
		{
			return new CrestronIO.PathTooLongException(ex);
		}

		internal static XmlException GetCrestronException(this System.Xml.XmlException ex)
		{
			return new XmlException(ex);
		}

		/// <summary>
		/// DirectoryNotFound, FileNotFound, EndOfStream and PathTooLong all derive from
		/// IOException, so they are tested first inside the IOException branch. Testing the general
		/// case first would map each of them to a plain IOException.
		/// </summary>
		internal static System.Exception ProcessException(this System.Exception Ex)
		{
			if (Ex is System.IO.IOException)
			{
				if (Ex is System.IO.DirectoryNotFoundException)
					return GetCrestronException((System.IO.DirectoryNotFoundException)Ex);
				if (Ex is System.IO.FileNotFoundException)
					return GetCrestronException((System.IO.FileNotFoundException)Ex);
				if (Ex is System.IO.EndOfStreamException)
					return GetCrestronException((System.IO.EndOfStreamException)Ex);
				if (Ex is System.IO.PathTooLongException)
					return GetCrestronException((System.IO.PathTooLongException)Ex);
				return GetCrestronException((System.IO.IOException)Ex);
			}

			if (Ex is System.Xml.XmlException)
				return GetCrestronException((System.Xml.XmlException)Ex);

			if (Ex is System.Security.Cryptography.CryptographicException)
				return GetCrestronException((System.Security.Cryptography.CryptographicException)Ex);
			else
				return Ex;
		}

		/// <summary>
		/// Logging happens only when the extra-output setting is on, but the converted exception is
		/// returned either way, which is why callers write throw ex.LogAndProcessException(...).
		/// format is combined with args through string.Format.
		/// </summary>
		internal static System.Exception LogAndProcessException(this System.Exception Ex, string format, params object[] args)
		{
			if (InitialParametersClass.IsShowExtraEnabled)
				ErrorLog.Exception(string.Format(format, args), Ex);

			return ProcessException(Ex);
		}
	}
}
