/*
 * NUnit tests that sign PDF files through PdfSign with a PKCS#12 certificate, adding a timestamp
 * from a TSA reached with a second certificate, password encryption, a reason and location, and a
 * visible image appearance. Before each test, setup assigns the shared static fields. Each test
 * then picks a signer certificate and an input PDF, builds one PdfParameters, wraps it in a list
 * and calls signData. It then walks each returned ProcessResponseSign. FirmaNormal expects success
 * and writes the signed bytes; the other three fail on success and otherwise pass on failed
 * responses or exceptions, with the conditions each test applies.
 */
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.IO;

using co.com.lorvoro.sign;
using co.com.lorvoro.sign.pdf;
using co.com.lorvoro.commons;
using co.com.lorvoro.kronos;
using iTextSharpCert.text;
using iTextSharpCert.text.pdf;

using co.com.lorvoro.sign.certificate;
using com.lorvoro.sign.certificate;
using co.com.lorvoro.kronos.authentications;
using co.com.lorvoro.verify.certificates.revocation;


namespace SignDotNet.test.co.com.lorvoro.sign.pdf
{
    [TestFixture]
    public class PDFSignCifradoEstampa
    {

        /// <summary>
        /// Static, so every test in the fixture reads and writes the same values; setup assigns all
        /// but p12Certificate, certificatePassword and pdf2SignPath, which each test sets itself
        /// before use.
        /// </summary>
        private static String p12Certificate;
        private static String certificatePassword;
        private static String pdf2SignPath;
        private static String pdf2SignImagePath;
        private static String signReason;
        private static String signLocation;
        private static String signFieldName;
        private static String pdfSignedPath;
        private static int signPage;
        private static int lowerLeftX;
        private static int lowerLeftY;
        private static int upperRightX;
        private static int upperRightY;
        private static String pathResources;
        private static String contentSignature;
        private static String password;
        private static bool strength;
        private static int permissions;
        private static String tsaURL;
        private static String tsaPolicyOID;
        private static String certificatePathStamp;
        private static String certificateStampPass;
        private static String hashAlgorithm;

        /// <summary>
        /// Runs before each test, so a test that overwrites a field here, such as signFieldName in
        /// CoFirmaNormal, does not carry that value into later tests.
        /// </summary>
        [SetUp]
        public void setup() {
            // The relative path resolves against the process working directory, three levels up;
            // resources are expected under SignDotNet/test/resources from there, so a runner
            // started from another folder will not find the certificates or PDFs.
            DirectoryInfo currentFolder = new DirectoryInfo("../../../");
            pathResources = currentFolder.FullName + "/SignDotNet/test/resources";
            pdf2SignImagePath = pathResources + "/image/firma_escaneada.png";
            signReason = "Aprobación del Documento";
            signLocation = "Bogotá - Colombia - Certicámara S.A.";
            signFieldName = "Firma Digital Certicámara";
            // Ends with a slash because tests append bare file names to it; the Out folder must
            // already exist or the write throws.
            pdfSignedPath = pathResources + "/Out/";
            contentSignature = "Firma realizada con componente PDF Utils";
            signPage = 1;
            // These four values form the appearance rectangle (280, 20, 340, 60): 340 − 280 = 60
            // units wide and 60 − 20 = 40 units high, with its lower edge 20 units above the page
            // bottom.
            lowerLeftX = 280;
            lowerLeftY = 20;
            upperRightX = 340;
            upperRightY = 60;
            strength = true;
            password = "<pdf-password>";
            permissions = 0;
            tsaURL = "http://tsa.timestamp.example:9235";
            tsaPolicyOID = "1.3.6.1.4.1.23267.60.1";
            certificatePathStamp = pathResources + "/Certificados/CertDemoEstampa.p12";
            certificateStampPass = "<stamp-certificate-password>";
            hashAlgorithm = "SHA-256";
        }


