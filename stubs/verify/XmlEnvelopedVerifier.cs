// Stand-in for the maker's signature verifier (XML part): every ds:Signature in the document is
// checked with the certificate of its KeyInfo/X509Data, then that certificate is checked.
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using co.com.lorvoro.commons.response;
using Org.BouncyCastle.Security;

namespace co.com.lorvoro.verify.signatures
{
    internal class XmlEnvelopedVerifier : VerifySign
    {
        internal override void Verify(CertificateCheck checker, ProcessResponseVerify response)
        {
            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            try
            {
                document.Load(new MemoryStream(Parameters.DocumentSigned));
            }
            catch (Exception e)
            {
                checker.Fail("VS06", "XML (" + e.Message + ")");
                return;
            }
            XmlNodeList signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count == 0)
            {
                checker.Fail("VS06", "el XML no contiene firmas");
                return;
            }
            foreach (XmlElement element in signatures)
            {
                SignedXml signedXml = new SignedXml(document);
                ArrayList certificates = new ArrayList();
                try
                {
                    signedXml.LoadXml(element);
                    foreach (KeyInfoClause clause in signedXml.KeyInfo)
                    {
                        if (clause is KeyInfoX509Data)
                        {
                            foreach (X509Certificate certificate in ((KeyInfoX509Data)clause).Certificates)
                            {
                                certificates.Add(DotNetUtilities.FromX509Certificate(certificate));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    checker.Fail("VS06", "XML (" + e.Message + ")");
                    continue;
                }
                if (certificates.Count == 0)
                {
                    checker.Fail("VS01", "la firma XML no trae el certificado del firmante (X509Data)");
                    continue;
                }
                Org.BouncyCastle.X509.X509Certificate signer = (Org.BouncyCastle.X509.X509Certificate)certificates[0];
                bool valid;
                try
                {
                    valid = signedXml.CheckSignature(new X509Certificate2(signer.GetEncoded()), true);
                }
                catch (Exception)
                {
                    valid = false;
                }
                if (!valid)
                {
                    checker.Fail("VS01", signer.SubjectDN.ToString());
                }
                checker.Check(signer, certificates);
            }
        }
    }
}
