/*
 * Creates the certificates the add-in tests sign with and the temporary folder their files go in,
 * and undoes both in Dispose. The constructor makes a root, signs a leaf with it and adds a public
 * copy of the root to the current user's Root store, so chains from the leaf build. A separate
 * self-signed certificate is never added to the store. SignXml and MakeCab then sign manifests and
 * cab files with either certificate, and MakeCab calls external packing and signing tools.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Evritra.Voice.Utilities.Addin.Tests
{
    /// <summary>
    /// A test root, trusted in the CurrentUser Root store for the run, with a code-signing leaf
    /// under it, and an untrusted self-signed certificate; signs manifests and cabs with them.
    /// </summary>
    public sealed class SigningFixture : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("addin-tests").FullName;
        public readonly X509Certificate2 Trusted;
        public readonly X509Certificate2 Untrusted;
        /// <summary>
        /// The root without its private key; the same object is added to the store and later
        /// removed from it.
        /// </summary>
        private readonly X509Certificate2 root;

        public SigningFixture()
        {
            var now = DateTimeOffset.UtcNow;
            var rootRequest = NewRequest("CN=Addin Test Root", RSA.Create(2048));
            // Marks the root as a certificate authority, with no path-length limit and the
            // extension critical, so it can issue the leaf in a chain.
            rootRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            // Validity starts a day back so the certificate is already valid when used; the leaf's
            // ten days lie inside the root's thirty.
            var rootWithKey = rootRequest.CreateSelfSigned(now.AddDays(-1), now.AddDays(30));
            root = X509CertificateLoader.LoadCertificate(rootWithKey.RawData);

            var leafKey = RSA.Create(2048);
            // Create returns a certificate without the private key, which signing and PKCS#12
            // export both need, so the key is attached afterwards.
            Trusted = NewRequest("CN=Addin Test Signer", leafKey)
                .Create(rootWithKey, now.AddDays(-1), now.AddDays(10), new byte[] { 1, 2, 3, 4 })
                .CopyWithPrivateKey(leafKey);
            Untrusted = NewRequest("CN=Addin Untrusted Signer", RSA.Create(2048))
                .CreateSelfSigned(now.AddDays(-1), now.AddDays(10));

            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(root);
            }
        }

        public void Dispose()
        {
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(root);
            }
            // Deletes every folder made by NewFolder, along with the cabs and key files in them.
            Directory.Delete(Folder, true);
        }

        public string NewFolder()
        {
            // "N" formats the GUID as 32 hex digits with no dashes, giving a unique child of
            // Folder.
            return Directory.CreateDirectory(Path.Combine(Folder, Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// An enveloped signature whose reference is <paramref name="uri"/> ("" for the whole
        /// document), with the signer's certificate in KeyInfo.
        /// </summary>
        public static string SignXml(string xml, X509Certificate2 signer, string uri = "")
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml);
            var signedXml = new SignedXml(document) { SigningKey = signer.GetRSAPrivateKey() };
            var reference = new Reference(uri);
            // The enveloped transform leaves the Signature element out of the digest, so appending
            // it below keeps the signature valid.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            // Only the signer goes into KeyInfo; the validator checks the first certificate found
            // there and gets the root from the store.
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(signer));
            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return document.OuterXml;
        }

        /// <summary>
        /// Packs the files (relative path to text) with gcab and, unless signer is null, signs the
        /// cab with osslsigncode.
        /// </summary>
        public string MakeCab(string cabName, IDictionary<string, string> files, X509Certificate2 signer)
        {
            var content = NewFolder();
            foreach (var file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(content, file.Key)));
                File.WriteAllText(Path.Combine(content, file.Key), file.Value);
            }

            var cab = Path.Combine(NewFolder(), cabName);
            // Runs in the content folder with the relative keys, so the cab stores paths such as
            // bin/app.txt.
            Run(content, "gcab", new[] { "-c", "-z", cab + ".unsigned" }.Concat(files.Keys));
            if (signer == null)
            {
                File.Move(cab + ".unsigned", cab);
                return cab;
            }

            var pfx = cab + ".pfx";
            // The signing tool reads the key from a password-protected PKCS#12 file beside the
            // cab.
            File.WriteAllBytes(pfx, signer.Export(X509ContentType.Pkcs12, "test"));
            Run(content, "osslsigncode", new[] { "sign", "-pkcs12", pfx, "-pass", "test", "-in", cab + ".unsigned", "-out", cab });
            return cab;
        }

        private static void Run(string folder, string program, IEnumerable<string> arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { WorkingDirectory = folder }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"{program} exited with {process.ExitCode}");
                }
            }
        }

        private static CertificateRequest NewRequest(string subject, RSA key)
        {
            var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                new OidCollection { new Oid("1.3.6.1.5.5.7.3.3") }, false));
            return request;
        }
    }
}
