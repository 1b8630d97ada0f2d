/*
 * Tests the certificate, collection and store wrappers against certificate files in the test certs
 * folder. Der turns each file into DER bytes, so every wrapper is built from raw bytes whether the
 * file is PEM or DER.
 */
using System;
using System.IO;
using System.Linq;
using Crestron.SimplSharp.Cryptography.X509Certificates;
using Xunit;
using StoreName = System.Security.Cryptography.X509Certificates.StoreName;
using StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation;
using X509FindType = System.Security.Cryptography.X509Certificates.X509FindType;

namespace SimplSharpCore.Tests
{
    public class X509Tests
    {
        public X509Tests() { TestHost.Start(); }

        /// <summary>
        /// Returns the file unchanged when it has no PEM marker. Otherwise it decodes the base64
        /// between the marker's end (27 characters after its start) and the next "-----END".
        /// Convert.FromBase64String skips the line breaks, and only the first certificate in a file
        /// is read.
        /// </summary>
        static byte[] Der(string name)
        {
            byte[] data = File.ReadAllBytes(Path.Combine(LoopbackServer.Certs, name));
            string text = System.Text.Encoding.ASCII.GetString(data);
            int start = text.IndexOf("-----BEGIN CERTIFICATE-----");
            if (start < 0) return data;
            start += 27;
            return Convert.FromBase64String(text.Substring(start, text.IndexOf("-----END", start) - start));
        }

        [Fact]
        public void CertificateGivesItsFieldsAndDeviceFields()
        {
            // The device accessors read the extra fields from the test certificate, and
            // GetKeyAlgorithm gives the dotted OID of the key type. A certificate without those
            // fields, such as server.pem, returns null from GetDeviceID.
            var cert = new X509Certificate2(Der("client.der"));
            Assert.Equal("CN=Test device, O=Test", cert.GetName());
            Assert.Equal("CN=Test CA", cert.GetIssuerName());
            Assert.Equal("EF414DEFA6F55BDDEA8304AEA972BD619A297AD7", cert.GetCertHashString());
            Assert.Equal("1234ABCD", cert.GetSerialNumberString());
            Assert.Contains("2126", cert.GetExpirationDateString());
            Assert.Equal("1.2.840.113549.1.1.1", cert.GetKeyAlgorithm());
            Assert.Equal(270, cert.GetPublicKey().Length);
            Assert.Equal(new[] { "DEV-0042", "scope-7", "Maker", "MODEL-3", "Test device", "SN123456", "00:11:22:33:44:55" },
                new[] { cert.GetDeviceID(), cert.GetIDScope(), cert.GetManufacturer(), cert.GetModel(), cert.GetDescription(), cert.GetSerial(), cert.GetMAC() });
            Assert.Null(new X509Certificate(Der("server.pem")).GetDeviceID());
        }

        [Fact]
        public void CertificatesAreEqualByContent()
        {
            // Equals compares content, so a second instance built from the same bytes is equal and
            // a different certificate is not.
            var cert = new X509Certificate(Der("client.der"));
            Assert.True(cert.Equals((object)cert));
            Assert.True(cert.Equals((object)new X509Certificate(Der("client.der"))));
            Assert.False(cert.Equals((object)new X509Certificate(Der("ca.pem"))));
        }

        [Fact]
        public void CollectionsAddFindRemoveAndEnumerate()
        {
            var device = new X509Certificate2(Der("client.der"));
            var ca = new X509Certificate2(Der("ca.pem"));
            var list = new X509Certificate2Collection(new[] { device });
            list.Add(ca);
            // validOnly is false, so the untrusted test CA is still found by its subject name.
            X509Certificate2Collection found = list.Find(X509FindType.FindBySubjectName, "Test CA", false);
            Assert.Equal(ca, Assert.Single(found.Cast<X509Certificate2>()));
            list.Remove(device);
            // After Remove, the one certificate left is the very ca instance that was added, not a
            // copy.
            Assert.Same(ca, Assert.Single(list.Cast<X509Certificate2>()));
        }

        [Fact]
        public void StoreOpensAnExistingStoreOnly()
        {
            // Opening a store name that does not exist throws CryptographicException instead of
            // creating the store. Every root in the machine Root store has the same subject and
            // issuer.
            Assert.Throws<CryptographicException>(() => new X509Store("absent", StoreLocation.CurrentUser).Open());
            var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            store.Open();
            X509Certificate2Collection roots = store.Certificates;
            Assert.NotEmpty(roots);
            Assert.All(roots.Cast<X509Certificate2>(), root => Assert.Equal(root.GetName(), root.GetIssuerName()));
            store.Close();
        }
    }
}
