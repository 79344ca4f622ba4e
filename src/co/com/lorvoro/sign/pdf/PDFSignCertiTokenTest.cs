/*
 * Contains NUnit functional tests that sign one unsigned PDF through a remote CertiToken signing
 * service, in three increasingly complete variants. setup fills the shared static paths and
 * signature texts, and each test calls it first. Each test then builds a CertificateFromCertiToken
 * with fixed strings, a CRL-only RevocationVerify and a CertiTokenConfiguration carrying the
 * service URL. Main2 signs only; MainEstampa also attaches TSA timestamp settings and turns on
 * document verification; MainLTV adds LTV data on top of that. Each test gets its signer from
 * SignFactory with PDFCertiToken, writes successful output under Out with its own file name, and
 * fails on the first error message or exception.
 */
using System;
using System.Collections.Generic;
using co.com.lorvoro.certitoken;
using co.com.lorvoro.commons;
using co.com.lorvoro.kronos;
using co.com.lorvoro.kronos.authentications;
using co.com.lorvoro.sign.interoperabilidad;
using co.com.lorvoro.verify.certificates.revocation;
using NUnit.Framework;
using co.com.lorvoro.sign.certificate;
using System.IO;

namespace co.com.lorvoro.sign.pdf
{
    /// <summary>
    /// All fields are static and shared by every test in the fixture, so a value set by one test
    /// stays visible to the next.
    /// </summary>
    [TestFixture]
    public class PDFSignCertiTokenTest
    {
        private static string pdf2SignPath;
        private static String pdf2SignImagePath;
        private static String signReason;
        private static String signLocation;
        private static String signFieldName;
        private static String tsaURL;
        private static string pdfSignedPath;
        private static int signPage;
        private static int lowerLeftX;
        private static int lowerLeftY;
        private static int upperRightX;
        private static int upperRightY;
        private static String pathResources;
        /// <summary>
        /// Policy OID and hash algorithm used when building TSAProperties in MainEstampa and
        /// MainLTV; Main2 does not read them.
        /// </summary>
        private static string tsaPolicyOID = "1.3.6.1.4.1.23267.60.1";
        private static string hashAlgorithm = "SHA-256";
        private static string contentSignature;

