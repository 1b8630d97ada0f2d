/*
 * Keeps a .NET certificate collection together with a dictionary that maps each inner .NET
 * certificate to the platform wrapper standing for it. Additions write to both. Reads go through
 * GetOrCreateValue, which rebuilds a missing wrapper. The inner list decides order, count and
 * membership, and the dictionary only keeps wrapper identity stable. The enumerator and
 * X509Certificate2Collection share this same dictionary.
 */
using System;
using System.Collections;
using Crestron.SimplSharp;
using System.Linq;
using System.Collections.Generic;

namespace Crestron.SimplSharp.Cryptography.X509Certificates
{
    public class X509CertificateCollection : IList
    {
        /// <summary>
        /// Keyed by the inner certificate using its Equals and GetHashCode, so equal certificates
        /// held at two indexes share one wrapper.
        /// </summary>
        internal Dictionary<System.Security.Cryptography.X509Certificates.X509Certificate, X509Certificate> _dict;
        internal System.Security.Cryptography.X509Certificates.X509CertificateCollection _x509certificatecollection;

        internal System.Security.Cryptography.X509Certificates.X509CertificateCollection InnerObject
        {
            get { return _x509certificatecollection; }
            set { _x509certificatecollection = value; }
        }

        internal X509Certificate this[System.Security.Cryptography.X509Certificates.X509Certificate key] {
            get {
                return _dict.GetOrCreateValue(key);
            }
        }

        internal X509CertificateCollection(System.Security.Cryptography.X509Certificates.X509CertificateCollection x509certificatecollection) 
        {
            _dict = new Dictionary<System.Security.Cryptography.X509Certificates.X509Certificate, X509Certificate>();
            _x509certificatecollection = x509certificatecollection; 
        }

		internal X509CertificateCollection(X509Certificate x509certificate) : this(new X509Certificate[] { x509certificate }) 
        { 
        }

        public X509CertificateCollection() 
        {
            _dict = new Dictionary<System.Security.Cryptography.X509Certificates.X509Certificate, X509Certificate>();
            _x509certificatecollection = new System.Security.Cryptography.X509Certificates.X509CertificateCollection();
        }

        public X509CertificateCollection(X509Certificate[] value)
        {
            // ToDictionary throws ArgumentException when two elements have equal inner
            // certificates, and a null element throws as well; in both cases no fields are set.
            _dict = value.ToDictionary(c => c.InnerObject);
            _x509certificatecollection = new System.Security.Cryptography.X509Certificates.X509CertificateCollection(_dict.Keys.ToArray());
        }

        public X509CertificateCollection(X509CertificateCollection value)
        {
            // Copies both the list and the dictionary, so later changes to either collection leave
            // the other alone, while the wrapper objects themselves stay shared.
            _dict = new Dictionary<System.Security.Cryptography.X509Certificates.X509Certificate, X509Certificate>(value._dict);
            _x509certificatecollection = new System.Security.Cryptography.X509Certificates.X509CertificateCollection(value.InnerObject);
        }

		public X509Certificate this[int index] {
            get {
                return _dict.GetOrCreateValue(_x509certificatecollection[index]);
            }
            set
            {
                // The mapping for the element currently at index is dropped before the new
                // certificate is stored there and mapped to its wrapper.
                _dict.Remove(_x509certificatecollection[index]);
                if (value == null) return;
                _x509certificatecollection[index] = value.InnerObject;
                _dict[value.InnerObject] = value;
            }
        }

        public int Add(X509Certificate value)
        {
            // A null wrapper is ignored and -1 is returned, which is never a valid index.
            if (value == null) return -1;
            var ret = _x509certificatecollection.Add(value.InnerObject);
            _dict[value.InnerObject] = value;
            return ret;
        }

		public void AddRange(X509Certificate[] value)
		{
            // The values pass through a dictionary first, so equal certificates in value throw
            // before anything is added.
            var d = value.ToDictionary(c => c.InnerObject);
            _x509certificatecollection.AddRange(d.Keys.ToArray());
            foreach (var pair in d)
                _dict[pair.Key] = pair.Value;
		}

		public void AddRange(X509CertificateCollection value)
		{
            _x509certificatecollection.AddRange(value.InnerObject);
            // Copies value's wrappers in so their identity carries over; an entry for a
            // certificate already mapped overwrites the earlier wrapper.
            foreach (var pair in value._dict)
                _dict[pair.Key] = pair.Value;
		}

        public bool Contains(X509Certificate value)
        {
            if (value == null) return false;
            // Membership is decided by the inner list's comparison of .NET certificates, not by
            // wrapper reference.
            return _x509certificatecollection.Contains(value.InnerObject);
        }

		/// <summary>
		/// Routes through the explicit ICollection.CopyTo below.
		/// </summary>
		public void CopyTo(X509Certificate[] array, int index)
		{
            ((IList)this).CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
            return new X509CertificateEnumerator(this);
        }

		public override int GetHashCode()
		{
			return _x509certificatecollection.GetHashCode();
		}

		public int IndexOf(X509Certificate value)
		{
			if (value == null)
				return -1;

			return _x509certificatecollection.IndexOf(value.InnerObject);
		}

		public void Insert(int index, X509Certificate value)
		{
			if (value == null)
				return;

			_x509certificatecollection.Insert(index, value.InnerObject);
			_dict[value.InnerObject] = value;
		}

		public void Remove(X509Certificate value)
		{
			if (value == null)
				return;
			
            _x509certificatecollection.Remove(value.InnerObject);
			// If an equal certificate still sits at another index, it loses its mapping too; a
			// later read creates a new wrapper object for it.
			_dict.Remove(value.InnerObject);
		}

		object IList.this[int index]
		{
			get 
			{ 
				return this[index];  
			}

			set
			{ 
				this[index] = value as X509Certificate;
			}
		}

		public void RemoveAt(int index)
		{
			// The certificate is looked up before RemoveAt, because afterwards the index no longer
			// refers to it.
			_dict.Remove(_x509certificatecollection[index]);
			_x509certificatecollection.RemoveAt(index);
		}

		void IList.Remove(object value) 
		{
			Remove(value as X509Certificate);
		}

		void IList.Insert(int index, object value) 
		{
			Insert(index, value as X509Certificate);
		}

		int IList.IndexOf(object value) 
		{
			return IndexOf(value as X509Certificate);
		}

		bool IList.Contains(object value)
		{
			return Contains(value as X509Certificate);
		}

		public void Clear()
		{
            _x509certificatecollection.Clear();
			_dict.Clear();
		}

		int IList.Add(object value) 
		{
			return Add(value as X509Certificate);
		}

		public int Count 
		{ 
			get { return _x509certificatecollection.Count; }
		}

		bool IList.IsReadOnly 
		{ 
			get { return false; }
		}

		bool IList.IsFixedSize 
		{ 
			get { return false; }
		}

		bool ICollection.IsSynchronized 
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			// Synchronization goes through the inner .NET list.
			get { return _x509certificatecollection; }
		}

		void ICollection.CopyTo(Array array, int index)
		{
			// Takes a snapshot of the inner certificates, then writes each one's wrapper into
			// array from index onward, creating wrappers for any certificate without one. array
			// must have room and must accept X509Certificate values.
			var items = new System.Security.Cryptography.X509Certificates.X509Certificate[_x509certificatecollection.Count];
			_x509certificatecollection.CopyTo(items, 0);
			foreach (var item in items)
			{
				array.SetValue(_dict.GetOrCreateValue(item), index++);
			}
		}
	}
}
