// Stand-in for the FirmaXadesNet XAdES library, which no registry here serves: enveloped XAdES-BES
// signing and the XAdES-T upgrade on System.Security.Cryptography.Xml, with only the members the
// library calls. The upgrader is the variant that takes the kronos TSAProperties: the signature
// timestamp is obtained through the kronos client (co.com.lorvoro.kronos.TimeStampObject).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using co.com.lorvoro.kronos;
using co.com.lorvoro.kronos.response;
using FirmaXadesNet.Clients;
using FirmaXadesNet.Crypto;
using FirmaXadesNet.Signature;
using FirmaXadesNet.Signature.Parameters;
using FirmaXadesNet.Upgraders;
using FirmaXadesNet.Upgraders.Parameters;
using FirmaXadesNet.Utils;

namespace FirmaXadesNet
{
    /// <summary>Signs XML documents as XAdES-BES.</summary>
    public class XadesService
    {
        /// <summary>
        /// Reads the XML from the stream and adds an enveloped XAdES-BES signature as the last child
        /// of its root element. The signature covers the whole document (enveloped-signature
        /// transform, URI "") and the xades:SignedProperties (signing time and signing
        /// certificate); KeyInfo carries the signer's certificate.
        /// </summary>
        public SignatureDocument Sign(Stream input, SignatureParametersXML parameters)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            if (parameters.Signer == null || parameters.Signer.Certificate == null)
            {
                throw new ArgumentNullException("parameters.Signer", "No se indicó el certificado firmante.");
            }
            // Only enveloped signing is accepted here; the library itself also signs in enveloping
            // and detached packagings.
            if (parameters.SignaturePackaging != SignaturePackaging.ENVELOPED)
            {
                throw new NotSupportedException("Solo se admite la firma XAdES enveloped.");
            }
            SignatureMethod method = parameters.SignatureMethod ?? SignatureMethod.RSAwithSHA256;

            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            document.Load(input);
            if (document.DocumentElement == null)
            {
                throw new ArgumentException("El documento XML no tiene elemento raíz.");
            }

            X509Certificate2 certificate = parameters.Signer.Certificate;
            AsymmetricAlgorithm key = parameters.Signer.SigningKey;

            String guid = Guid.NewGuid().ToString();
            String signatureId = "Signature-" + guid;
            String signedPropertiesId = signatureId + "-SignedProperties";
            String documentReferenceId = "Reference-" + guid;

            XadesSignedXml signedXml = new XadesSignedXml(document);
            signedXml.Signature.Id = signatureId;
            signedXml.SigningKey = key;
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
            signedXml.SignedInfo.SignatureMethod = method.SignatureAlgorithm;

            Reference documentReference = new Reference("");
            documentReference.Id = documentReferenceId;
            documentReference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            documentReference.AddTransform(new XmlDsigC14NTransform());
            documentReference.DigestMethod = method.DigestAlgorithm;
            signedXml.AddReference(documentReference);

            KeyInfo keyInfo = new KeyInfo();
            keyInfo.Id = signatureId + "-KeyInfo";
            keyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.KeyInfo = keyInfo;

            XmlElement qualifyingProperties = XadesProperties.Build(document, signatureId, signedPropertiesId,
                documentReferenceId, parameters.SigningDate, certificate);
            DataObject xadesObject = new DataObject();
            xadesObject.Data = new XmlNode[] { qualifyingProperties }.ToNodeList();
            signedXml.AddObject(xadesObject);
            signedXml.XadesObject = xadesObject.GetXml();

            // Exclusive canonicalization makes the digest of the properties independent of the
            // namespaces in scope where the signature ends up (the document's root may declare
            // some that the properties do not use).
            Reference propertiesReference = new Reference("#" + signedPropertiesId);
            propertiesReference.Type = XadesProperties.SignedPropertiesType;
            propertiesReference.AddTransform(new XmlDsigExcC14NTransform());
            propertiesReference.DigestMethod = method.DigestAlgorithm;
            signedXml.AddReference(propertiesReference);

            signedXml.ComputeSignature();