        /// <summary>
        /// Each test also calls this directly, so the values are in place whether or not the runner
        /// calls it first.
        /// </summary>
        [SetUp]
        public static void setup()
        {
            DirectoryInfo projectRoot = new DirectoryInfo("../../../");
            pathResources = projectRoot.FullName + "/SignDotNet/test/resources";
            // signReason and signLocation are passed to setInformation in every test.
            signReason = "Aprobación del Documento";
            signLocation = "Bogotá - Colombia - Certicámara S.A.";
            signFieldName = "Firma Digital Certicámara";
            pdfSignedPath = pathResources + "/Out/";
            contentSignature = "Firmado con SignDotNet";
            // Read by MainEstampa and MainLTV as the TSA address when building TSAProperties.
            tsaURL = "http://203.0.113.10:9233";
        }
        /// <summary>
        /// Signs a document through CertiToken.
        /// </summary>
        [Test]
        public static void Main2()
        {
            setup();
            pdf2SignPath = pathResources + "/dataIn/Documento_SinFirmar.pdf";

            try
            {
                // The four strings are passed to the CertiToken certificate source exactly as
                // written. The same values are repeated in each test.
                CertificateConfiguration certificateConfigurationCertiToken = new CertificateFromCertiToken("<CERTITOKEN_USER>", "<CERTITOKEN_PASSWORD>", "33762625965577594357411159571113935511", "CN=AC SUBORDINADA DEMO LORVORO S.A, OU=LORVORO S.A. - NIT 830084433 7, O=LORVORO S.A. - SOCIEDAD CAMERAL DE CERTIFICACION DIGITAL, C=CO, ST=DISTRITO CAPITAL, L=BOGOTA, STREET=CALLE 1 N 1-01");
                RevocationVerify revocationVerifyCertiToken = new RevocationVerify("CRL_ONLY", DateTime.Now, "c:/crl/crl");
                // Points the signer at the remote signing endpoint, with an empty string as the
                // second argument.
                CertiTokenConfiguration certiTokenConfiguration = new CertiTokenConfiguration("http://192.168.185.38:38090/sign", "");

                // The four-argument PdfParameters constructor carries the CertiToken configuration
                // alongside the document bytes, revocation checker and certificate source.
                PdfParameters pdfParametersCertiToken = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerifyCertiToken, certificateConfigurationCertiToken, certiTokenConfiguration);
                pdfParametersCertiToken.setInformation(signReason, signLocation);
                List<SignatureParameters> signatureParameters = new List<SignatureParameters>();
                signatureParameters.Add(pdfParametersCertiToken);
                // PDFCertiToken selects the CertiToken signer from the factory. The list here
                // holds a single entry.
                Sign signPDF = SignFactory.getSigner(SignFactory.PDFCertiToken, signatureParameters);
                List<ProcessResponseSign> processResponseSign = signPDF.signData();

                foreach (ProcessResponseSign pr in processResponseSign)
                {
                    // Prints the success flag of each response before it is handled.
                    Console.WriteLine(pr.isExito());
                    if (pr.isExito())
                    {
                        File.WriteAllBytes(pdfSignedPath + "Firmado.pdf", pr.getResultado());
                        Assert.True(pr.getResultado().Length > 0);
                        // The format string has no placeholder, so only the path is printed and
                        // the byte array argument is not used.
                        Console.WriteLine($@"{pdfSignedPath}Firmado.pdf", pr.getResultado());
                    }
                    else
                    {
                        foreach (MessageResponse mesg in pr.getMessageResponse())
                        {
                            Console.WriteLine(mesg.getCodigo() + " " + mesg.getMensaje());
                            // The message is printed, then Assert.Fail throws, so only the first
                            // message is printed and asserted. The catch then turns the exception
                            // into a second failure with the same text.
                            Assert.Fail(mesg.getCodigo() + " " + mesg.getMensaje());
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Assert.Fail(exp.Message);
            }
            // Waits for a line on standard input. It is reached only when no assertion has thrown.
            Console.ReadLine();
        }

        [Test]
        public static void MainEstampa()
        {
            setup();
            pdf2SignPath = pathResources + "/dataIn/Documento_SinFirmar.pdf";
            try
            {
                CertificateConfiguration certificateConfigurationCertiToken = new CertificateFromCertiToken("<CERTITOKEN_USER>", "<CERTITOKEN_PASSWORD>", "33762625965577594357411159571113935511", "CN=AC SUBORDINADA DEMO LORVORO S.A, OU=LORVORO S.A. - NIT 830084433 7, O=LORVORO S.A. - SOCIEDAD CAMERAL DE CERTIFICACION DIGITAL, C=CO, ST=DISTRITO CAPITAL, L=BOGOTA, STREET=CALLE 1 N 1-01");
                RevocationVerify revocationVerifyCertiToken = new RevocationVerify("CRL_ONLY", DateTime.Now, "c:/crl/crl");
                CertiTokenConfiguration certiTokenConfiguration = new CertiTokenConfiguration("http://192.168.185.38:38090/sign", "");

                PdfParameters pdfParametersCertiToken = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerifyCertiToken, certificateConfigurationCertiToken, certiTokenConfiguration);
                // The timestamp credentials are written inline here rather than read from static
                // fields.
                TSAAuthentication tsaAuthentication = new TSAUserPassAuthentication("<TSA_USER>", "<TSA_PASSWORD>");
                // Built from the shared tsaURL, policy OID and hash. This test differs from Main2
                // only by these timestamp settings and by turning verification on.
                TSAProperties settingsTimeStamp = new TSAProperties(tsaURL, tsaPolicyOID, hashAlgorithm, tsaAuthentication);
                pdfParametersCertiToken.setInformation(signReason, signLocation);
                pdfParametersCertiToken.TimeStampSettings = settingsTimeStamp;
                // Turns on document verification; Main2 does not set it.
                pdfParametersCertiToken.verifyDocument = true;
                List<SignatureParameters> signatureParameters = new List<SignatureParameters>();
                signatureParameters.Add(pdfParametersCertiToken);
                Sign signPDF = SignFactory.getSigner(SignFactory.PDFCertiToken, signatureParameters);
                List<ProcessResponseSign> processResponseSign = signPDF.signData();

                foreach (ProcessResponseSign pr in processResponseSign)
                {
                    Console.WriteLine(pr.isExito());
                    if (pr.isExito())
                    {
                        // A separate output name keeps the results of the three tests from
                        // overwriting each other.
                        File.WriteAllBytes(pdfSignedPath + "FirmadoEstampa.pdf", pr.getResultado());
                        Assert.True(pr.getResultado().Length > 0);
                        Console.WriteLine($@"{pdfSignedPath}FirmadoEstampa.pdf", pr.getResultado());
                    }
                    else
                    {
                        foreach (MessageResponse mesg in pr.getMessageResponse())
                        {
                            Console.WriteLine(mesg.getCodigo() + " " + mesg.getMensaje());
                            Assert.Fail(mesg.getCodigo() + " " + mesg.getMensaje());
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Turns any exception, including the one thrown by Assert.Fail above, into a test
                // failure with its message.
                Assert.Fail(exp.Message);
            }
            Console.ReadLine();
        }

        [Test]
        public static void MainLTV()
        {
            setup();
            pdf2SignPath = pathResources + "/dataIn/Documento_SinFirmar.pdf";
            try
            {
                CertificateConfiguration certificateConfigurationCertiToken = new CertificateFromCertiToken("<CERTITOKEN_USER>", "<CERTITOKEN_PASSWORD>", "33762625965577594357411159571113935511", "CN=AC SUBORDINADA DEMO LORVORO S.A, OU=LORVORO S.A. - NIT 830084433 7, O=LORVORO S.A. - SOCIEDAD CAMERAL DE CERTIFICACION DIGITAL, C=CO, ST=DISTRITO CAPITAL, L=BOGOTA, STREET=CALLE 1 N 1-01");
                RevocationVerify revocationVerifyCertiToken = new RevocationVerify("CRL_ONLY", DateTime.Now, "c:/crl/crl");
                CertiTokenConfiguration certiTokenConfiguration = new CertiTokenConfiguration("http://192.168.185.38:38090/sign", "");

                PdfParameters pdfParametersCertiToken = new PdfParameters(File.ReadAllBytes(pdf2SignPath), revocationVerifyCertiToken, certificateConfigurationCertiToken, certiTokenConfiguration);
                TSAAuthentication tsaAuthentication = new TSAUserPassAuthentication("<TSA_USER>", "<TSA_PASSWORD>");
                TSAProperties settingsTimeStamp = new TSAProperties(tsaURL, tsaPolicyOID, hashAlgorithm, tsaAuthentication);
                pdfParametersCertiToken.setInformation(signReason, signLocation);
                pdfParametersCertiToken.TimeStampSettings = settingsTimeStamp;
                // Built with forward slashes, unlike the backslash TSA path in the stamp-only
                // tests, and appended to the path from setup.
                string tsaCertificatesPath = pathResources + "/TSAs/";
                // Reuses the same TSAProperties and CRL-only revocation checker as the signature,
                // so the LTV step targets the same TSA with the same policy and hash.
                pdfParametersCertiToken.setLtv(tsaCertificatesPath, settingsTimeStamp, revocationVerifyCertiToken);//Estampa
                // Set after setLtv; every setting is in place before the signer is created from
                // this list.
                pdfParametersCertiToken.verifyDocument = true;
                List<SignatureParameters> signatureParameters = new List<SignatureParameters>();
                signatureParameters.Add(pdfParametersCertiToken);
                Sign signPDF = SignFactory.getSigner(SignFactory.PDFCertiToken, signatureParameters);
                List<ProcessResponseSign> processResponseSign = signPDF.signData();

                foreach (ProcessResponseSign pr in processResponseSign)
                {
                    Console.WriteLine(pr.isExito());
                    if (pr.isExito())
                    {
                        // The file is written before the length is asserted, so it exists even
                        // when the result is empty.
                        File.WriteAllBytes(pdfSignedPath + "FirmadoLTV.pdf", pr.getResultado());
                        Assert.True(pr.getResultado().Length > 0);
                        Console.WriteLine($@"{pdfSignedPath}FirmadoLTV.pdf", pr.getResultado());
                    }
                    else
                    {
                        foreach (MessageResponse mesg in pr.getMessageResponse())
                        {
                            Console.WriteLine(mesg.getCodigo() + " " + mesg.getMensaje());
                            Assert.Fail(mesg.getCodigo() + " " + mesg.getMensaje());
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Assert.Fail(exp.Message);
            }
            // Blocks the test run until a line is entered on the console.
            Console.ReadLine();
        }
    }
}