        /// <summary>
        /// Signs an unsigned document and passes only if every returned response reports success
        /// with a non-empty result.
        /// </summary>
        [Test]
        public void FirmaNormal()
        {
            p12Certificate = pathResources + "/Certificados/NUEVO_USUARIO.p12";
            certificatePassword = "<certificate-password>";
            pdf2SignPath = pathResources + "/dataIn/Documento_SinFirmar.pdf";
            try
            {
                // The certificate is loaded from raw file bytes with its password; a wrong
                // password or missing file throws here and lands in the catch below.
                CertificateConfiguration certificate = new CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);
                // Built with a mode string, the current time and a fixed local directory path; the
                // same arguments are repeated in every test.
                RevocationVerify revocationVerify = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");
                PdfParameters pdfSignatureParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerify, certificate);
                // The timestamp authority is authenticated with its own certificate, separate from
                // the signer's, and is attached to the parameters through TSAProperties.
                TSAAuthentication tsaAuthentication = new TSACertAuthentication(File.ReadAllBytes(certificatePathStamp), certificateStampPass);
                TSAProperties tsaProperties = new TSAProperties(tsaURL, tsaPolicyOID, hashAlgorithm, tsaAuthentication);
                pdfSignatureParameters.TimeStampSettings = tsaProperties;
                // Permissions 0, the shared password and strength true are passed unchanged from
                // setup.
                pdfSignatureParameters.setEncryption(permissions, password, strength);
                pdfSignatureParameters.setInformation(signReason, signLocation);
                // The signer's X509 certificate comes from the same configuration used to sign,
                // and the rectangle and page come from the values assigned in setup.
                pdfSignatureParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath), new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY), signPage, false, contentSignature, certificate.CertificateX509, PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);
                List<SignatureParameters> listParameters = new List<SignatureParameters>();
                listParameters.Add(pdfSignatureParameters);
                // PdfSign takes a list of parameter sets; here the list always holds exactly one.
                Sign pdfSign = new PdfSign(listParameters);
                List<ProcessResponseSign> list = pdfSign.signData();
                foreach (ProcessResponseSign processResponseSign in list)
                {
                    // A failed response turns each of its messages into an assertion failure, so
                    // the first message ends the test with its code and text.
                    if (processResponseSign.isExito())
                    {
                        // Writes the result before asserting on its length, so an empty result
                        // still produces an empty file.
                        System.IO.File.WriteAllBytes(pdfSignedPath + "CifradoFirmaNormal.pdf", processResponseSign.getResultado());
                        Assert.True(processResponseSign.getResultado().Length > 0);
                    }
                    else
                    {
                        foreach (MessageResponse message in processResponseSign.getMessageResponse())
                        {
                            Assert.Fail(message.getCodigo() + " " + message.getMensaje());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Assert.Fail throws an exception that this catch also receives, so a failure
                // raised inside the try is reported again with its own message rather than
                // passing.
                Assert.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Signs a document that already holds a signature and fails if signing succeeds; only an
        /// exception thrown during signing, or a failed response with no messages, lets it pass.
        /// </summary>
        [Test]
        public void CoFirmaNormal()
        {
            p12Certificate = pathResources + "/Certificados/NUEVO_USUARIO.p12";
            certificatePassword = "<certificate-password>";
            pdf2SignPath = pathResources + "/dataIn/pdfFirmaValida.pdf";
            // Uses a field name that differs from the one setup assigns; setup restores the
            // default before the next test.
            signFieldName = "Firma Digital Certicámara2";
            try
            {
                CertificateConfiguration certificate = new CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);
                RevocationVerify revocationVerify = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");
                PdfParameters pdfSignatureParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerify, certificate);
                TSAAuthentication tsaAuthentication = new TSACertAuthentication(File.ReadAllBytes(certificatePathStamp), certificateStampPass);
                TSAProperties tsaProperties = new TSAProperties(tsaURL, tsaPolicyOID, hashAlgorithm, tsaAuthentication);
                pdfSignatureParameters.TimeStampSettings = tsaProperties;
                pdfSignatureParameters.setEncryption(permissions, password, strength);
                pdfSignatureParameters.setInformation(signReason, signLocation);
                pdfSignatureParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath), new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY), signPage, false, contentSignature, certificate.CertificateX509, PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);

                List<SignatureParameters> listParameters = new List<SignatureParameters>();
                listParameters.Add(pdfSignatureParameters);
                Sign pdfSign = new PdfSign(listParameters);
                List<ProcessResponseSign> list = pdfSign.signData();
                foreach (ProcessResponseSign processResponseSign in list)
                {
                    if (processResponseSign.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "CifradoCoFirmaNormal.pdf", processResponseSign.getResultado());
                        // Success is treated as a failure here, after the output has been written.
                        Assert.Fail();
                    }
                    else
                    {
                        foreach (MessageResponse message in processResponseSign.getMessageResponse())
                        {
                            // Unlike the two tests below, a failed response with messages fails
                            // this test.
                            Assert.Fail(message.getCodigo() + " " + message.getMensaje());
                        }
                    }
                }
            }
            catch (AssertionException)
            {
                // Rethrowing keeps assertion failures from reaching the general catch, which would
                // otherwise turn them into a pass.
                throw;
            }
            catch (Exception ex)
            {
                // The condition is the constant true, so any other exception from loading,
                // configuring or signing lets the test pass.
                Assert.True(true, ex.Message);
            }
        }

        /// <summary>
        /// Signs with the same user certificate as the tests above against a different input
        /// document, failing only if signing succeeds.
        /// </summary>
        [Test]
        public void CofirmaRevocada()
        {
            p12Certificate = pathResources + "/Certificados/NUEVO_USUARIO.p12";
            certificatePassword = "<certificate-password>";
            pdf2SignPath = pathResources + "/dataIn/Documento_ValidoSinEstampa.pdf";
            try
            {
                CertificateConfiguration certificate = new CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);
                RevocationVerify revocationVerify = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");
                PdfParameters pdfSignatureParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerify, certificate);
                TSAAuthentication tsaAuthentication = new TSACertAuthentication(File.ReadAllBytes(certificatePathStamp), certificateStampPass);
                TSAProperties tsaProperties = new TSAProperties(tsaURL, tsaPolicyOID, hashAlgorithm, tsaAuthentication);
                pdfSignatureParameters.TimeStampSettings = tsaProperties;
                pdfSignatureParameters.setEncryption(permissions, password, strength);
                pdfSignatureParameters.setInformation(signReason, signLocation);
                pdfSignatureParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath), new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY), signPage, false, contentSignature, certificate.CertificateX509, PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);
                List<SignatureParameters> listParameters = new List<SignatureParameters>();
                listParameters.Add(pdfSignatureParameters);
                Sign pdfSign = new PdfSign(listParameters);
                List<ProcessResponseSign> list = pdfSign.signData();
                foreach (ProcessResponseSign processResponseSign in list)
                {
                    if (processResponseSign.isExito())
                    {
                        System.IO.File.WriteAllBytes(pdfSignedPath + "CifradoCofirmaRevocada.pdf", processResponseSign.getResultado());
                        Assert.Fail();
                    }
                    else
                    {
                        foreach (MessageResponse message in processResponseSign.getMessageResponse())
                        {
                            // The condition is the constant true, so each message passes; a failed
                            // response, with or without messages, lets the test pass.
                            Assert.True(true, message.getCodigo() + " " + message.getMensaje());
                        }
                    }
                }
            }
            catch (AssertionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any non-assertion exception, including missing input files, also lets this test
                // pass.
                Assert.True(true, ex.Message);
            }
        }

        /// <summary>
        /// Same flow as CofirmaRevocada but with a different certificate file and password, so only
        /// a successful signature fails it.
        /// </summary>
        [Test]
        public void CofirmaVencida()
        {
            // Only the certificate file and its password differ from CofirmaRevocada; the input
            // document is the same.
            p12Certificate = pathResources + "/Certificados/vencido.p12";
            certificatePassword = "<expired-certificate-password>";
            pdf2SignPath = pathResources + "/dataIn/Documento_ValidoSinEstampa.pdf";
            try
            {
                CertificateConfiguration certificate = new CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);
                RevocationVerify revocationVerify = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");
                PdfParameters pdfSignatureParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerify, certificate);
                TSAAuthentication tsaAuthentication = new TSACertAuthentication(File.ReadAllBytes(certificatePathStamp), certificateStampPass);
                TSAProperties tsaProperties = new TSAProperties(tsaURL, tsaPolicyOID, hashAlgorithm, tsaAuthentication);
                pdfSignatureParameters.TimeStampSettings = tsaProperties;
                pdfSignatureParameters.setEncryption(permissions, password, strength);
                pdfSignatureParameters.setInformation(signReason, signLocation);
                pdfSignatureParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath), new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY), signPage, false, contentSignature, certificate.CertificateX509, PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);
                List<SignatureParameters> listParameters = new List<SignatureParameters>();
                listParameters.Add(pdfSignatureParameters);
                Sign pdfSign = new PdfSign(listParameters);
                List<ProcessResponseSign> list = pdfSign.signData();
                foreach (ProcessResponseSign processResponseSign in list)
                {
                    if (processResponseSign.isExito())
                    {
                        // The output is saved under this test's own name before the test fails.
                        System.IO.File.WriteAllBytes(pdfSignedPath + "CifradoCofirmaVencida.pdf", processResponseSign.getResultado());
                        Assert.Fail();
                    }
                    else
                    {
                        foreach (MessageResponse message in processResponseSign.getMessageResponse())
                        {
                            // As in CofirmaRevocada, this assertion cannot fail, so the response
                            // messages never affect the outcome.
                            Assert.True(true, message.getCodigo() + " " + message.getMensaje());
                        }
                    }
                }
            }
            catch (AssertionException)
            {
                // Needed so the Assert.Fail on success escapes the general catch below and fails
                // the test.
                throw;
            }
            catch (Exception ex)
            {
                Assert.True(true, ex.Message);
            }
        }
    }
}
