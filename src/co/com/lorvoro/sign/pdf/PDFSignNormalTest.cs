/*
 * Runs the PDF signer through several NUnit cases: a plain visible signature, an encrypted input,
 * a cosignature, a revoked certificate and an expired certificate (both expected to be rejected),
 * and signatures with time stamp and LTV, one of them also carrying biometric XML. Before each
 * test, setup restores the shared static paths, texts, field name, page and rectangle. Each test
 * then sets its own certificate and input paths. Each test loads the signer from a p12 file,
 * builds a RevocationVerify and a PdfParameters, and passes a one-element list to a signer. It
 * writes each successful result under Out and asserts on the responses. Any exception fails the
 * test.
 */
using NUnit.Framework;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using iTextSharpCert.text;
using iTextSharpCert.text.pdf;
using co.com.lorvoro.commons;
using co.com.lorvoro.crypt;
using co.com.lorvoro.kronos;
using co.com.lorvoro.kronos.authentications;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.utils;
using co.com.lorvoro.verify.certificates.revocation;

namespace co.com.lorvoro.sign.pdf
{
    /// <summary>
    /// All tests share these static fields, so each test reassigns the certificate and input paths
    /// it needs after setup has reset the rest.
    /// </summary>
    [TestFixture]
    public class PDFSignNormalTest
    {
        /// <summary>
        /// P12 certificate for UNIT TEST
        /// </summary>
        private static string p12Certificate;

        /// <summary>
        /// p12 certificate password for unit test
        /// </summary>
        private static string certificatePassword;

        /// <summary>
        /// P12 certificate used to authenticate against the TSA
        /// </summary>
        private static string TSp12Certificate;

        /// <summary>
        /// password of the TSA certificate
        /// </summary>
        private static string TScertificatePassword;

        /// <summary>
        /// PDF to be signed
        /// </summary>
        private static string pdf2SignPath;

        /// <summary>
        /// Path with ScanSignature
        /// </summary>
        private static string pdf2SignImagePath;

        /// <summary>
        /// reason to sign
        /// </summary>
        private static string signReason;

        /// <summary>
        /// location sign
        /// </summary>
        private static string signLocation;

        /// <summary>
        /// signature field name
        /// </summary>
        private static string signFieldName;

        /// <summary>
        /// TSA url
        /// </summary>
        private static string tsa;

        /// <summary>
        /// destiny path
        /// </summary>
        private static string pdfSignedPath;

        /// <summary>
        /// page where signature'll be placed
        /// </summary>
        private static int signPage;

        /// <summary>
        /// signature inferior left X coordinate
        /// </summary>
        private static int lowerLeftX;

        /// <summary>
        /// signature inferior left Y coordinate
        /// </summary>
        private static int lowerLeftY;

        /// <summary>
        /// signature superior right X coordinate
        /// </summary>
        private static int upperRightX;

        /// <summary>
        /// signature superior right Y coordinate
        /// </summary>
        private static int upperRightY;

        /// <summary>
        /// path Resources by Test
        /// </summary>
        private static string pathResources;

        /// <summary>
        /// Content to be seen in signature
        /// </summary>
        private static string contentSignature;

        /// <summary>
        /// TSA policy OID
        /// </summary>
        private static string tsaPolicyOID = "1.3.6.1.4.1.23267.60.1";

        /// <summary>
        /// hash algorithm for the time stamp
        /// </summary>
        private static string hashAlgorithm = "SHA-256";

        /// <summary>
        /// [SetUp] makes NUnit run this before each test, which resets signFieldName and the
        /// rectangle after any test that changed them. Main2 and Mains also call it directly, and a
        /// second run only reassigns the same values.
        /// </summary>
        [SetUp]
        public static void setup()
        {
            // The path is relative to the current directory at test time, so the resources folder
            // must sit three levels above it.
            DirectoryInfo projectRoot = new DirectoryInfo("../../../");
            pathResources = projectRoot.FullName + "/SignDotNet/test/resources";
            pdf2SignImagePath = pathResources + "/image/firma_escaneada.png";

            signReason = "Aprobación del Documento";
            signLocation = "Bogotá - Colombia - Certicámara S.A.";
            signFieldName = "Firma Digital Certicámara";
            pdfSignedPath = pathResources + "/Out/";
            contentSignature = "Firmado con SignDotNet";

            signPage = 1;
            lowerLeftX = 280;
            lowerLeftY = 20;
            // The box runs from (280, 20) to (500, 200), which is 220 wide and 180 high, on page
            // 1.
            upperRightX = 500;
            upperRightY = 200;
        }

