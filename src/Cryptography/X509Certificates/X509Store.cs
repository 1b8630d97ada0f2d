/*
 * Wraps a .NET certificate store, forwarding its location and name and exposing its certificates
 * as a platform X509Certificate2Collection. Callers open the store with Open before reading
 * Certificates and release it with Close. Only Open converts failures into platform exceptions.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Crestron.SimplSharp;

namespace Crestron.SimplSharp.Cryptography.X509Certificates
{
	public sealed class X509Store
	{      
		internal System.Security.Cryptography.X509Certificates.X509Store _x509store;
		
		internal System.Security.Cryptography.X509Certificates.X509Store InnerObject
		{
			get { return _x509store; }
			set { _x509store = value; }
		}

		internal X509Store(System.Security.Cryptography.X509Certificates.X509Store x509store)
		{
			_x509store = x509store;
		}

		public X509Store()
        {
			_x509store = new System.Security.Cryptography.X509Certificates.X509Store();	  
		}

		public X509Store(StoreName storeName, StoreLocation storeLocation)
		{
			_x509store = new System.Security.Cryptography.X509Certificates.X509Store(storeName, storeLocation);	  
		}

		public X509Store(string storeName, StoreLocation storeLocation)
		{
			_x509store = new System.Security.Cryptography.X509Certificates.X509Store(storeName, storeLocation);	  
		}

		public X509Certificate2Collection Certificates
		{
			// Builds a new wrapper collection on every read, so two reads of this property do not
			// share wrapper objects for the same certificate.
			get { return new X509Certificate2Collection(_x509store.Certificates); }
		}

		public StoreLocation Location
        {
			get { return _x509store.Location; }
		}
        
        public string Name
        {
			get { return _x509store.Name; }
		}

        public void Close()
        {
        	_x509store.Close();
        }

        public void Open()
        {
            try
            {
                // OpenExistingOnly fails when the store does not exist instead of creating it, and
                // because no ReadWrite flag is given the store opens read-only.
                _x509store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
            }
            catch (Exception ex)
            {
                throw ex.LogAndProcessException("Unable to open certificate store. The store is unreadable.");
            }
        }
	}
}