            XmlElement signature = signedXml.GetXml();
            document.DocumentElement.AppendChild(document.ImportNode(signature, true));

            return new SignatureDocument { Document = document };
        }
    }

    /// <summary>
    /// SignedXml that also finds, by Id, the elements inside the XAdES ds:Object while the
    /// signature is being computed (before the object is part of the document).
    /// </summary>
    internal class XadesSignedXml : SignedXml
    {
        public XadesSignedXml(XmlDocument document) : base(document)
        {
        }

        public XmlElement XadesObject { get; set; }

        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            XmlElement element = base.GetIdElement(document, idValue);
            if (element != null || XadesObject == null)
            {
                return element;
            }
            foreach (XmlNode node in XadesObject.SelectNodes("descendant-or-self::*[@Id]"))
            {
                XmlElement candidate = (XmlElement)node;
                if (candidate.GetAttribute("Id") == idValue)
                {
                    return candidate;
                }
            }
            return null;
        }
    }
}

namespace FirmaXadesNet.Utils
{
    internal static class XadesProperties
    {
        public const String XadesNamespace = "http://uri.etsi.org/01903/v1.3.2#";
        public const String XadesPrefix = "xades";
        public const String DsPrefix = "ds";
        public const String SignedPropertiesType = "http://uri.etsi.org/01903#SignedProperties";

        /// <summary>
        /// xades:QualifyingProperties with the SignedProperties: SigningTime, SigningCertificate
        /// (CertDigest in SHA-256 and IssuerSerial) and the signed document's DataObjectFormat.
        /// </summary>
        public static XmlElement Build(XmlDocument document, String signatureId, String signedPropertiesId,
            String documentReferenceId, DateTime signingDate, X509Certificate2 certificate)
        {
            XmlElement qualifying = Xades(document, "QualifyingProperties");
            qualifying.SetAttribute("xmlns:" + XadesPrefix, XadesNamespace);
            qualifying.SetAttribute("xmlns:" + DsPrefix, SignedXml.XmlDsigNamespaceUrl);
            qualifying.SetAttribute("Target", "#" + signatureId);

            XmlElement signedProperties = Append(qualifying, Xades(document, "SignedProperties"));
            signedProperties.SetAttribute("Id", signedPropertiesId);

            XmlElement signatureProperties = Append(signedProperties, Xades(document, "SignedSignatureProperties"));
            Append(signatureProperties, Xades(document, "SigningTime")).InnerText = XmlDateTime(signingDate);

            XmlElement cert = Append(Append(signatureProperties, Xades(document, "SigningCertificate")), Xades(document, "Cert"));
            XmlElement certDigest = Append(cert, Xades(document, "CertDigest"));
            Append(certDigest, Ds(document, "DigestMethod")).SetAttribute("Algorithm", SignedXml.XmlDsigSHA256Url);
            using (SHA256 sha = SHA256.Create())
            {
                Append(certDigest, Ds(document, "DigestValue")).InnerText = Convert.ToBase64String(sha.ComputeHash(certificate.RawData));
            }
            XmlElement issuerSerial = Append(cert, Xades(document, "IssuerSerial"));
            // The issuer as an RFC 4514 string (most significant part last), and the serial number
            // in decimal, as XML-DSig's X509IssuerSerial has them.
            Org.BouncyCastle.X509.X509Certificate bcCertificate = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(certificate.RawData);
            Append(issuerSerial, Ds(document, "X509IssuerName")).InnerText =
                bcCertificate.IssuerDN.ToString(true, Org.BouncyCastle.Asn1.X509.X509Name.RFC2253Symbols);
            Append(issuerSerial, Ds(document, "X509SerialNumber")).InnerText = bcCertificate.SerialNumber.ToString();

            XmlElement dataObjectProperties = Append(signedProperties, Xades(document, "SignedDataObjectProperties"));
            XmlElement format = Append(dataObjectProperties, Xades(document, "DataObjectFormat"));
            format.SetAttribute("ObjectReference", "#" + documentReferenceId);
            Append(format, Xades(document, "MimeType")).InnerText = "text/xml";
            return qualifying;
        }