        /// <summary>
        /// Signature with time stamp and LTV
        /// </summary>
        [Test]
        public static void Main2()
        {
            setup();

            p12Certificate = pathResources + "/Certificados/firmante_produccion.p12";
            certificatePassword = "<production-certificate-password>";
            pdf2SignPath = pathResources + "/dataIn/Documento_SinFirmar.pdf";

            try
            {
                // Loads the signer's certificate and key from the p12 bytes and password. A wrong
                // password or file surfaces as an exception that fails the test.
                CertificateConfiguration keyConfiguration = new global::com.lorvoro.sign.certificate.CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);

                RevocationVerify revocation = new RevocationVerify("CRL_ONLY", DateTime.Now, "c:/crl/crl");

                tsa = "http://203.0.113.10:9235";
                TSp12Certificate = pathResources + "/Certificados/EstampaPruebas.p12";
                TScertificatePassword = "<test-password>";

                // The TSA client is authenticated with its own p12, separate from the signer's
                // certificate. The third argument is passed as null.
                TSAAuthentication tsaAuthentication = new TSACertAuthentication(File.ReadAllBytes(TSp12Certificate), TScertificatePassword, null);
                // One TSAProperties object feeds both the signature time stamp and the LTV step
                // below.
                TSAProperties tsaProperties = new TSAProperties(tsa, tsaPolicyOID, hashAlgorithm, tsaAuthentication);

                PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocation, keyConfiguration);
                pdfParameters.setInformation(signReason, signLocation);
                // No image settings are set in this test, so any appearance comes from the
                // library's defaults.
                pdfParameters.TimeStampSettings = tsaProperties;

                string tsaPath = pathResources + "\\TSAs\\";
                // The LTV step gets a TSAs folder written with backslashes, the same TSA settings
                // and the same revocation object used for signing.
                pdfParameters.setLtv(tsaPath, tsaProperties, revocation);

                List<SignatureParameters> signList = new List<SignatureParameters>();
                signList.Add(pdfParameters);

