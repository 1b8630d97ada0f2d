/*
 * Extends the certificate wrapper to .NET X509Certificate2 objects, adding chain verification and
 * X509Certificate2 text output. Every constructor stores an X509Certificate2 as the inner object,
 * and the casts in ToString and Verify rely on that.
 */
using System;
using Crestron.SimplSharp;

using Crestron.SimplSharp.Cryptography;

namespace Crestron.SimplSharp.Cryptography.X509Certificates
{
	public class X509Certificate2 : X509Certificate
	{
		internal X509Certificate2(System.Security.Cryptography.X509Certificates.X509Certificate2 x509certificate2) : base(x509certificate2)
		{
		}

        public X509Certificate2(byte[] rawData) :
            base(new System.Security.Cryptography.X509Certificates.X509Certificate2(rawData))
        {
        }

        public X509Certificate2(IntPtr handle) :
            base(new System.Security.Cryptography.X509Certificates.X509Certificate2(handle))
        {
        }

		public override string ToString()
		{
			return ((System.Security.Cryptography.X509Certificates.X509Certificate2)_x509certificate).ToString();
		}

		public override string ToString(bool verbose)
		{
			return ((System.Security.Cryptography.X509Certificates.X509Certificate2)_x509certificate).ToString(verbose);
		}

        /// <summary>
        /// Returns false rather than throwing when the chain does not validate. Exceptions raised
        /// during verification pass through without conversion.
        /// </summary>
        public bool Verify()
        {
            return ((System.Security.Cryptography.X509Certificates.X509Certificate2)_x509certificate).Verify();
        }
	}
}
