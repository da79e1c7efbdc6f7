/*
 * Builds a 2048-bit RSA key pair and a certificate signed with that key, with the same name as
 * issuer and subject. It writes both into a PKCS#12 file with an empty password, then reads the
 * file back to return the thumbprint. The monitor and arm variants differ only in the organisation
 * name and the extended key usage.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Starfish.Common.CertificateGeneration
{
    /// <summary>
    /// Makes the self-signed certificates that the monitor and the arms identify themselves with:
    /// a pfx file with an empty password, holding the private key.
    /// </summary>
    public class StarfishCertificateGenerator
    {
        public string GenerateSelfSignedMonitorCertificate(string fileName)
        {
            return Generate(fileName, "Starfish Monitor", KeyPurposeID.id_kp_serverAuth);
        }

        public string GenerateSelfSignedArmCertificate(string fileName)
        {
            return Generate(fileName, "Starfish Arm", KeyPurposeID.id_kp_clientAuth);
        }

        /// <summary>
        /// Writes the certificate to the file and returns its thumbprint.
        /// </summary>
        private static string Generate(string fileName, string role, KeyPurposeID purpose)
        {
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            var keys = keyGenerator.GenerateKeyPair();

            // The common name is the machine's fully qualified name, and the organisation tells
            // monitor and arm certificates apart.
            var name = new X509Name("CN=" + MachineInfo.GetFqdn() + ", O=" + role);
            var generator = new X509V3CertificateGenerator();
            // A random 120-bit prime gives a positive serial number that is unlikely to repeat
            // between certificates.
            generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            // Dated a day back so a peer whose clock runs slightly behind still accepts it; valid
            // for twenty years.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(20));
            generator.SetPublicKey(keys.Public);
            // Non-critical extended key usage that limits the certificate to server or client
            // authentication, depending on the role.
            generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(purpose));
            // Signed with its own private key, which makes the certificate self-signed.
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keys.Private, random));

            var store = new Pkcs12StoreBuilder().Build();
            // The private key is stored under the role name, with a one-certificate chain, so the
            // pfx carries the key as well.
            store.SetKeyEntry(role, new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });

            // File.Create overwrites an existing file, replacing any earlier certificate.
            using (var file = File.Create(fileName))
            {
                store.Save(file, new char[0], random);
            }

            // Loading with "" works because the store was saved with an empty password; the
            // thumbprint is the SHA-1 hash in upper-case hexadecimal.
            return new X509Certificate2(fileName, "").Thumbprint;
        }
    }
}
