using System;
using System.Collections.Generic;
using System.Text;
using co.com.lorvoro.certitoken;
using co.com.lorvoro.commons;
using co.com.lorvoro.listCertificate;
using co.com.lorvoro.listCertificate.model;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.sign.pdf;
using co.com.lorvoro.sign.pkcs7;
using NUnit.Framework;
using Org.BouncyCastle.Cms;

namespace SignDotNet.Tests
{
    /// <summary>
    /// Remote signing and the certificate list through the CertiToken stand-in services.
    /// </summary>
    public class CertiTokenTests
    {
        private static CertiTokenConfiguration Services()
        {
            return new CertiTokenConfiguration(Env.Servers.SignUrl, Env.Servers.ListUrl);
        }

        private static CertificateFromCertiToken User(String password)
        {
            return new CertificateFromCertiToken(Env.Servers.CertiTokenUser, password, Env.Servers.SignerSerial, Env.Servers.SignerIssuer);
        }

        private static PdfParameters Pdf(String password)
        {
            return new PdfParameters(PdfTests.MakePdf(1), Env.Crl(), User(password), Services());
        }

        [Test]
        public void PdfCertiTokenSignsEveryDocumentAtTheService()
        {
            List<ProcessResponseSign> responses = Env.Signer(SignFactory.PDFCertiToken, Pdf(Env.Servers.CertiTokenPassword), Pdf(Env.Servers.CertiTokenPassword)).signData();

            Assert.AreEqual(2, responses.Count);
            foreach (ProcessResponseSign response in responses)
            {
                Assert.IsTrue(response.isExito(), Env.Messages(response));
                PdfTests.Verified(response.getResultado(), 1);
            }
        }

        [Test]
        public void PdfCertiTokenReportsTheServiceRefusal()
        {
            ProcessResponseSign response = Env.Signer(SignFactory.PDFCertiToken, Pdf("equivocada")).signData()[0];

            Assert.IsFalse(response.isExito());
            StringAssert.Contains("Las credenciales de autenticación no son correctas", Env.Messages(response));
        }

        [Test]
        public void Pkcs7CertiTokenSignsAndCoSigns()
        {
            byte[] content = Encoding.UTF8.GetBytes("contenido firmado en CertiToken");
            PKCS7Parameters first = new PKCS7Parameters(content, Env.Crl(), User(Env.Servers.CertiTokenPassword), Services(), true);
            byte[] signed = Env.Signer(SignFactory.PKCS7CertiToken, first).signData()[0].getResultado();

            PKCS7Parameters second = new PKCS7Parameters(signed, Env.Crl(), User(Env.Servers.CertiTokenPassword), Services(), true);
            ProcessResponseSign coSigned = Env.Signer(SignFactory.PKCS7CertiToken, second).signData()[0];

            Assert.IsTrue(coSigned.isExito(), Env.Messages(coSigned));
            CmsSignedData cms = new CmsSignedData(coSigned.getResultado());
            Assert.AreEqual(content, (byte[])cms.SignedContent.GetContent());
            Assert.AreEqual(2, cms.GetSignerInfos().Count);
            foreach (SignerInformation signer in cms.GetSignerInfos().GetSigners())
            {
                foreach (Org.BouncyCastle.X509.X509Certificate certificate in cms.GetCertificates("Collection").GetMatches(signer.SignerID))
                {
                    Assert.IsTrue(signer.Verify(certificate));
                }
            }
        }

        [Test]
        public void ListCertificatesOfAUser()
        {
            EntityResponse response = new CertificateClient().GetListCertificates(new EntityRequest(Env.Servers.CertiTokenUser, Env.Servers.CertiTokenPassword), Services());

            Assert.IsTrue(response.IsSuccess);
            Assert.AreEqual(Env.Servers.SignerSerial, response.Entity.certificates[0].serial.ToUpperInvariant());
            Assert.AreEqual("Firmante Prueba", response.Entity.certificates[0].cn);
        }

        [Test]
        public void ListCertificatesRefusesWrongCredentialsUnknownAndEmptyUsers()
        {
            CertificateClient client = new CertificateClient();
            SignException wrong = Assert.Throws<SignException>(() => client.GetListCertificates(new EntityRequest("1001", "mala"), Services()));
            Assert.AreEqual("Las credenciales de autenticación no son correctas para el usuario: 1001", wrong.Message);
            SignException unknown = Assert.Throws<SignException>(() => client.GetListCertificates(new EntityRequest("9999", "x"), Services()));
            Assert.AreEqual("No existe el usuario ingresado: 9999", unknown.Message);
            Assert.AreEqual("El usuario no puede estar vacío.", Assert.Catch(() => client.GetListCertificates(new EntityRequest("", "x"), Services())).Message);
        }
    }
}
