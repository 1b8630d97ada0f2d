/*
 * Wraps a .NET X509Certificate so platform code can use it, forwarding most calls to the inner
 * object and converting exceptions from the byte constructor and several getters into platform
 * exception types through LogAndProcessException. It also reads vendor device fields from
 * certificate extensions. Each Get accessor checks its cached field and, if that field is null,
 * calls GetCrestronExtensions. That method parses the raw certificate bytes into a native handle,
 * fills every field that is still empty in one pass, and then frees the handle. A field whose
 * extension is absent stays null, so asking for it again repeats the whole parse.
 */
using System;
using System.Runtime.InteropServices;
using Crestron.SimplSharp;

using Crestron.SimplSharp.Cryptography;


namespace Crestron.SimplSharp.Cryptography.X509Certificates
{
	public class X509Certificate
	{
		#region Wrapped around .Net version

		/// <summary>
		/// The wrapped certificate that every forwarding member reads; subclasses and the
		/// collection types reach it directly or through InnerObject.
		/// </summary>
		internal System.Security.Cryptography.X509Certificates.X509Certificate _x509certificate;
		
		internal System.Security.Cryptography.X509Certificates.X509Certificate InnerObject
		{
			get { return _x509certificate; }
			set { _x509certificate = value; }
		}

		/// <summary>
		/// Stores the given .NET certificate by reference; X509Certificate2 and the collections'
		/// wrapper cache build wrappers this way.
		/// </summary>
		internal X509Certificate(System.Security.Cryptography.X509Certificates.X509Certificate x509certificate)
		{
			_x509certificate = x509certificate;
		}

        /// <summary>
        /// A failure while parsing data is logged when extra logging is on, then rethrown as the
        /// converted exception, so malformed bytes surface as the platform CryptographicException
        /// rather than the .NET one.
        /// </summary>
        public X509Certificate(byte[] data)
        {
            try
            {
			    _x509certificate = new System.Security.Cryptography.X509Certificates.X509Certificate(data);
            }

            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to create X509Certificate object."); 
            }
		}

        public IntPtr Handle {
            get { return _x509certificate.Handle; }
        }

        public override bool Equals(object obj) { return obj is X509Certificate && Equals((X509Certificate)obj); }

        public virtual bool Equals(X509Certificate other)
        {
			// Compares the inner certificates; other must not be null, because its InnerObject is
			// read directly.
			return _x509certificate.Equals(other.InnerObject);
		}

		public virtual byte[] GetCertHash()
        {
			return _x509certificate.GetCertHash();
		}
        
        public virtual string GetCertHashString()
        {
			return _x509certificate.GetCertHashString();
		}

        public virtual string GetEffectiveDateString()
        {
			return _x509certificate.GetEffectiveDateString();
		}

        public virtual string GetExpirationDateString()
        {
			return _x509certificate.GetExpirationDateString();
		}

        public virtual string GetFormat()
        {
			return _x509certificate.GetFormat();
		}

        public override int GetHashCode()
        {
			return _x509certificate.GetHashCode();
		}

        public virtual string GetIssuerName()
        {
			try
            {
				return _x509certificate.GetIssuerName();
            } catch (Exception ex) {
                throw ex.LogAndProcessException("Unable to GetIssuerName of X509Certificate object."); 
            }
		}

