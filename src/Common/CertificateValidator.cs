using System;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Signature checks for add-in files. Each returns false, and logs why, instead of throwing;
    /// nothing passes without a valid signature whose certificate chains to a root this machine
    /// trusts.
    /// </summary>
    public class CertificateValidator
    {
        private static readonly string ClassName = nameof(CertificateValidator);

        public static CertificateValidator Instance { get; } = new CertificateValidator();

        /// <summary>
        /// True only for an enveloped XML signature over the whole document (reference URI "")
        /// that verifies against the X.509 certificate in its KeyInfo.
        /// </summary>
        public bool IsXmlStringTrusted(string xml)
        {
            try
            {
                var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                document.LoadXml(xml);
                var signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (signatures.Count != 1)
                {
                    return Reject(nameof(IsXmlStringTrusted), $"{signatures.Count} signatures found");
                }

                var signedXml = new SignedXml(document);
                signedXml.LoadXml((XmlElement)signatures[0]);
                var references = signedXml.SignedInfo.References.Cast<Reference>().ToArray();
                if (references.Length != 1 || references[0].Uri != string.Empty)
                {
                    return Reject(nameof(IsXmlStringTrusted), "The signature does not cover the whole document");
                }

                var certificates = new X509Certificate2Collection();
                foreach (var data in signedXml.KeyInfo.OfType<KeyInfoX509Data>())
                {
                    certificates.AddRange(data.Certificates.Cast<X509Certificate2>().ToArray());
                }
                if (certificates.Count == 0 || !signedXml.CheckSignature(certificates[0], true))
                {
                    return Reject(nameof(IsXmlStringTrusted), "The signature does not verify");
                }

                return IsChainTrusted(nameof(IsXmlStringTrusted), certificates[0], certificates);
            }
            catch (Exception e)
            {
                return Reject(nameof(IsXmlStringTrusted), e.Message);
            }
        }

        /// <summary>
        /// Checks the Authenticode signature of a cabinet file: the PKCS#7 SignedData that the
        /// cab's reserved header points at must verify, and its digest must match the cab's bytes.
        /// </summary>
        public bool CertificateValidate(string filePath)
        {
            try
            {
                var bytes = File.ReadAllBytes(filePath);
                // CFHEADER flags: 0x0004 means a reserved area, 20 bytes long when signed.
                if (bytes.Length < 60 || (BitConverter.ToUInt16(bytes, 30) & 0x0004) == 0 ||
                    BitConverter.ToUInt16(bytes, 36) != 20)
                {
                    return Reject(nameof(CertificateValidate), $"{filePath} is not signed");
                }

                var signatureOffset = (int)BitConverter.ToUInt32(bytes, 44);
                var signatureLength = (int)BitConverter.ToUInt32(bytes, 48);
                var signedCms = new SignedCms();
                signedCms.Decode(bytes.AsSpan(signatureOffset, signatureLength));
                signedCms.CheckSignature(true);

                // SpcIndirectDataContent: SEQUENCE { data, DigestInfo SEQUENCE { AlgorithmIdentifier, OCTET STRING } }
                var content = new AsnReader(signedCms.ContentInfo.Content, AsnEncodingRules.DER).ReadSequence();
                content.ReadEncodedValue();
                var digestInfo = content.ReadSequence();
                var algorithm = digestInfo.ReadSequence().ReadObjectIdentifier();
                var expectedDigest = digestInfo.ReadOctetString();

                var hashName = Oid.FromOidValue(algorithm, OidGroup.HashAlgorithm).FriendlyName.ToUpperInvariant();
                using (var hash = IncrementalHash.CreateHash(new HashAlgorithmName(hashName)))
                {
                    hash.AppendData(bytes, 0, 4);
                    hash.AppendData(bytes, 8, 26);
                    hash.AppendData(bytes, 56, signatureOffset - 56);
                    if (!hash.GetHashAndReset().SequenceEqual(expectedDigest))
                    {
                        return Reject(nameof(CertificateValidate), $"{filePath} was changed after signing");
                    }
                }

                return IsChainTrusted(nameof(CertificateValidate), signedCms.SignerInfos[0].Certificate,
                    signedCms.Certificates);
            }
            catch (Exception e)
            {
                return Reject(nameof(CertificateValidate), $"{filePath}: {e.Message}");
            }
        }

        /// <summary>
        /// Revocation is not checked, as these machines may be offline; nothing else is relaxed.
        /// </summary>
        private static bool IsChainTrusted(string methodName, X509Certificate2 certificate,
            X509Certificate2Collection extraCertificates)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.ExtraStore.AddRange(extraCertificates);
                if (!chain.Build(certificate))
                {
                    var status = string.Join(", ", chain.ChainStatus.Select(s => s.StatusInformation.Trim()));
                    return Reject(methodName, $"Certificate '{certificate.Subject}' is not trusted: {status}");
                }
            }
            return true;
        }

        private static bool Reject(string methodName, string reason)
        {
            Logger.Instance.Info(ClassName, methodName, reason);
            return false;
        }
    }
}
