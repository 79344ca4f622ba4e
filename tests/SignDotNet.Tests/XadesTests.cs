/*
 * Signs a small invoice-like XML with SignFactory.XADESEnveloped and checks the output with .NET
 * SignedXml and BouncyCastle TSP. SignOne returns the single response, SignedDocument reloads it
 * with whitespace kept, and Verifies checks the document's only ds:Signature. The XAdES-BES test
 * walks the references, KeyInfo and signed properties, then tampers with copies. The XAdES-T tests
 * attach TSAProperties with user and password, web-service or certificate authentication. They
 * either validate the token through CheckTimestamped or check the S0300 failure text, and one of
 * them toggles the shared Env.Servers.TsaRefuse flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using co.com.lorvoro.commons;
using co.com.lorvoro.kronos;
using co.com.lorvoro.kronos.authentications;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.xml;
using NUnit.Framework;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;

namespace SignDotNet.Tests
{
    /// <summary>
    /// SignFactory.XADESEnveloped through the FirmaXadesNet stand-in: XAdES-BES, and XAdES-T with
    /// a token from the stand-in authority obtained through the kronos client.
    /// </summary>
    [TestFixture]
    public class XadesTests
    {
        const String Ds = "http://www.w3.org/2000/09/xmldsig#";
        const String Xades = "http://uri.etsi.org/01903/v1.3.2#";
        /// <summary>
        /// Policy OID requested from the authority and expected back in each token.
        /// </summary>
        const String Policy = "1.3.6.1.4.1.23267.60.1";

        // A root with a default namespace and a prefixed one it uses, as an invoice would have.
        const String Invoice =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<Factura xmlns=\"urn:prueba:factura\" xmlns:cbc=\"urn:prueba:cbc\">\n" +
            "  <cbc:ID>F-001</cbc:ID>\n" +
            "  <cbc:Total moneda=\"COP\">1000.00</cbc:Total>\n" +
            "</Factura>\n";

        static XmlParameters Parameters()
        {
            return new XmlParameters(Encoding.UTF8.GetBytes(Invoice), Env.Crl(), Env.Certificate(Env.Pki.SignerP12), new[] { "ID" });
        }

        static ProcessResponseSign SignOne(XmlParameters parameters)
        {
            List<ProcessResponseSign> responses = Env.Signer(SignFactory.XADESEnveloped, parameters).signData();
            Assert.AreEqual(1, responses.Count);
            return responses[0];
        }

        static XmlDocument SignedDocument(ProcessResponseSign response)
        {
            Assert.IsTrue(response.isExito(), Env.Messages(response));
            // PreserveWhitespace must stay on. The enveloped reference digests the text nodes too,
            // so dropping them would change the digest and fail verification.
            XmlDocument document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(Encoding.UTF8.GetString(response.getResultado()));
            return document;
        }

        static XmlNamespaceManager Ns(XmlDocument document)
        {
            // The prefix f maps the invoice's default namespace, because XPath has no default
            // namespace.
            XmlNamespaceManager ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("ds", Ds);
            ns.AddNamespace("xades", Xades);
            ns.AddNamespace("f", "urn:prueba:factura");
            ns.AddNamespace("cbc", "urn:prueba:cbc");
            return ns;
        }

        static bool Verifies(XmlDocument document)
        {
            // Exactly one signature is expected; the empty-URI reference is resolved against the
            // whole document.
            XmlNodeList signatures = document.GetElementsByTagName("Signature", Ds);
            Assert.AreEqual(1, signatures.Count);
            SignedXml signedXml = new SignedXml(document);
            signedXml.LoadXml((XmlElement)signatures[0]);
            // CheckSignature() uses the key found in KeyInfo, so it proves integrity, not who
            // signed.
            return signedXml.CheckSignature();
        }

        [Test]
        public void XadesBes_VerifiesAndCarriesTheSigningCertificate()
        {
            // Two seconds of slack on each side of the signing call for the SigningTime range
            // check.
            DateTime before = DateTime.Now.AddSeconds(-2);
            XmlDocument document = SignedDocument(SignOne(Parameters()));
            XmlNamespaceManager ns = Ns(document);
            // The BouncyCastle certificate re-encoded as a .NET one for the thumbprint, key and
            // raw-data checks.
            X509Certificate2 signer = new X509Certificate2(Env.Pki.Signer.Cert.GetEncoded());

            // The signature is the root's last element and verifies after reloading.
            XmlElement signature = (XmlElement)document.SelectSingleNode("/f:Factura/ds:Signature", ns);
            Assert.IsNotNull(signature);
            Assert.IsTrue(Verifies(document));
            // RSA with SHA-256 is the expected SignatureMethod.
            Assert.AreEqual("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256",
                signature.SelectSingleNode("ds:SignedInfo/ds:SignatureMethod/@Algorithm", ns).Value);

            // It covers the document (enveloped) and the signed properties.
            XmlElement documentReference = (XmlElement)signature.SelectSingleNode("ds:SignedInfo/ds:Reference[@URI='']", ns);
            // The enveloped-signature transform takes the Signature element out of its own
            // document digest.
            Assert.IsNotNull(documentReference.SelectSingleNode(
                "ds:Transforms/ds:Transform[@Algorithm='http://www.w3.org/2000/09/xmldsig#enveloped-signature']", ns));
            XmlElement propertiesReference = (XmlElement)signature.SelectSingleNode(
                "ds:SignedInfo/ds:Reference[@Type='http://uri.etsi.org/01903#SignedProperties']", ns);
            XmlElement signedProperties = (XmlElement)signature.SelectSingleNode(
                "ds:Object/xades:QualifyingProperties/xades:SignedProperties", ns);
            // The reference points by fragment at the SignedProperties Id, and
            // QualifyingProperties' Target points back at the Signature Id. That two-way link ties
            // the properties to this signature.
            Assert.AreEqual("#" + signedProperties.GetAttribute("Id"), propertiesReference.GetAttribute("URI"));
            Assert.AreEqual("#" + signature.GetAttribute("Id"),
                ((XmlElement)signedProperties.ParentNode).GetAttribute("Target"));

            // KeyInfo carries the signing certificate, whose key checks the signature.
            XmlElement keyInfoCert = (XmlElement)signature.SelectSingleNode("ds:KeyInfo/ds:X509Data/ds:X509Certificate", ns);
            X509Certificate2 carried = new X509Certificate2(Convert.FromBase64String(keyInfoCert.InnerText));
            Assert.AreEqual(signer.Thumbprint, carried.Thumbprint);
            SignedXml byKey = new SignedXml(document);
            byKey.LoadXml(signature);
            // With true as its second argument, CheckSignature uses this certificate's key alone
            // and does not build its chain.
            Assert.IsTrue(byKey.CheckSignature(signer, true));

            // The signed properties: signing time and the signing certificate's digest and issuer/serial.
            XmlElement properties = (XmlElement)signedProperties.SelectSingleNode("xades:SignedSignatureProperties", ns);
            // Parsed as local time so it compares with the DateTime.Now bounds.
            DateTime signingTime = XmlConvert.ToDateTime(properties.SelectSingleNode("xades:SigningTime", ns).InnerText,
                XmlDateTimeSerializationMode.Local);
            Assert.That(signingTime, Is.InRange(before, DateTime.Now.AddSeconds(2)));
            XmlElement cert = (XmlElement)properties.SelectSingleNode("xades:SigningCertificate/xades:Cert", ns);
            Assert.AreEqual("http://www.w3.org/2001/04/xmlenc#sha256",
                cert.SelectSingleNode("xades:CertDigest/ds:DigestMethod/@Algorithm", ns).Value);
            using (SHA256 sha = SHA256.Create())
            {
                // CertDigest must be the base64 SHA-256 of the certificate's DER bytes.
                Assert.AreEqual(Convert.ToBase64String(sha.ComputeHash(signer.RawData)),
                    cert.SelectSingleNode("xades:CertDigest/ds:DigestValue", ns).InnerText);
            }
            // The serial is written in decimal, the form BigInteger.ToString gives.
            Assert.AreEqual(Env.Pki.Signer.Cert.SerialNumber.ToString(),
                cert.SelectSingleNode("xades:IssuerSerial/ds:X509SerialNumber", ns).InnerText);
            String issuer = cert.SelectSingleNode("xades:IssuerSerial/ds:X509IssuerName", ns).InnerText;
            // RFC 4514: the last RDN of the encoded name comes first.
            Assert.IsTrue(new X509Name(true, issuer).Equivalent(Env.Pki.CaCert.SubjectDN, true), issuer);
            // No UnsignedProperties: without timestamp settings the result stays XAdES-BES.
            Assert.IsNull(signature.SelectSingleNode("ds:Object/xades:QualifyingProperties/xades:UnsignedProperties", ns));

            // A change to the document, or to the signed properties, breaks the signature.
            XmlDocument tampered = (XmlDocument)document.CloneNode(true);
            // Each deep clone starts from the signed original, so the two tampering checks do not
            // affect each other.
            tampered.SelectSingleNode("//cbc:Total", Ns(tampered)).InnerText = "1.00";
            Assert.IsFalse(Verifies(tampered));
            tampered = (XmlDocument)document.CloneNode(true);
            // Changing SigningTime breaks the SignedProperties reference digest while the document
            // digest still matches.
            tampered.SelectSingleNode("//xades:SigningTime", Ns(tampered)).InnerText = "2001-01-01T00:00:00Z";
            Assert.IsFalse(Verifies(tampered));
        }

        [Test]
        public void XadesT_UserAndPassword_HoldsATokenOverTheSignatureValue()
        {
            XmlParameters parameters = Parameters();
            parameters.TimeStampSettings = new TSAProperties(Env.Servers.TsaUrl, Policy, "SHA-256",
                new TSAUserPassAuthentication(Env.Servers.TsaUser, Env.Servers.TsaPassword));
            // CheckTimestamped hashes with SHA-1 only for 1.3.14.3.2.26 and with SHA-256 for any
            // other OID, so this OID must go with the SHA-256 setting.
            CheckTimestamped(SignedDocument(SignOne(parameters)), "2.16.840.1.101.3.4.2.1");
        }

        [Test]
        public void XadesT_WebService_HoldsATokenOverTheSignatureValue()
        {
            XmlParameters parameters = Parameters();
            // Web-service authentication: the service namespace and name plus the same user and
            // password.
            TSAWSTAuthentication authentication = new TSAWSTAuthentication
            {
                WebServiceNamespace = "http://tsa.prueba/ws",
                WSDLNameService = "TimeStampService",
                Username = Env.Servers.TsaUser,
                Password = Env.Servers.TsaPassword
            };
            // SHA-1 imprint this time, expected back as 1.3.14.3.2.26.
            parameters.TimeStampSettings = new TSAProperties(Env.Servers.TsaUrl, Policy, "SHA-1", authentication);
            CheckTimestamped(SignedDocument(SignOne(parameters)), "1.3.14.3.2.26");
        }

        [Test]
        public void XadesT_WrongPassword_IsRefusedByTheAuthority()
        {
            XmlParameters parameters = Parameters();
            parameters.TimeStampSettings = new TSAProperties(Env.Servers.TsaUrl, Policy, "SHA-256",
                new TSAUserPassAuthentication(Env.Servers.TsaUser, "otra"));
            ProcessResponseSign response = SignOne(parameters);
            Assert.IsFalse(response.isExito());
            MessageResponse message = response.getMessageResponse().First.Value;
            Assert.AreEqual("S0300", message.getCodigo());
            StringAssert.Contains("401", message.getMensaje());
        }

        [Test]
        public void XadesT_RefusalOfTheAuthority_IsReported()
        {
            XmlParameters parameters = Parameters();
            parameters.TimeStampSettings = new TSAProperties(Env.Servers.TsaUrl, Policy, "SHA-256",
                new TSAUserPassAuthentication(Env.Servers.TsaUser, Env.Servers.TsaPassword));
            ProcessResponseSign response;
            // TsaRefuse is shared state. The finally block resets it so a failing SignOne cannot
            // leave later tests facing a refusing authority.
            Env.Servers.TsaRefuse = true;
            try
            {
                response = SignOne(parameters);
            }
            finally
            {
                Env.Servers.TsaRefuse = false;
            }
            Assert.IsFalse(response.isExito());
            MessageResponse message = response.getMessageResponse().First.Value;
            Assert.AreEqual("S0300", message.getCodigo());
            StringAssert.Contains("TSA refuses (test)", message.getMensaje());
        }

        [Test]
        public void XadesT_CertificateAuthentication_FailsWithTheCastMessage()
        {
            // A client certificate (the authority's own, with its key) for an https authority.
            X509Certificate2 client = (X509Certificate2)Env.Certificate(Env.Pki.TsaP12).CertificateX509;
            TSAAuthentication authentication = new TSACertAuthentication(client);
            // The cast below yields the runtime message that the signer's response is later
            // compared with, word for word.
            String castMessage = null;
            try
            {
                TSAUserPassAuthentication notThisKind = (TSAUserPassAuthentication)authentication;
            }
            catch (InvalidCastException e)
            {
                castMessage = e.Message;
            }
            Assert.IsNotNull(castMessage);

            XmlParameters parameters = Parameters();
            parameters.TimeStampSettings = new TSAProperties(Env.Servers.TsaUrl, Policy, "SHA-256", authentication);
            ProcessResponseSign response = SignOne(parameters);
            Assert.IsFalse(response.isExito());
            Assert.IsNull(response.getResultado());
            MessageResponse message = response.getMessageResponse().First.Value;
            Assert.AreEqual("S0300", message.getCodigo());
            // The response must carry exactly that cast message as its text, and no result bytes.
            Assert.AreEqual(castMessage, message.getMensaje());
        }

        /// <summary>
        /// The signature still verifies, and its xades:SignatureTimeStamp holds an RFC 3161 token
        /// signed by the stand-in authority's timestamping certificate, under the requested policy,
        /// whose message imprint is the digest of the C14N form of ds:SignatureValue.
        /// </summary>
        static void CheckTimestamped(XmlDocument document, String hashOid)
        {
            XmlNamespaceManager ns = Ns(document);
            // The signature still verifies after the timestamp is added, because
            // UnsignedProperties lie outside the signed references.
            Assert.IsTrue(Verifies(document));
            XmlElement signature = (XmlElement)document.SelectSingleNode("//ds:Signature", ns);
            XmlNodeList stamps = signature.SelectNodes("ds:Object/xades:QualifyingProperties/xades:UnsignedProperties/"
                + "xades:UnsignedSignatureProperties/xades:SignatureTimeStamp", ns);
            Assert.AreEqual(1, stamps.Count);
            XmlElement stamp = (XmlElement)stamps[0];
            // Inclusive C14N without comments must be named as the method for the stamped data.
            Assert.AreEqual(SignedXml.XmlDsigC14NTransformUrl,
                stamp.SelectSingleNode("ds:CanonicalizationMethod/@Algorithm", ns).Value);

            byte[] encoded = Convert.FromBase64String(stamp.SelectSingleNode("xades:EncapsulatedTimeStamp", ns).InnerText);
            TimeStampToken token = new TimeStampToken(new CmsSignedData(encoded));
            // Checks the token's signature against the authority's timestamping certificate from
            // Env.Pki.
            token.Validate(Env.Pki.Tsa.Cert);
            Assert.AreEqual(Policy, token.TimeStampInfo.Policy);
            Assert.AreEqual(hashOid, token.TimeStampInfo.MessageImprintAlgOid);
            // GenTime is UTC. The window runs from five minutes back to one minute ahead to allow
            // for clock drift.
            Assert.That(token.TimeStampInfo.GenTime, Is.InRange(DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1)));

            // The canonical SignatureValue, as a document subset (its subtree and the namespaces in
            // scope there), hashed with the algorithm the token names.
            XmlDsigC14NTransform c14n = new XmlDsigC14NTransform();
            // Selects every element, attribute and namespace node at or under ds:SignatureValue.
            // Given as a node set, the transform writes out the namespaces inherited from
            // ancestors.
            c14n.LoadInput(document.SelectNodes(
                "(//. | //@* | //namespace::*)[ancestor-or-self::ds:SignatureValue]", ns));
            byte[] canonical = ((MemoryStream)c14n.GetOutput(typeof(Stream))).ToArray();
            // The output must open with SignatureValue declaring the ds namespace as default,
            // showing the in-scope namespace was included.
            StringAssert.StartsWith("<SignatureValue xmlns=\"" + Ds + "\"", Encoding.UTF8.GetString(canonical));
            using (HashAlgorithm digest = hashOid == "1.3.14.3.2.26" ? (HashAlgorithm)SHA1.Create() : SHA256.Create())
            {
                // The token's imprint must equal the digest of those canonical bytes, so the stamp
                // covers exactly the signature value.
                CollectionAssert.AreEqual(digest.ComputeHash(canonical), token.TimeStampInfo.GetMessageImprintDigest());
            }
        }
    }
}
