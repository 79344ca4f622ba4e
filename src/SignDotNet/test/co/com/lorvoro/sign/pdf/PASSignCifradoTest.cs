/*
 * NUnit tests that sign a PDF with a PKCS#12 certificate and ask for the output to be encrypted.
 * Every test follows the same steps: load the certificate bytes, build a revocation check, wrap
 * the PDF bytes in PdfParameters, then apply the encryption, reason/location and visible-signature
 * settings. It then hands a one-item list to PdfSign.signData and walks the responses. Before each
 * test, setup refills the shared static fields; each test then sets its own certificate, password
 * and input file. FirmaNormal needs a successful, non-empty result, while the other three fail
 * whenever a successful response comes back, after saving its bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using co.com.lorvoro.commons;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.pdf;
using co.com.lorvoro.verify.certificates.revocation;
using com.lorvoro.sign.certificate;
using iTextSharpCert.text;
using iTextSharpCert.text.pdf;
using NUnit.Framework;

namespace SignDotNet.test.co.com.lorvoro.sign.pdf
{
    [TestFixture]
    public class PASSignCifradoTest
    {
        /// <summary>
        /// The fields are static and shared by all tests; setup rewrites the common ones before
        /// each test, and every test assigns the certificate path, password and input path itself.
        /// </summary>
        static string p12Certificate;
        static string certificatePassword;
        static string pdf2SignPath;
        static string pdf2SignImagePath;
        static string signReason;
        static string signLocation;
        static string signFieldName;
        static string pdfSignedPath;
        static int signPage;
        static int lowerLeftX;
        static int lowerLeftY;
        static int upperRightX;
        static int upperRightY;
        static string pathResources;
        static String contentSignature;
        static String password;
        static Boolean strength;
        static int permissions;

        /// <summary>
        /// NUnit runs this before every test, so the field-name override in CoFirmaNormal is reset
        /// to the default for the tests that run after it.
        /// </summary>
        [SetUp]
    public void setup()
        {
            // Resources are found three directories above the working directory, so every path
            // here depends on where the test runner starts.
            DirectoryInfo directory = new DirectoryInfo("../../../");
            pathResources = directory.FullName + "/SignDotNet/test/resources";
            pdf2SignImagePath = pathResources + "/image/firma_escaneada.png";
            signReason = "Aprobación del Documento";
            signLocation = "Bogotá - Colombia - Certicámara S.A.";
            signFieldName = "Firma Digital Certicámara";
            pdfSignedPath = pathResources + "/Out/";
            contentSignature = "Firma realizada con componente PDF Utils";
            signPage = 1;
            // These four values become the signature rectangle in the order lower-left x,
            // lower-left y, upper-right x, upper-right y, giving a box 60 wide (340 - 280) and 40
            // high (60 - 20) on the page set by signPage.
            lowerLeftX = 280;
            lowerLeftY = 20;
            upperRightX = 340;
            upperRightY = 60;
            strength = true;
            password = "<pdf-password>";
            // Zero grants no extra permissions to the encrypted output; password and strength are
            // passed with it to setEncryption.
            permissions = 0;
        }

        [Test]
        public void FirmaNormal()
        {
            p12Certificate = pathResources + "/Certificados/NUEVO_USUARIO.p12";
            certificatePassword = "<p12-password>";
            pdf2SignPath = pathResources + "/dataIn/Documento_SinFirmar.pdf";

            try
            {
                
                // The .p12 bytes and their password give the signing certificate; its
                // CertificateX509 is passed again below to setImageSettings for the visible
                // signature.
                CertificateConfiguration certificateConfiguration = new CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);

                // The revocation check gets a mode string, the current time and a local directory
                // path; every test in this class builds it with the same values.
                RevocationVerify verification = new RevocationVerify("OCSP_ONLY", DateTime.Now ,"c:/temp/crl");
                
                
                PdfParameters parameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath),verification, certificateConfiguration);

                // The permissions, password and strength from setup are passed unchanged, so every
                // test requests the same encryption for its output.
                parameters.setEncryption(permissions, password, strength);
                parameters.setInformation(signReason, signLocation);
                // The arguments are the field name, the image bytes, the rectangle, the page, a
                // false flag, the descriptive text, the signer's certificate and a rendering mode
                // that shows the name together with the description.
                parameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath),
                    new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY),
                    signPage, false, contentSignature, certificateConfiguration.CertificateX509,
                    PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);

                // PdfSign takes a list, so the single document is wrapped in one, and the
                // responses come back as a list that is looped over.
                List<SignatureParameters> filesParameters = new List<SignatureParameters>();
                filesParameters.Add(parameters);
                Sign pdfSign = new PdfSign(filesParameters);

                List<ProcessResponseSign> responseSign = pdfSign.signData();

                foreach (ProcessResponseSign sign in responseSign)
                {
                    // The signed bytes are written before the length check, so the output file
                    // exists even when that assertion fails.
                    if (sign.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "CifradoFirmaNormal.pdf", sign.getResultado());
                        Assert.True(sign.getResultado().Length > 0);
                    }
                    else
                    {
                        // The first message of a failed response ends the test; because
                        // Assert.Fail throws, the catch below receives that exception and fails
                        // again with the same message.
                        foreach (MessageResponse message in sign.getMessageResponse())
                        {
                            Assert.Fail(message.getCodigo() + " " + message.getMensaje());
                        }
                    }
                }
            }
            catch (Exception e)
            {

                Assert.Fail(e.Message);
            }
        }
        [Test]
        public void CoFirmaNormal()
        {
            p12Certificate = pathResources + "/Certificados/NUEVO_USUARIO.p12";
            certificatePassword = "<p12-password>";
            pdf2SignPath = pathResources + "/dataIn/pdfFirmaValida.pdf";
            // Only this test overrides the field name, and setup restores the default before the
            // next test runs.
            signFieldName = "Firma Digital Certicámara2";

            try
            {

                CertificateConfiguration certificateConfiguration = new CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);

                RevocationVerify verification = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");


                PdfParameters parameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), verification, certificateConfiguration);

                parameters.setEncryption(permissions, password, strength);
                parameters.setInformation(signReason, signLocation);
                parameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath),
                    new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY),
                    signPage, false, contentSignature, certificateConfiguration.CertificateX509,
                    PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);

                List<SignatureParameters> filesParameters = new List<SignatureParameters>();
                filesParameters.Add(parameters);
                Sign pdfSign = new PdfSign(filesParameters);

                List<ProcessResponseSign> responseSign = pdfSign.signData();

                foreach (ProcessResponseSign sign in responseSign)
                {
                    if (sign.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "CifradoCoFirmaNormal.pdf", sign.getResultado());
                        // A successful response fails the test once its output has been saved
                        // under this test's name.
                        Assert.Fail();
                    }
                    else
                    {
                        // A failed response that carries messages fails the test as well, so a
                        // response that comes back passes only when it is unsuccessful and has no
                        // messages.
                        foreach (MessageResponse message in sign.getMessageResponse())
                        {                            
                            Assert.Fail(message.getCodigo() + " " + message.getMensaje());
                        }
                    }
                }
            }
            catch (AssertionException)
            {
                throw;
            }
            catch (Exception e)
            {

                // Any exception but a failed assertion passes, so an unexpected error such as a
                // missing file is indistinguishable from the expected refusal.
                Assert.True(true, e.Message);
            }
        }
        [Test]
        public void CofirmaRevocada()
        {
            p12Certificate = pathResources + "/Certificados/NUEVO_USUARIO.p12";
            certificatePassword = "<p12-password>";
            // This test uses the same certificate as FirmaNormal; only the input document differs.
            pdf2SignPath = pathResources + "/dataIn/Documento_ValidoSinEstampa.pdf";

            try
            {

                CertificateConfiguration certificateConfiguration = new CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);

                RevocationVerify verification = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");


                PdfParameters parameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), verification, certificateConfiguration);

                parameters.setEncryption(permissions, password, strength);
                parameters.setInformation(signReason, signLocation);
                parameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath),
                    new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY),
                    signPage, false, contentSignature, certificateConfiguration.CertificateX509,
                    PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);

                List<SignatureParameters> filesParameters = new List<SignatureParameters>();
                filesParameters.Add(parameters);
                Sign pdfSign = new PdfSign(filesParameters);

                List<ProcessResponseSign> responseSign = pdfSign.signData();

                foreach (ProcessResponseSign sign in responseSign)
                {
                    if (sign.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "CifradoCofirmaRevocada.pdf", sign.getResultado());
                        Assert.Fail();
                    }
                    else
                    {
                        // Messages from a refused response are only reported: Assert.True(true,
                        // ...) cannot fail, so a refusal passes whether or not it carries
                        // messages.
                        foreach (MessageResponse message in sign.getMessageResponse())
                        {
                            Assert.True(true, message.getCodigo() + " " + message.getMensaje());
                        }
                    }
                }
            }
            catch (AssertionException)
            {
                throw;
            }
            catch (Exception e)
            {

                Assert.True(true, e.Message);
            }
        }
        [Test]
        public void CofirmaVencida()
        {
            // A separate certificate file with its own password is used; the input document,
            // revocation check and settings match CofirmaRevocada.
            p12Certificate = pathResources + "/Certificados/vencido.p12";
            certificatePassword = "<expired-p12-password>";
            pdf2SignPath = pathResources + "/dataIn/Documento_ValidoSinEstampa.pdf";

            try
            {

                CertificateConfiguration certificateConfiguration = new CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);

                RevocationVerify verification = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");


                PdfParameters parameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), verification, certificateConfiguration);

                parameters.setEncryption(permissions, password, strength);
                parameters.setInformation(signReason, signLocation);
                parameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath),
                    new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY),
                    signPage, false, contentSignature, certificateConfiguration.CertificateX509,
                    PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);

                List<SignatureParameters> filesParameters = new List<SignatureParameters>();
                filesParameters.Add(parameters);
                Sign pdfSign = new PdfSign(filesParameters);

                List<ProcessResponseSign> responseSign = pdfSign.signData();

                foreach (ProcessResponseSign sign in responseSign)
                {
                    if (sign.isExito())
                    {
                        // The output is saved under this test's own name before the test fails.
                        File.WriteAllBytes(pdfSignedPath + "CifradoCofirmaVencida.pdf", sign.getResultado());
                        Assert.Fail();
                    }
                    else
                    {
                        foreach (MessageResponse message in sign.getMessageResponse())
                        {
                            Assert.True(true, message.getCodigo() + " " + message.getMensaje());
                        }
                    }
                }
            }
            catch (AssertionException)
            {
                throw;
            }
            catch (Exception e)
            {

                Assert.True(true, e.Message);
            }
        }
    }
}
