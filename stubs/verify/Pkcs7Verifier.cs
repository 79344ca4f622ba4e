// Stand-in for the maker's signature verifier (PKCS#7 part): attached or detached CMS, from bytes
// or streamed from a file, each signer and its certificate checked.
using System;
using System.Collections;
using System.IO;
using co.com.lorvoro.commons.response;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

namespace co.com.lorvoro.verify.signatures
{
    internal class Pkcs7Verifier : VerifySign
    {
        private readonly bool attached;

        internal Pkcs7Verifier(bool attached)
        {
            this.attached = attached;
        }

        internal override void Verify(CertificateCheck checker, ProcessResponseVerify response)
        {
            byte[] detached = attached ? null : Parameters.SignedContentDetached;
            if (!attached && detached == null)
            {
                checker.Fail("VS06", "CMS separado sin el contenido firmado");
                return;
            }
            SignerInformationStore signers;
            IX509Store certificates;
            try
            {
                if (Parameters.DocumentStream != null)
                {
                    CmsSignedDataParser parser = attached ? new CmsSignedDataParser(Parameters.DocumentStream)
                        : new CmsSignedDataParser(new CmsTypedStream(new MemoryStream(detached, false)), Parameters.DocumentStream);
                    CmsTypedStream content = parser.GetSignedContent();
                    if (content == null)
                    {
                        checker.Fail("VS06", "el CMS no contiene el documento");
                        return;
                    }
                    content.Drain();
                    signers = parser.GetSignerInfos();
                    certificates = parser.GetCertificates("Collection");
                }
                else
                {
                    CmsSignedData cms = attached ? new CmsSignedData(Parameters.DocumentSigned)
                        : new CmsSignedData(new CmsProcessableByteArray(detached), Parameters.DocumentSigned);
                    if (cms.SignedContent == null)
                    {
                        checker.Fail("VS06", "el CMS no contiene el documento");
                        return;
                    }
                    if (attached)
                    {
                        MemoryStream clear = new MemoryStream();
                        cms.SignedContent.Write(clear);
                        response.setDocumentClear(clear.ToArray());
                    }
                    signers = cms.GetSignerInfos();
                    certificates = cms.GetCertificates("Collection");
                }
            }
            catch (Exception e)
            {
                response.setDocumentClear(null);
                checker.Fail("VS06", "CMS (" + e.Message + ")");
                return;
            }
            ICollection all = certificates.GetMatches(null);
            foreach (SignerInformation signer in signers.GetSigners())
            {
                X509Certificate cert = null;
                foreach (X509Certificate candidate in certificates.GetMatches(signer.SignerID))
                {
                    cert = candidate;
                }
                if (cert == null)
                {
                    checker.Fail("VS01", "el CMS no trae el certificado del firmante " + signer.SignerID.Issuer);
                    continue;
                }
                bool valid;
                try
                {
                    valid = signer.Verify(cert.GetPublicKey());
                }
                catch (Exception)
                {
                    valid = false;
                }
                if (!valid)
                {
                    checker.Fail("VS01", cert.SubjectDN.ToString());
                }
                checker.Check(cert, all);
            }
        }
    }
}
