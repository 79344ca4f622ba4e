// Stand-in: a small test PKI (CA, CRL, signer/revoked/expired/TSA certificates) generated fresh for
// the test servers, in place of the real certificates and services, which are not available here.
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using BcCert = Org.BouncyCastle.X509.X509Certificate;

namespace StubServers
{
    /// <summary>A certificate issued by the test CA, with its private key.</summary>
    public class IssuedCert
    {
        public BcCert Cert;
        public AsymmetricKeyParameter Key;
        public string P12Path;
        public string CerPath;
    }

    /// <summary>Test PKI written to a folder: CA, CRL, end-entity certificates in PKCS#12 files.</summary>
    public class TestPki
    {
        public string Password { get { return "test1234"; } }
        public string Folder { get; private set; }
        public string CaCertPath { get; private set; }
        public string CrlFolder { get; private set; }
        public string TsaCertsFolder { get; private set; }
        public string SignerP12 { get { return Signer.P12Path; } }
        public string RevokedP12 { get { return Revoked.P12Path; } }
        public string ExpiredP12 { get { return Expired.P12Path; } }
        public string TsaP12 { get { return Tsa.P12Path; } }
        public BcCert CaCert { get; private set; }
        public AsymmetricKeyParameter CaKey { get; private set; }
        public IssuedCert Signer { get; private set; }
        public IssuedCert Revoked { get; private set; }
        public IssuedCert Expired { get; private set; }
        public IssuedCert Tsa { get; private set; }
        /// <summary>Revoked serial numbers with their revocation time (UTC).</summary>
        public Dictionary<BigInteger, DateTime> RevokedSerials { get; private set; }
        /// <summary>Every certificate issued by the CA, by serial number.</summary>
        public Dictionary<BigInteger, IssuedCert> Issued { get; private set; }

        static readonly SecureRandom Rnd = new SecureRandom();
        long nextSerial;

        public static TestPki Generate(string folder, string ocspUrl)
        {
            var p = new TestPki();
            p.Build(folder, ocspUrl);
            return p;
        }