        /// <summary>xs:dateTime with the date's own offset (UTC as Z), to the second.</summary>
        public static String XmlDateTime(DateTime date)
        {
            if (date.Kind == DateTimeKind.Utc)
            {
                return date.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            }
            DateTime local = date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(date, DateTimeKind.Local) : date;
            return local.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        public static XmlElement Xades(XmlDocument document, String name)
        {
            return document.CreateElement(XadesPrefix, name, XadesNamespace);
        }

        public static XmlElement Ds(XmlDocument document, String name)
        {
            return document.CreateElement(DsPrefix, name, SignedXml.XmlDsigNamespaceUrl);
        }

        public static XmlElement Append(XmlElement parent, XmlElement child)
        {
            parent.AppendChild(child);
            return child;
        }

        public static XmlNodeList ToNodeList(this XmlNode[] nodes)
        {
            return new ListOfNodes(nodes);
        }

        /// <summary>
        /// Inclusive C14N of an element as a part of its document: the namespace declarations in
        /// scope from its ancestors are rendered on it, as XML-DSig's canonicalization of a document
        /// subset does.
        /// </summary>
        public static byte[] CanonicalizeInContext(XmlElement element)
        {
            XmlDocument alone = new XmlDocument();
            alone.PreserveWhitespace = true;
            XmlElement copy = (XmlElement)alone.ImportNode(element, true);
            alone.AppendChild(copy);
            HashSet<String> declared = new HashSet<String>();
            foreach (XmlAttribute attribute in copy.Attributes)
            {
                if (IsNamespaceDeclaration(attribute))
                {
                    declared.Add(attribute.Name);
                }
            }
            for (XmlElement ancestor = element; ancestor != null; ancestor = ancestor.ParentNode as XmlElement)
            {
                // The element's own name binds its prefix too, declared or not.
                Declare(copy, declared, ancestor.Prefix.Length == 0 ? "xmlns" : "xmlns:" + ancestor.Prefix, ancestor.NamespaceURI);
                foreach (XmlAttribute attribute in ancestor.Attributes)
                {
                    if (IsNamespaceDeclaration(attribute))
                    {
                        Declare(copy, declared, attribute.Name, attribute.Value);
                    }
                }
            }
            XmlDsigC14NTransform c14n = new XmlDsigC14NTransform();
            c14n.LoadInput(alone);
            using (Stream output = (Stream)c14n.GetOutput(typeof(Stream)))
            {
                MemoryStream bytes = new MemoryStream();
                output.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        private static bool IsNamespaceDeclaration(XmlAttribute attribute)
        {
            return attribute.Prefix == "xmlns" || (attribute.Prefix.Length == 0 && attribute.LocalName == "xmlns");
        }

        private static void Declare(XmlElement copy, HashSet<String> declared, String name, String value)
        {
            if (declared.Contains(name) || name == "xmlns:xml")
            {
                return;
            }
            declared.Add(name);
            // An empty default namespace in scope needs no declaration.
            if (name == "xmlns" && value.Length == 0)
            {
                return;
            }
            XmlAttribute declaration = copy.OwnerDocument.CreateAttribute(name, "http://www.w3.org/2000/xmlns/");
            declaration.Value = value;
            copy.SetAttributeNode(declaration);
        }

        private class ListOfNodes : XmlNodeList
        {
            private readonly List<XmlNode> nodes;

            public ListOfNodes(IEnumerable<XmlNode> nodes)
            {
                this.nodes = new List<XmlNode>(nodes);
            }

            public override int Count { get { return nodes.Count; } }

            public override XmlNode Item(int index)
            {
                return index >= 0 && index < nodes.Count ? nodes[index] : null;
            }

            public override System.Collections.IEnumerator GetEnumerator()
            {
                return nodes.GetEnumerator();
            }
        }
    }
}

namespace FirmaXadesNet.Crypto
{
    /// <summary>Signature algorithm and the digest algorithm of its references.</summary>
    public class SignatureMethod
    {
        /// <summary>
        /// RSA with SHA-256 is the only method defined in this stub; the library also offers RSA
        /// with SHA-1 and with SHA-512.
        /// </summary>
        public static readonly SignatureMethod RSAwithSHA256 = new SignatureMethod(
            "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256", "http://www.w3.org/2001/04/xmlenc#sha256");

        private SignatureMethod(String signatureAlgorithm, String digestAlgorithm)
        {
            SignatureAlgorithm = signatureAlgorithm;
            DigestAlgorithm = digestAlgorithm;
        }

        internal String SignatureAlgorithm { get; private set; }
        internal String DigestAlgorithm { get; private set; }
    }

    /// <summary>The signing certificate and its private key.</summary>
    public class Signer : IDisposable
    {
        private AsymmetricAlgorithm signingKey;

        public Signer(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            if (!certificate.HasPrivateKey)
            {
                throw new CryptographicException("El certificado firmante no tiene llave privada.");
            }
            Certificate = certificate;
        }

        public X509Certificate2 Certificate { get; private set; }

        /// <summary>The certificate's private key, taken when first asked for.</summary>
        internal AsymmetricAlgorithm SigningKey
        {
            get
            {
                if (Certificate == null)
                {
                    throw new ObjectDisposedException("Signer");
                }
                if (signingKey == null)
                {
                    signingKey = Certificate.GetRSAPrivateKey() ?? Certificate.PrivateKey;
                }
                return signingKey;
            }
        }

        /// <summary>Forgets the key; the certificate itself belongs to the caller.</summary>
        public void Dispose()
        {
            signingKey = null;
            Certificate = null;
        }
    }
}

namespace FirmaXadesNet.Signature
{
    public class SignatureDocument
    {
        public XmlDocument Document { get; set; }
    }
}

namespace FirmaXadesNet.Signature.Parameters
{
    public enum SignaturePackaging
    {
        /// <summary>
        /// ENVELOPED is the only value this stub has; the library's enum also lists enveloping and
        /// detached packagings.
        /// </summary>
        ENVELOPED
    }

    /// <summary>
    /// Only four parameters are kept. The library's parameters also carry options such as a
    /// signature policy, a signer role and a data format. This stub has none of them, so its Sign
    /// never writes a SignaturePolicyIdentifier or a SignerRole.
    /// </summary>
    public class SignatureParametersXML
    {
        public SignatureMethod SignatureMethod { get; set; }
        public SignaturePackaging SignaturePackaging { get; set; }
        public DateTime SigningDate { get; set; }
        public Signer Signer { get; set; }
    }
}

namespace FirmaXadesNet.Clients
{
    /// <summary>
    /// The timestamp authority's client as the library builds it: a URL with user and password, or
    /// a web service namespace and service name with user and password. In this variant the
    /// upgrader asks for the token through the kronos client, with the TSAProperties it is given.
    /// </summary>
    public class TimeStampClient
    {
        public TimeStampClient(String url, String user, String password)
        {
            Url = url;
            User = user;
            Password = password;
        }

        public TimeStampClient(String webServiceNamespace, String serviceName, String user, String password)
        {
            WebServiceNamespace = webServiceNamespace;
            ServiceName = serviceName;
            User = user;
            Password = password;
        }

        internal String Url { get; private set; }
        internal String WebServiceNamespace { get; private set; }
        internal String ServiceName { get; private set; }
        internal String User { get; private set; }
        internal String Password { get; private set; }
    }
}

namespace FirmaXadesNet.Upgraders
{
    public enum SignatureFormat
    {
        /// <summary>
        /// T is the only target here; the library's upgrader also raises signatures to XAdES-XL.
        /// </summary>
        T
    }

    /// <summary>Raises a XAdES-BES signature to XAdES-T.</summary>
    public class XadesUpgraderService
    {
        /// <summary>
        /// Adds xades:UnsignedProperties/xades:UnsignedSignatureProperties/xades:SignatureTimeStamp
        /// with the token (Base64 DER in xades:EncapsulatedTimeStamp) that the authority gives for
        /// the C14N-canonicalized ds:SignatureValue, hashed with the TSAProperties' algorithm.
        /// isWebService tells which kind of client the parameters hold; both go through the kronos
        /// client, whose TSAProperties carry the URL and the authentication.
        /// </summary>
        public void Upgrade(SignatureDocument document, SignatureFormat format, UpgradeParameters parameters, bool isWebService, TSAProperties tsaProperties)
        {
            if (document == null || document.Document == null)
            {
                throw new ArgumentNullException("document");
            }
            if (format != SignatureFormat.T)
            {
                throw new NotSupportedException("Solo se admite la mejora a XAdES-T.");
            }
            if (tsaProperties == null)
            {
                throw new ArgumentNullException("tsaProperties");
            }
            // Only the absence of parameters.TimeStampClient is checked. Its URL, namespace,
            // service name and credentials are never read in this stub, and neither is
            // isWebService; the request goes wholly by tsaProperties.
            if (parameters == null || parameters.TimeStampClient == null)
            {
                throw new ArgumentNullException("parameters", "No se indicó el cliente de sello de tiempo.");
            }

            XmlNamespaceManager ns = new XmlNamespaceManager(document.Document.NameTable);
            ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            ns.AddNamespace("xades", XadesProperties.XadesNamespace);
            XmlElement qualifying = (XmlElement)document.Document.SelectSingleNode(
                "//ds:Signature/ds:Object/xades:QualifyingProperties", ns);
            if (qualifying == null)
            {
                throw new InvalidOperationException("El documento no tiene una firma XAdES.");
            }
            XmlElement signature = (XmlElement)qualifying.ParentNode.ParentNode;
            XmlElement signatureValue = (XmlElement)signature.SelectSingleNode("ds:SignatureValue", ns);
            if (signatureValue == null)
            {
                throw new InvalidOperationException("La firma no tiene ds:SignatureValue.");
            }

            // The value that gets stamped is the C14N form of ds:SignatureValue with the
            // namespaces in scope declared on it. Changing this canonicalization or the algorithm
            // written at 745 would make the token's imprint disagree with what a verifier
            // recomputes.
            byte[] canonical = XadesProperties.CanonicalizeInContext(signatureValue);
            tsaProperties.setBytesToStamp(canonical, false);
            ResponseTimeStamp response = new TimeStampObject(tsaProperties).stampObject();
            byte[] token = response.getResponseTSR().TSRStampToken;

            XmlDocument owner = document.Document;
            XmlElement unsigned = (XmlElement)qualifying.SelectSingleNode("xades:UnsignedProperties", ns);
            if (unsigned == null)
            {
                unsigned = XadesProperties.Append(qualifying, XadesProperties.Xades(owner, "UnsignedProperties"));
            }
            XmlElement unsignedSignature = (XmlElement)unsigned.SelectSingleNode("xades:UnsignedSignatureProperties", ns);
            if (unsignedSignature == null)
            {
                unsignedSignature = XadesProperties.Append(unsigned, XadesProperties.Xades(owner, "UnsignedSignatureProperties"));
            }
            XmlElement timeStamp = XadesProperties.Append(unsignedSignature, XadesProperties.Xades(owner, "SignatureTimeStamp"));
            // The signature's Id is extended with eight hex digits of a new GUID, so a second
            // upgrade of the same signature adds another SignatureTimeStamp with a distinct Id
            // rather than replacing the first.
            timeStamp.SetAttribute("Id", signature.GetAttribute("Id") + "-SignatureTimeStamp-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            XadesProperties.Append(timeStamp, XadesProperties.Ds(owner, "CanonicalizationMethod"))
                .SetAttribute("Algorithm", SignedXml.XmlDsigC14NTransformUrl);
            XadesProperties.Append(timeStamp, XadesProperties.Xades(owner, "EncapsulatedTimeStamp")).InnerText =
                Convert.ToBase64String(token);
        }
    }
}

namespace FirmaXadesNet.Upgraders.Parameters
{
    public class UpgradeParameters
    {
        public TimeStampClient TimeStampClient { get; set; }
    }
}
