/*
 * Provides the lookup that keeps collection wrappers stable. The first request for a .NET
 * certificate creates a wrapper and stores it, and later requests return that same stored object.
 */
using Crestron.SimplSharp.Cryptography.X509Certificates;
using System.Collections.Generic;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Cryptography;

namespace Crestron.SimplSharp.Cryptography.X509Certificates
{
     static class DictionaryExtensions
    {
        internal static X509Certificate GetOrCreateValue(this Dictionary<System.Security.Cryptography.X509Certificates.X509Certificate, X509Certificate> dict, System.Security.Cryptography.X509Certificates.X509Certificate key)
        {
            X509Certificate ret;
            if (!dict.ContainsKey(key))
            {
                // An X509Certificate2 gets an X509Certificate2 wrapper, so callers such as the
                // X509Certificate2Collection indexer can cast the result.
                if (key is System.Security.Cryptography.X509Certificates.X509Certificate2)
                    ret = new X509Certificate2((System.Security.Cryptography.X509Certificates.X509Certificate2)key);
                else
                    ret = new X509Certificate(key);
                dict[key] = ret;
            }
            else
                ret = dict[key];

            return ret;
        }
    }
}