                // The signer comes from the factory here, while the other tests create PdfSign
                // directly. Both return the same list of responses.
                Sign sign = SignFactory.getSigner(SignFactory.PDF, signList);
                List<ProcessResponseSign> responses = sign.signData();
                foreach (ProcessResponseSign response in responses)
                {
                    if (response.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "FirmadoLTV.pdf", response.getResultado());
                        // Success requires a non-empty result as well as a successful response.
                        Assert.True(response.getResultado().Length > 0);
                    }
                    else
                    {
                        foreach (MessageResponse responseMessage in response.getMessageResponse())
                        {
                            Assert.Fail(responseMessage.getCodigo() + " " + responseMessage.getMensaje());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        /// <summary>
        /// Signature with time stamp, LTV and biometric data
        /// </summary>
        [Test]
        public static void Mains()
        {
            setup();

            p12Certificate = pathResources + "/certificates/firmante_produccion.p12";
            certificatePassword = "<production-certificate-password>";
            pdf2SignPath = pathResources + "/dataIn/prueba_sinFirmar.pdf";

            try
            {
                CertificateConfiguration keyConfiguration = new global::com.lorvoro.sign.certificate.CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);

                // This test checks revocation with the OCSP_CRL mode, unlike the CRL_ONLY and
                // OCSP_ONLY modes used elsewhere.
                RevocationVerify revocation = new RevocationVerify("OCSP_CRL", DateTime.Now, "c:/crl/crl");

                tsa = "http://203.0.113.10:9235";
                TSp12Certificate = pathResources + "/certificates/pruebas.p12";
                TScertificatePassword = "<test-password>";

                TSAAuthentication tsaAuthentication = new TSACertAuthentication(File.ReadAllBytes(TSp12Certificate), TScertificatePassword, null);
                TSAProperties tsaProperties = new TSAProperties(tsa, tsaPolicyOID, hashAlgorithm, tsaAuthentication);

                Crypt crypt = new Crypt();
                string biometricData = "Rk1SACAyMAAAAAE+AAABQAHgAMUAxQEAAQBkMEB3AaVkAIDxAVRYAECMAYJhAEC5AZZkAEDMAI5yAEBNAXdOAEB3Ab1uAIDKAGdyAIBRAI8SAIDKAYJfAEDmAOphAIC/AXfcAEBQAF6JAEBEASWlAIBEAaRwAECeAcBuAEBlAIWOAEDXAblpAEDlANTcAECeAEnwAICVAIXzAIEBANHcAIApAVuaAICSADd6AIA0AROfAEAuATahAECtAJZ3AEBgAOiQAIDhAX9kAEDEAb9wAIBPAYhhAEDMAP7aAEDSAN7hAIB2AUOXAEDxAbRrAEBbAJ4GAEDUAXfoAEDRAPNkAIAdAS0hAEBQAL4HAEAOAX8AAEDaAZhmAEAOAZl3AIAJAX4HAEBxAVzYAIAOANiXAIAJAXEaAEANAXeSAAAA";
                // The biometric text is turned into bytes with Encoding.Default, which depends on
                // the platform, and these bytes are encrypted with the signer's DER-encoded
                // certificate. Anything that decrypts them must use the same encoding to recover
                // the text.
                byte[] encryptedBytes = crypt.crypData(Encoding.Default.GetBytes(biometricData), keyConfiguration.CertificateX509.GetRawCertData());
                // Base64 keeps every encrypted byte, so the data can be decrypted again.
                string encryptedBiometricData = Convert.ToBase64String(encryptedBytes);

                // These name arguments go into both XML documents below, so the two documents
                // differ only in their biometric element.
                ListArguments arguments = new ListArguments();
                arguments.add(new Argument("Nombres", "Pedro"));
                arguments.add(new Argument("Apellidos", "Gomez"));

                // Two XML documents are built with the same first argument and names: one holds
                // the plain biometric text and the other holds the Base64 ciphertext. They are
                // added to the list in that order.
                byte[] plainXml = UtilsSign.CrearXmlInformacion("2", arguments, biometricData);
                byte[] encryptedXml = UtilsSign.CrearXmlInformacion("2", arguments, encryptedBiometricData);

                List<byte[]> biometricList = new List<byte[]>();
                biometricList.Add(plainXml);
                biometricList.Add(encryptedXml);

                List<SignatureParameters> signList = new List<SignatureParameters>();

                // The loop runs once, so the batch holds a single parameter set.
                for (int i = 0; i < 1; i++)
                {
                    PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocation, keyConfiguration);
                    pdfParameters.setInformation(signReason, signLocation);

                    // This uses the overload that takes a list of image settings. The fifth
                    // argument is true here, while every other test passes false through the
                    // single-setting overload.
                    LinkedList<ImageSettings> imageSettings = new LinkedList<ImageSettings>();
                    imageSettings.AddLast(new ImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath),
                        new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY), signPage, true, contentSignature, keyConfiguration.CertificateX509, PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION));
                    pdfParameters.setImageSettings(imageSettings);

                    pdfParameters.TimeStampSettings = tsaProperties;
                    string tsaPath = pathResources + "\\TSAs\\";
                    pdfParameters.setLtv(tsaPath, tsaProperties, revocation);
                    // Both the plain and the encrypted XML are handed to the parameters along with
                    // the time stamp and LTV settings.
                    pdfParameters.setBiometricData(biometricList);
                    signList.Add(pdfParameters);
                }

                Sign sign = SignFactory.getSigner(SignFactory.PDF, signList);
                List<ProcessResponseSign> responses = sign.signData();
                foreach (ProcessResponseSign response in responses)
                {
                    if (response.isExito())
                    {
                        // The output is named E-Sign.pdf, and the result must be non-empty for the
                        // test to pass.
                        File.WriteAllBytes(pdfSignedPath + "E-Sign.pdf", response.getResultado());
                        Assert.True(response.getResultado().Length > 0);
                    }
                    else
                    {
                        foreach (MessageResponse responseMessage in response.getMessageResponse())
                        {
                            Assert.Fail(responseMessage.getCodigo() + " " + responseMessage.getMensaje());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        /// <summary>
        /// Normal signature with visible stamp
        /// </summary>
        [Test]
        public void EstampaNormal()
        {
            // This test does not call setup itself: it relies on [SetUp] having set pathResources
            // and the default rectangle.
            p12Certificate = pathResources + "/certificates/Migracion_sha256_ConSub.p12";
            certificatePassword = "<demo-certificate-password>";
            pdf2SignPath = pathResources + "/dataIn/Documento_SinFirmar.pdf";

            try
            {
                CertificateConfiguration keyConfiguration = new global::com.lorvoro.sign.certificate.CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);

                // The revocation check uses CRL_ONLY with a local CRL folder and the current time.
                RevocationVerify revocation = new RevocationVerify("CRL_ONLY", DateTime.Now, "c:/crl/crl");

                PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocation, keyConfiguration);
                pdfParameters.setInformation(signReason, signLocation);
                pdfParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath),
                    new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY), signPage, false, contentSignature, keyConfiguration.CertificateX509, PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);

