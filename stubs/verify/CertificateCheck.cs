// Stand-in for the maker's signature verifier (certificate part): validity at the validation date,
// the issuer's signature when the issuer is at hand, and revocation from CRL files and OCSP.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using co.com.lorvoro.commons;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.certificates.revocation;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.Oiw;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace co.com.lorvoro.verify.signatures
{
    internal class CertificateCheck
    {
        private static readonly Dictionary<String, String> Texts = new Dictionary<String, String>
        {
            { "VS01", "La firma no es válida" },
            { "VS02", "El certificado está expirado o aún no es válido en la fecha de validación" },
            { "VS03", "El certificado está revocado según la CRL" },
            { "VS04", "El certificado está revocado según el servicio OCSP" },
            { "VS05", "No se pudo consultar el estado de revocación del certificado" },
            { "VS06", "El documento no es una firma válida" },
            { "VS07", "La firma del certificado no corresponde a la de su emisor" }
        };

        private readonly RevocationVerify revocation;
        private readonly DateTime date;
        private readonly ProcessResponse response;

        internal CertificateCheck(RevocationVerify revocation, DateTime validationDate, ProcessResponse response)
        {
            this.revocation = revocation;
            this.date = validationDate.ToUniversalTime();
            this.response = response;
        }

        internal void Fail(String code, String detail)
        {
            MessageResponse message = new MessageResponse();
            message.setCodigo(code);
            message.setMensaje(Texts[code] + (detail == null ? "" : ": " + detail));
            response.addMessage(message);
        }

        /// <summary>Checks the signer certificate; others are the certificates that came with the signature.</summary>
        internal void Check(X509Certificate cert, IEnumerable others)
        {
            String subject = cert.SubjectDN.ToString();
            if (date < cert.NotBefore || date > cert.NotAfter)
            {
                Fail("VS02", subject + " (válido del " + cert.NotBefore.ToString("u") + " al " + cert.NotAfter.ToString("u")
                    + ", fecha de validación " + date.ToString("u") + ")");
            }
            X509Certificate issuer = null;
            foreach (X509Certificate other in others)
            {
                if (other.SubjectDN.Equivalent(cert.IssuerDN))
                {
                    issuer = other;
                }
            }
            if (issuer != null)
            {
                try
                {
                    cert.Verify(issuer.GetPublicKey());
                }
                catch (Exception e)
                {
                    Fail("VS07", subject + " (" + e.Message + ")");
                }
            }
            if (revocation == null)
            {
                return;
            }
            bool crlFirst = revocation.Type == VerifyType.CRL_ONLY || revocation.Type == VerifyType.CRL_OCSP;
            List<String> reasons = new List<String>();
            for (int i = 0; i < 2; i++)
            {
                bool useCrl = (i == 0) == crlFirst;
                if (useCrl ? !revocation.Crl : !revocation.Ocsp)
                {
                    continue;
                }
                String reason = useCrl ? CheckCrl(cert, issuer) : CheckOcsp(cert, issuer);
                if (reason == null)
                {
                    return;
                }
                reasons.Add(reason);
            }
            if (reasons.Count > 0)
            {
                Fail("VS05", subject + ": " + String.Join("; ", reasons));
            }
        }

        /// <summary>Null when the CRLs answered (revoked or not); otherwise why they could not.</summary>
        private String CheckCrl(X509Certificate cert, X509Certificate issuer)
        {
            String folder = revocation.CrlPathDirectory;
            if (folder == null || !Directory.Exists(folder))
            {
                return "la carpeta de CRL no existe (" + folder + ")";
            }
            bool found = false;
            foreach (String file in Directory.GetFiles(folder))
            {
                X509Crl crl;
                try
                {
                    crl = new X509CrlParser().ReadCrl(File.ReadAllBytes(file));
                    if (crl == null || !crl.IssuerDN.Equivalent(cert.IssuerDN))
                    {
                        continue;
                    }
                    if (issuer != null)
                    {
                        crl.Verify(issuer.GetPublicKey());
                    }
                }
                catch (Exception)
                {
                    continue;
                }
                found = true;
                X509CrlEntry entry = crl.GetRevokedCertificate(cert.SerialNumber);
                if (entry != null && entry.RevocationDate <= date)
                {
                    Fail("VS03", cert.SubjectDN + ", revocado el " + entry.RevocationDate.ToString("u"));
                    return null;
                }
            }
            return found ? null : "no hay una CRL de " + cert.IssuerDN + " en " + folder;
        }

        /// <summary>Null when the OCSP responder answered good or revoked; otherwise why it could not.</summary>
        private String CheckOcsp(X509Certificate cert, X509Certificate issuer)
        {
            String url = OcspUrl(cert);
            if (url == null)
            {
                return "el certificado no indica un servicio OCSP (AuthorityInformationAccess)";
            }
            try
            {
                CertificateID id = issuer != null ? new CertificateID(CertificateID.HashSha1, issuer, cert.SerialNumber) : IdFromKeyIdentifier(cert);
                if (id == null)
                {
                    return "no se tiene el certificado emisor ni su identificador de llave";
                }
                OcspReqGenerator generator = new OcspReqGenerator();
                generator.AddRequest(id);
                OcspResp ocspResp = new OcspResp(Post(url, generator.Generate().GetEncoded()));
                if (ocspResp.Status != OcspRespStatus.Successful)
                {
                    return "el servicio OCSP respondió con estado " + ocspResp.Status;
                }
                BasicOcspResp basic = (BasicOcspResp)ocspResp.GetResponseObject();
                X509Certificate[] certs = basic.GetCerts();
                X509Certificate responder = issuer ?? (certs.Length > 0 ? certs[0] : null);
                if (responder == null || !basic.Verify(responder.GetPublicKey()))
                {
                    return "la respuesta OCSP no tiene una firma válida";
                }
                foreach (SingleResp single in basic.Responses)
                {
                    if (!single.GetCertID().SerialNumber.Equals(cert.SerialNumber))
                    {
                        continue;
                    }
                    Object status = single.GetCertStatus();
                    RevokedStatus revoked = status as RevokedStatus;
                    if (status != null && revoked == null)
                    {
                        return "el servicio OCSP no conoce el certificado";
                    }
                    if (revoked != null && revoked.RevocationTime <= date)
                    {
                        Fail("VS04", cert.SubjectDN + ", revocado el " + revoked.RevocationTime.ToString("u"));
                    }
                    return null;
                }
                return "la respuesta OCSP no trae el estado del certificado";
            }
            catch (Exception e)
            {
                return "error al consultar el servicio OCSP " + url + " (" + e.Message + ")";
            }
        }

        /// <summary>The OCSP responder named in the certificate's AuthorityInformationAccess, or null.</summary>
        internal static String OcspUrl(X509Certificate cert)
        {
            Asn1OctetString value = cert.GetExtensionValue(X509Extensions.AuthorityInfoAccess);
            if (value == null)
            {
                return null;
            }
            AuthorityInformationAccess aia = AuthorityInformationAccess.GetInstance(X509ExtensionUtilities.FromExtensionValue(value));
            foreach (AccessDescription description in aia.GetAccessDescriptions())
            {
                if (description.AccessMethod.Equals(X509ObjectIdentifiers.OcspAccessMethod)
                    && description.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
                {
                    return DerIA5String.GetInstance(description.AccessLocation.Name).GetString();
                }
            }
            return null;
        }

        /// <summary>The OCSP certificate id built from the issuer name and the authority key identifier.</summary>
        private static CertificateID IdFromKeyIdentifier(X509Certificate cert)
        {
            Asn1OctetString value = cert.GetExtensionValue(X509Extensions.AuthorityKeyIdentifier);
            byte[] keyId = value == null ? null : AuthorityKeyIdentifier.GetInstance(X509ExtensionUtilities.FromExtensionValue(value)).GetKeyIdentifier();
            if (keyId == null)
            {
                return null;
            }
            byte[] nameHash = DigestUtilities.CalculateDigest("SHA1", cert.IssuerDN.GetEncoded());
            return new CertificateID(new CertID(new AlgorithmIdentifier(OiwObjectIdentifiers.IdSha1, DerNull.Instance),
                new DerOctetString(nameHash), new DerOctetString(keyId), new DerInteger(cert.SerialNumber)));
        }

        /// <summary>Posts an encoded OCSP request and returns the responder's encoded answer.</summary>
        internal static byte[] Post(String url, byte[] body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/ocsp-request";
            request.Accept = "application/ocsp-response";
            request.Timeout = 15000;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (WebResponse webResponse = request.GetResponse())
            using (MemoryStream memory = new MemoryStream())
            {
                webResponse.GetResponseStream().CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
