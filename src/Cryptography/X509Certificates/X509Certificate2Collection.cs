/*
 * Narrows the certificate collection to X509Certificate2 wrappers and adds Find and range removal.
 * Most members forward to the base collection, which maintains both the inner .NET list and the
 * wrapper dictionary.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Cryptography.X509Certificates;

namespace Crestron.SimplSharp.Cryptography.X509Certificates
{
	public class X509Certificate2Collection : X509CertificateCollection
	{
        internal X509Certificate2 this[System.Security.Cryptography.X509Certificates.X509Certificate2 key]
        {
            get
            {
                return (X509Certificate2)_dict.GetOrCreateValue(key);
            }
        }

        internal X509Certificate2Collection(System.Security.Cryptography.X509Certificates.X509Certificate2Collection x509certificate2collection) : base(x509certificate2collection) {  }
        
        public X509Certificate2Collection() { }

        public X509Certificate2Collection(X509Certificate2 certificate) : base(certificate) {  }

        public X509Certificate2Collection(X509Certificate2[] certificates) : base(certificates) { }

		public X509Certificate2Collection(X509Certificate2Collection certificates) : base(certificates) { }

		public new X509Certificate2 this[int index]
		{
			get 
			{ 
				// Returns null rather than throwing when the element's wrapper is a plain
				// X509Certificate.
				return base[index] as X509Certificate2;
			}

			set
			{ 
				base[index] = value;
			}
		}

		public int Add(X509Certificate2 certificate)
		{
		    return base.Add(certificate);
		}

		public void AddRange(X509Certificate2[] certificates)
		{
            base.AddRange(certificates);
		}

		public void AddRange(X509Certificate2Collection certificates)
		{
            base.AddRange(certificates);
		}

		public bool Contains(X509Certificate2 certificate)
		{
            return base.Contains(certificate);
        }

		public X509Certificate2Collection Find(X509FindType findType, object findValue, bool validOnly)
		{
			// Find runs on the inner .NET collection, and its result is wrapped in a new
			// collection whose wrappers are created fresh rather than taken from this one.
			return new X509Certificate2Collection(new System.Security.Cryptography.X509Certificates.X509Certificate2Collection(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<System.Security.Cryptography.X509Certificates.X509Certificate2>(InnerObject))).Find(findType, findValue, validOnly));
		}

		public void Insert(int index, X509Certificate2 certificate)
		{
            base.Insert(index, certificate);
		}

		public void Remove(X509Certificate2 certificate)
		{
            base.Remove(certificate);
		}

		public void RemoveRange(X509Certificate2[] certificates)
		{
			// Items are removed one at a time, so an item that is not present makes the inner list
			// throw after the earlier items are already gone.
			foreach (var item in certificates) 
            { 
                Remove(item);
            }
		}

		public void RemoveRange(X509Certificate2Collection certificates)
		{
			// The foreach cast assumes that every wrapper yielded by certificates is an
			// X509Certificate2.
			foreach (X509Certificate2 item in certificates) 
            { 
                Remove(item);
            }
		}
	}
}
