// Stand-in for the maker's large-file CMS signer: signs or co-signs a file stream into another with
// BouncyCastle's CMS stream generator, never holding the content in memory.
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509.Store;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace co.com.lorvoro.verify.signatures.formats.pkcs7.LargeCMS
{
    public class SignedLargeCMS
    {
        public void EncodeAndSign(X509Certificate2 certificate, bool detached, FileStream input, FileStream output)
        {
            CmsSignedDataStreamGenerator generator = Generator(certificate, new ArrayList());
            using (Stream signed = generator.Open(output, !detached))
            {
                input.CopyTo(signed);
            }
        }

        /// <summary>Adds a signer to the attached CMS in input; its content goes through a temporary file.</summary>
        public void coSignLargeFile(X509Certificate2 certificate, FileStream input, FileStream output)
        {
            String temporary = Path.GetTempFileName();
            try
            {
                CmsSignedDataParser parser = new CmsSignedDataParser(input);
                CmsTypedStream content = parser.GetSignedContent();
                if (content == null)
                {
                    throw new CmsException("El archivo a cofirmar no contiene el documento firmado.");
                }
                using (FileStream copy = File.Create(temporary))
                {
                    content.ContentStream.CopyTo(copy);
                }
                ArrayList certificates = new ArrayList(parser.GetCertificates("Collection").GetMatches(null));
                CmsSignedDataStreamGenerator generator = Generator(certificate, certificates);
                generator.AddSigners(parser.GetSignerInfos());
                using (FileStream copy = File.OpenRead(temporary))
                using (Stream signed = generator.Open(output, parser.SignedContentType.Id, true))
                {
                    copy.CopyTo(signed);
                }
            }
            finally
            {
                File.Delete(temporary);
            }
        }

        private static CmsSignedDataStreamGenerator Generator(X509Certificate2 certificate, ArrayList certificates)
        {
            BcCertificate signer = DotNetUtilities.FromX509Certificate(certificate);
            if (!certificates.Contains(signer))
            {
                certificates.Add(signer);
            }
            CmsSignedDataStreamGenerator generator = new CmsSignedDataStreamGenerator();
            generator.AddSigner(DotNetUtilities.GetKeyPair(certificate.PrivateKey).Private, signer, CmsSignedDataStreamGenerator.DigestSha256);
            generator.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(certificates)));
            return generator;
        }
    }
}
