/*
 * Enumerates a platform certificate collection by walking the enumerator of the inner .NET
 * collection and mapping each .NET certificate back through the collection's wrapper cache.
 * Enumeration therefore yields the same wrapper objects that indexing returns.
 */
using System.Collections;
using Crestron.SimplSharp;

namespace Crestron.SimplSharp.Cryptography.X509Certificates
{
	internal class X509CertificateEnumerator : IEnumerator
	{
        internal X509CertificateCollection _x509certificatecollection;
		internal System.Security.Cryptography.X509Certificates.X509CertificateCollection.X509CertificateEnumerator _x509certificateenumerator;
		
		internal System.Security.Cryptography.X509Certificates.X509CertificateCollection.X509CertificateEnumerator InnerObject
		{
			get { return _x509certificateenumerator; }
			set { _x509certificateenumerator = value; }
		}

		public X509CertificateEnumerator(X509CertificateCollection mappings)
		{
            _x509certificatecollection = mappings;
			_x509certificateenumerator = mappings.InnerObject.GetEnumerator();
		}

		public object Current 
		{
    		// The internal indexer creates and caches a wrapper when this certificate does not
    		// have one yet.
    		get { return _x509certificatecollection[_x509certificateenumerator.Current]; }
    	}
        
        public bool MoveNext()
        {
        	return _x509certificateenumerator.MoveNext();
        }

        public void Reset()
        {
            _x509certificateenumerator.Reset();
		}
	}
}
