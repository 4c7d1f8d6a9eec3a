using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Telsarel.Tests.Communication
{
    /// <summary>
    /// Test set-up for the packet stack: puts TestData/signing.pfx (a self-signed certificate made with
    /// openssl for these tests; App.config names its thumbprint) in the LocalMachine "My" store, where
    /// EncryptionLayer looks for the signing certificate, and hands out free loopback ports.
    /// </summary>
    internal static class SigningCertificate
    {
        private static readonly object Sync = new object();
        private static bool _installed;

        public static void Install()
        {
            lock (Sync)
            {
                if (_installed)
                {
                    return;
                }
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Communication", "TestData", "signing.pfx");
                var cert = new X509Certificate2(path, "telsarel-tests",
                    X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                // The same store EncryptionLayer opens (Mono names it "MY", and its file names are case-sensitive).
                var store = new X509Store(StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                try
                {
                    if (store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false).Count == 0)
                    {
                        store.Add(cert);
                    }
                    // Mono's store keeps only the certificate. It finds the private key of a machine
                    // store certificate in the machine key container named by Mono.Security's hash of
                    // the certificate, so the key is put there.
                    var monoCertificateType = Type.GetType("Mono.Security.X509.X509Certificate, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
                    if (Type.GetType("Mono.Runtime") != null && monoCertificateType != null)
                    {
                        var monoCertificate = Activator.CreateInstance(monoCertificateType, cert.RawData);
                        var hash = (byte[])monoCertificateType.GetProperty("Hash").GetValue(monoCertificate);
                        var container = new CspParameters { KeyContainerName = BitConverter.ToString(hash).Replace("-", ""), Flags = CspProviderFlags.UseMachineKeyStore };
                        using (var old = new RSACryptoServiceProvider(container))
                        {
                            old.PersistKeyInCsp = false;
                        }
                        using (var key = new RSACryptoServiceProvider(container))
                        {
                            key.ImportParameters(((RSA)cert.PrivateKey).ExportParameters(true));
                            key.PersistKeyInCsp = true;
                        }
                    }
                }
                finally
                {
                    store.Close();
                }
                _installed = true;
            }
        }
    }
}