        void Build(string folder, string ocspUrl)
        {
            Folder = folder;
            CrlFolder = Path.Combine(folder, "crl");
            TsaCertsFolder = Path.Combine(folder, "tsas");
            Directory.CreateDirectory(CrlFolder);
            Directory.CreateDirectory(TsaCertsFolder);
            RevokedSerials = new Dictionary<BigInteger, DateTime>();
            Issued = new Dictionary<BigInteger, IssuedCert>();
            // 5-byte serials with the top bit clear, so .NET shows them without a leading 00.
            nextSerial = 0x1000000000L + DateTime.UtcNow.Ticks / 10000000L % 0x0FFFFFFFL * 16;
            DateTime now = DateTime.UtcNow;

            AsymmetricCipherKeyPair caKp = NewKey();
            X509Name caName = Name("CN=SignDotNet CA Pruebas", "O=SignDotNet Pruebas", "C=CO");
            var g = new X509V3CertificateGenerator();
            g.SetSerialNumber(BigInteger.ValueOf(nextSerial++));
            g.SetIssuerDN(caName);
            g.SetSubjectDN(caName);
            g.SetNotBefore(now.AddDays(-2));
            g.SetNotAfter(now.AddYears(10));
            g.SetPublicKey(caKp.Public);
            g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
            g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign | KeyUsage.DigitalSignature));
            g.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(caKp.Public));
            CaKey = caKp.Private;
            CaCert = g.Generate(new Asn1SignatureFactory("SHA256WithRSA", CaKey, Rnd));
            CaCertPath = Path.Combine(folder, "ca.cer");
            File.WriteAllBytes(CaCertPath, CaCert.GetEncoded());
            File.WriteAllBytes(Path.Combine(TsaCertsFolder, "ca.cer"), CaCert.GetEncoded());

            int sig = KeyUsage.DigitalSignature | KeyUsage.NonRepudiation;
            Signer = Issue("signer", "1001", now.AddDays(-1), now.AddYears(1), sig, null, ocspUrl);
            Revoked = Issue("revoked", "1002", now.AddDays(-1), now.AddYears(1), sig, null, ocspUrl);
            Expired = Issue("expired", "1003", now.AddYears(-2), now.AddYears(-1), sig, null, ocspUrl);
            Tsa = Issue("tsa", "1004", now.AddDays(-1), now.AddYears(1), sig, KeyPurposeID.IdKPTimeStamping, ocspUrl);
            File.Copy(Tsa.CerPath, Path.Combine(TsaCertsFolder, "tsa.cer"), true);
            RevokedSerials[Revoked.Cert.SerialNumber] = now.AddHours(-2);

            var cg = new X509V2CrlGenerator();
            cg.SetIssuerDN(caName);
            cg.SetThisUpdate(now.AddHours(-1));
            cg.SetNextUpdate(now.AddDays(7));
            foreach (var r in RevokedSerials) cg.AddCrlEntry(r.Key, r.Value, CrlReason.KeyCompromise);
            cg.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifierStructure(CaCert));
            cg.AddExtension(X509Extensions.CrlNumber, false, new CrlNumber(BigInteger.One));
            X509Crl crl = cg.Generate(new Asn1SignatureFactory("SHA256WithRSA", CaKey, Rnd));
            File.WriteAllBytes(Path.Combine(CrlFolder, "ca.crl"), crl.GetEncoded());
        }

        IssuedCert Issue(string file, string serialNumber, DateTime from, DateTime to, int keyUsage, KeyPurposeID eku, string ocspUrl)
        {
            AsymmetricCipherKeyPair kp = NewKey();
            string cn = file == "signer" ? "Firmante Prueba" : file == "tsa" ? "TSA Prueba" : "Firmante " + file;
            var g = new X509V3CertificateGenerator();
            g.SetSerialNumber(BigInteger.ValueOf(nextSerial++));
            g.SetIssuerDN(CaCert.SubjectDN);
            g.SetSubjectDN(Name("CN=" + cn, "O=SignDotNet Pruebas", "OU=" + (eku != null ? "Estampa" : "Firma"), "SERIALNUMBER=" + serialNumber, "C=CO"));
            g.SetNotBefore(from);
            g.SetNotAfter(to);
            g.SetPublicKey(kp.Public);
            g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(keyUsage));
            if (eku != null) g.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(eku));
            g.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifierStructure(CaCert));
            g.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(kp.Public));
            g.AddExtension(X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess(
                X509ObjectIdentifiers.OcspAccessMethod, new GeneralName(GeneralName.UniformResourceIdentifier, ocspUrl)));
            BcCert cert = g.Generate(new Asn1SignatureFactory("SHA256WithRSA", CaKey, Rnd));

            var ic = new IssuedCert { Cert = cert, Key = kp.Private };
            ic.CerPath = Path.Combine(Folder, file + ".cer");
            ic.P12Path = Path.Combine(Folder, file + ".p12");
            File.WriteAllBytes(ic.CerPath, cert.GetEncoded());
            Pkcs12Store store = new Pkcs12StoreBuilder().SetUseDerEncoding(true).Build();
            store.SetKeyEntry(file, new AsymmetricKeyEntry(kp.Private),
                new[] { new X509CertificateEntry(cert), new X509CertificateEntry(CaCert) });
            using (var fs = File.Create(ic.P12Path)) store.Save(fs, Password.ToCharArray(), Rnd);
            Issued[cert.SerialNumber] = ic;
            return ic;
        }

        static AsymmetricCipherKeyPair NewKey()
        {
            var kg = new RsaKeyPairGenerator();
            kg.Init(new KeyGenerationParameters(Rnd, 2048));
            // Mono's certificate store pads a private exponent shorter than its modulus (or a CRT value
            // shorter than its prime) with a zero byte, and then drops the key of a certificate it
            // reads back: take only keys whose values fill their lengths.
            while (true)
            {
                AsymmetricCipherKeyPair kp = kg.GenerateKeyPair();
                var k = (RsaPrivateCrtKeyParameters)kp.Private;
                int half = Bytes(k.P);
                if (Bytes(k.Exponent) == Bytes(k.Modulus) && Bytes(k.DP) == half && Bytes(k.DQ) == half && Bytes(k.QInv) == half)
                {
                    return kp;
                }
            }
        }

        static int Bytes(BigInteger value)
        {
            return (value.BitLength + 7) / 8;
        }

        static X509Name Name(params string[] parts)
        {
            var oids = new List<DerObjectIdentifier>();
            var vals = new List<string>();
            foreach (string s in parts)
            {
                int i = s.IndexOf('=');
                oids.Add((DerObjectIdentifier)X509Name.DefaultLookup[s.Substring(0, i).ToLowerInvariant()]);
                vals.Add(s.Substring(i + 1));
            }
            return new X509Name(oids, vals);
        }
    }
}
