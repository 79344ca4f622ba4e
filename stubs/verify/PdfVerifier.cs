// Stand-in for the maker's signature verifier (PDF part): each signature field of the PDF is
// verified with the served iTextSharp.LGPLv2.Core, then its signing certificate is checked.
extern alias bc2;
using System;
using System.Collections;
using System.Text;
using co.com.lorvoro.commons.response;
using iTextSharp.text.pdf;
using Org.BouncyCastle.X509;

namespace co.com.lorvoro.verify.signatures
{
    internal class PdfVerifier : VerifySign
    {
        internal override void Verify(CertificateCheck checker, ProcessResponseVerify response)
        {
            PdfReader reader;
            try
            {
                reader = Parameters.PdfPasswordCypher != null
                    ? new PdfReader(Parameters.DocumentSigned, Encoding.UTF8.GetBytes(Parameters.PdfPasswordCypher))
                    : new PdfReader(Parameters.DocumentSigned);
            }
            catch (Exception e)
            {
                checker.Fail("VS06", "PDF (" + e.Message + ")");
                return;
            }
            try
            {
                AcroFields fields = reader.AcroFields;
                var names = fields.GetSignatureNames();
                if (names.Count == 0)
                {
                    checker.Fail("VS06", "el PDF no contiene firmas");
                }
                foreach (String name in names)
                {
                    PdfPkcs7 pkcs7;
                    bool valid;
                    try
                    {
                        pkcs7 = fields.VerifySignature(name);
                        valid = pkcs7.Verify();
                    }
                    catch (Exception e)
                    {
                        checker.Fail("VS01", name + " (" + e.Message + ")");
                        continue;
                    }
                    X509Certificate signer = Convert(pkcs7.SigningCertificate);
                    if (!valid)
                    {
                        checker.Fail("VS01", name + ", " + signer.SubjectDN);
                    }
                    ArrayList certificates = new ArrayList();
                    foreach (bc2::Org.BouncyCastle.X509.X509Certificate certificate in pkcs7.Certificates)
                    {
                        certificates.Add(Convert(certificate));
                    }
                    checker.Check(signer, certificates);
                }
            }
            finally
            {
                reader.Close();
            }
        }

        private static X509Certificate Convert(bc2::Org.BouncyCastle.X509.X509Certificate certificate)
        {
            return new X509CertificateParser().ReadCertificate(certificate.GetEncoded());
        }
    }
}