                List<SignatureParameters> signList = new List<SignatureParameters>();
                signList.Add(pdfParameters);

                // PdfSign is built directly from the one-element list, and each response in its
                // result is checked in turn.
                Sign sign = new PdfSign(signList);
                List<ProcessResponseSign> responses = sign.signData();
                foreach (ProcessResponseSign response in responses)
                {
                    if (response.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "EstampaNormal.pdf", response.getResultado());
                        // A successful response with an empty result still fails this assertion.
                        Assert.True(response.getResultado().Length > 0);
                    }
                    else
                    {
                        foreach (MessageResponse responseMessage in response.getMessageResponse())
                        {
                            // The first message of a failed response ends the test, so later
                            // messages are not reported.
                            Assert.Fail(responseMessage.getCodigo() + " " + responseMessage.getMensaje());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        /// <summary>
        /// Normal signature over an encrypted PDF
        /// </summary>
        [Test]
        public void FirmaNormalPdfCifrado()
        {
            p12Certificate = pathResources + "/certificates/Migracion_sha256_ConSub.p12";
            certificatePassword = "<demo-certificate-password>";
            pdf2SignPath = pathResources + "/dataIn/ArchivoPdfEncriptado.pdf";

            try
            {
                CertificateConfiguration keyConfiguration = new global::com.lorvoro.sign.certificate.CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);

                // The revocation check uses OCSP_ONLY. The folder argument points at a different
                // local path than the CRL tests use.
                RevocationVerify revocation = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");

                PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocation, keyConfiguration);
                // The password for the encrypted input is supplied before the other settings, and
                // the same pattern is repeated in the cosignature test.
                pdfParameters.isCypherPDF("<test-password>");
                pdfParameters.setInformation(signReason, signLocation);
                pdfParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath),
                    new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY), signPage, false, contentSignature, keyConfiguration.CertificateX509, PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);

                List<SignatureParameters> signList = new List<SignatureParameters>();
                signList.Add(pdfParameters);

                Sign sign = new PdfSign(signList);
                List<ProcessResponseSign> responses = sign.signData();
                foreach (ProcessResponseSign response in responses)
                {
                    if (response.isExito())
                    {
                        // The result is written only on success, and an empty result fails the
                        // test.
                        File.WriteAllBytes(pdfSignedPath + "EstampaNormalPdfCifrado.pdf", response.getResultado());
                        Assert.True(response.getResultado().Length > 0);
                    }
                    else
                    {
                        foreach (MessageResponse responseMessage in response.getMessageResponse())
                        {
                            Assert.Fail(responseMessage.getCodigo() + " " + responseMessage.getMensaje());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        /// <summary>
        /// Cosignature over an already signed PDF
        /// </summary>
        [Test]
        public void CoFirmaNormal()
        {
            // The cosigner uses a different p12 than the single-signature tests, and the input is
            // a PDF that already carries a signature.
            p12Certificate = pathResources + "/Certificados/NUEVO_FIRMANTE.p12";
            certificatePassword = "<cosigner-certificate-password>";
            pdf2SignPath = pathResources + "/dataIn/pdfFirmaValida.pdf";
            // A separate field name keeps this signature apart from the default name. setup puts
            // the default back before the next test.
            signFieldName = "Firma Digital Certicámara2";

            try
            {
                CertificateConfiguration keyConfiguration = new global::com.lorvoro.sign.certificate.CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);

                RevocationVerify revocation = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");

                PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocation, keyConfiguration);
                // The input password is supplied here too, before the reason, location and image
                // settings.
                pdfParameters.isCypherPDF("<test-password>");
                pdfParameters.setInformation(signReason, signLocation);
                pdfParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath),
                    new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY), signPage, false, contentSignature, keyConfiguration.CertificateX509, PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);

                List<SignatureParameters> signList = new List<SignatureParameters>();
                signList.Add(pdfParameters);

                Sign sign = new PdfSign(signList);
                List<ProcessResponseSign> responses = sign.signData();
                foreach (ProcessResponseSign response in responses)
                {
                    if (response.isExito())
                    {
                        // The cosigned document is saved under its own name, so it does not
                        // replace the single-signature outputs.
                        File.WriteAllBytes(pdfSignedPath + "EstampaCoFirmaNormal.pdf", response.getResultado());
                        Assert.True(response.getResultado().Length > 0);
                    }
                    else
                    {
                        foreach (MessageResponse responseMessage in response.getMessageResponse())
                        {
                            Assert.Fail(responseMessage.getCodigo() + " " + responseMessage.getMensaje());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        /// <summary>
        /// Cosignature with a revoked certificate must not succeed
        /// </summary>
        [Test]
        public void CofirmaRevocada()
        {
            p12Certificate = pathResources + "/Certificados/NUEVO_FIRMANTE.p12";
            certificatePassword = "<cosigner-certificate-password>";
            // A rejection must arrive as a failed response: a successful response fails the test,
            // and so does any exception.
            pdf2SignPath = pathResources + "/dataIn/Documento_ValidoSinEstampa.pdf";

            try
            {
                CertificateConfiguration keyConfiguration = new global::com.lorvoro.sign.certificate.CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);

                RevocationVerify revocation = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");

                PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocation, keyConfiguration);
                pdfParameters.setInformation(signReason, signLocation);
                pdfParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath),
                    new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY), signPage, false, contentSignature, keyConfiguration.CertificateX509, PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);

                List<SignatureParameters> signList = new List<SignatureParameters>();
                signList.Add(pdfParameters);

                Sign sign = new PdfSign(signList);
                List<ProcessResponseSign> responses = sign.signData();
                foreach (ProcessResponseSign response in responses)
                {
                    // Signing is expected to be refused for this certificate. If a response
                    // succeeds, the file is still written before the test fails.
                    if (response.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "EstampaCofirmaRevocada.pdf", response.getResultado());
                        Assert.Fail();
                    }
                    else
                    {
                        foreach (MessageResponse responseMessage in response.getMessageResponse())
                        {
                            // The condition is the literal true, so every failure message passes
                            // and its code and text do not affect the outcome.
                            Assert.True(true, responseMessage.getCodigo() + " " + responseMessage.getMensaje());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        /// <summary>
        /// Cosignature with an expired certificate must not succeed
        /// </summary>
        [Test]
        public void CofirmaVencida()
        {
            // The expired p12 is used against the same valid input as the revoked case, with the
            // same OCSP_ONLY check.
            p12Certificate = pathResources + "/Certificados/vencido.p12";
            certificatePassword = "<expired-certificate-password>";
            pdf2SignPath = pathResources + "/dataIn/Documento_ValidoSinEstampa.pdf";

            try
            {
                CertificateConfiguration keyConfiguration = new global::com.lorvoro.sign.certificate.CertificateFromBytes(File.ReadAllBytes(p12Certificate), certificatePassword);

                RevocationVerify revocation = new RevocationVerify("OCSP_ONLY", DateTime.Now, "c:/temp/crl");

                PdfParameters pdfParameters = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocation, keyConfiguration);
                pdfParameters.setInformation(signReason, signLocation);
                pdfParameters.setImageSettings(signFieldName, File.ReadAllBytes(pdf2SignImagePath),
                    new Rectangle(lowerLeftX, lowerLeftY, upperRightX, upperRightY), signPage, false, contentSignature, keyConfiguration.CertificateX509, PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION);

                List<SignatureParameters> signList = new List<SignatureParameters>();
                signList.Add(pdfParameters);

                Sign sign = new PdfSign(signList);
                List<ProcessResponseSign> responses = sign.signData();
                foreach (ProcessResponseSign response in responses)
                {
                    // A successful signature with the expired certificate writes its file and then
                    // fails the test.
                    if (response.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "EstampaCofirmaVencida.pdf", response.getResultado());
                        Assert.Fail();
                    }
                    else
                    {
                        foreach (MessageResponse responseMessage in response.getMessageResponse())
                        {
                            // As in the revoked case, any failed response passes regardless of its
                            // code or message.
                            Assert.True(true, responseMessage.getCodigo() + " " + responseMessage.getMensaje());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }
    }
}