		public virtual string GetKeyAlgorithm()
        {
			try
            {
				return _x509certificate.GetKeyAlgorithm();
			} 
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to GetKeyAlgorithm of X509Certificate object."); 
            }
		}

		public virtual byte[] GetKeyAlgorithmParameters()
        {
			try
            {
				return _x509certificate.GetKeyAlgorithmParameters();
            } catch (Exception ex) {
                throw ex.LogAndProcessException("Unable to GetKeyAlgorithmParameters of X509Certificate object."); 
            }
		}

		public virtual string GetKeyAlgorithmParametersString()
        {
			try
            {
				return _x509certificate.GetKeyAlgorithmParametersString();
            } catch (Exception ex) {
                throw ex.LogAndProcessException("Unable to GetKeyAlgorithmParametersString of X509Certificate object."); 
            }
        }

		public virtual string GetName()
		{
			try
			{
				return _x509certificate.GetName();
			}
			catch (Exception ex)
			{
				throw ex.LogAndProcessException("Unable to GetName of X509Certificate object.");
            }
		}

		public virtual byte[] GetPublicKey()
		{
            try
            {
                return _x509certificate.GetPublicKey();
            } catch (Exception ex) {
                throw ex.LogAndProcessException("Unable to GetPublicKey of X509Certificate object."); 
            }
        }

		public virtual string GetPublicKeyString()
        {
			return _x509certificate.GetPublicKeyString();
		}

		public virtual byte[] GetRawCertData()
        {
			return _x509certificate.GetRawCertData();
		}

        public virtual string GetRawCertDataString()
        {
			return _x509certificate.GetRawCertDataString();
		}

		public virtual byte[] GetSerialNumber()
		{
            try
            {
			    return _x509certificate.GetSerialNumber();
            } catch (Exception ex) {
                throw ex.LogAndProcessException("Unable to GetSerialNumber of X509Certificate object."); 
            }
		}

        public virtual string GetSerialNumberString()
        {
			return _x509certificate.GetSerialNumberString();
		}

		public void Reset() { _x509certificate.Reset(); }

		public override string ToString()
		{
			return _x509certificate.ToString();
		}

		public virtual string ToString(bool fVerbose)
		{
			return _x509certificate.ToString(fVerbose);
		}

		#endregion // Wrapped around .Net version

		/// <summary>
		/// Cached extension values filled lazily by GetCrestronExtensions; null means the value has
		/// not been read yet or the certificate does not carry it.
		/// </summary>
		private string _deviceID;
		private string _manufacturer;
		private string _model;
		private string _serial;
		private string _mac;
		private string _idScope;
		private string _description;

		/// <summary>
		/// Fills every still-null field from one decode, so the first accessor call usually serves
		/// all the others. If decoding yields a zero handle, nothing is filled and nothing is
		/// freed.
		/// </summary>
		private void GetCrestronExtensions()
		{
			byte[] rawCert = _x509certificate.GetRawCertData();

			GCHandle pinned = GCHandle.Alloc(rawCert, GCHandleType.Pinned);
			IntPtr rawPtr = pinned.AddrOfPinnedObject();
			IntPtr crt = CrestronFileTransferClient.d2i_X509(IntPtr.Zero, ref rawPtr, (uint)rawCert.Length);
			pinned.Free();
			if (crt != IntPtr.Zero)
			{
				if (_deviceID == null)
					_deviceID = GetExtension(crt, "1.3.6.1.4.1.3212.21.1.1");

				if (_manufacturer == null)
					_manufacturer = GetExtension(crt, "1.3.6.1.4.1.3212.21.1.3");

				if (_model == null)
					_model = GetExtension(crt, "1.3.6.1.4.1.3212.21.1.4");

				if (_serial == null)
					_serial = GetExtension(crt, "1.3.6.1.4.1.3212.21.1.8");

				if (_mac == null)
					_mac = GetExtension(crt, "1.3.6.1.4.1.3212.21.1.9");

				if (_idScope == null)
					_idScope = GetExtension(crt, "1.3.6.1.4.1.3212.21.1.2");

				if (_description == null)
					_description = GetExtension(crt, "1.3.6.1.4.1.3212.21.1.7");

				// Freed only after all lookups have finished, because each GetExtension call reads
				// through this handle.
				CrestronFileTransferClient.X509_free(crt);
			}
		}

		/// <summary>
		/// Builds an OID object from dotted text, finds the first matching extension and returns
		/// its data as ASCII. It returns null when the OID object cannot be built, the extension is
		/// missing or its data is empty. The OID object is freed before returning whenever it was
		/// created.
		/// </summary>
		private string GetExtension(IntPtr crt, string nid)
		{
			string ext = null;

			IntPtr nidObj = CrestronFileTransferClient.OBJ_txt2obj(nid, 1);
			if (nidObj != IntPtr.Zero)
			{
				// Passing -1 starts the search at the first extension; a negative result means no
				// match, which leaves ext null.
				int extindex = CrestronFileTransferClient.X509_get_ext_by_OBJ(crt, nidObj, -1);
				if (extindex >= 0)
				{
					IntPtr x509Ext = CrestronFileTransferClient.X509_get_ext(crt, extindex);
					if (x509Ext != IntPtr.Zero)
					{
						IntPtr extData = CrestronFileTransferClient.X509_EXTENSION_get_data(x509Ext);
						// Copies the native string header into asn1_string_st, whose field order
						// and types must match the memory that extData points to.
						asn1_string_st asn = (asn1_string_st)Marshal.PtrToStructure(extData, typeof(asn1_string_st));
						if (asn.length > 0)
						{
							byte[] extBytes = new byte[asn.length];
							Marshal.Copy(asn.data, extBytes, 0, asn.length);
							// The first two data bytes are skipped, so a 12-byte value gives a
							// 10-character string built from bytes 2 to 11. Under ASCII decoding,
							// bytes above 127 become '?'.
							ext = System.Text.Encoding.ASCII.GetString(extBytes, 2, asn.length-2);
						}
					}
				}

				CrestronFileTransferClient.ASN1_OBJECT_free(nidObj);
			}

			return ext;
		}

		/// <summary>
		/// Each accessor below returns its cached value and triggers a parse only while that value
		/// is still null.
		/// </summary>
		public string GetDeviceID()
		{
			if (_deviceID == null)
				GetCrestronExtensions();

			return _deviceID;
		}
		public string GetManufacturer()
		{
			if (_manufacturer == null)
				GetCrestronExtensions();

			return _manufacturer;
		}
		public string GetModel()
		{
			if (_model == null)
				GetCrestronExtensions();

			return _model;
		}
		public string GetSerial()
		{
			if (_serial == null)
				GetCrestronExtensions();

			return _serial;
		}
		public string GetMAC()
		{
			if (_mac == null)
				GetCrestronExtensions();

			return _mac;
		}
		public string GetIDScope()
		{
			if (_idScope == null)
				GetCrestronExtensions();

			return _idScope;
		}
		public string GetDescription()
		{
			if (_description == null)
				GetCrestronExtensions();

			return _description;
		}

		/// <summary>
		/// Managed mirror of the native string header read in GetExtension; only length and data
		/// are used.
		/// </summary>
		private struct asn1_string_st
		{
			public int length;
			public int type;
			public IntPtr data;
			public int flags;
		};
	}
}
