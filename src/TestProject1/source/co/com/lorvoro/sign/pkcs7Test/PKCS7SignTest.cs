/*
 * NUnit tests that drive the library's PKCS#7 signing. Each test builds a certificate
 * configuration and wraps it in PKCS7Parameters together with the data to sign and the shared
 * revocation checker. It passes a one-item list to SignFactory.getSigner with SignFactory.PKCS7,
 * then inspects the ProcessResponseSign list that signData or signStream returns. The static
 * fields hold paths, passwords and flags that setup refills before each test, rooted at a
 * resources folder three levels above the working directory. Successful signatures are written to
 * the Out folder with UtilsSign.saveSignedFile, while expected failures are checked through
 * isExito; Main2 and ReadFully use BouncyCastle directly instead of the library's signer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using co.com.lorvoro.sign.utils;
using co.com.lorvoro.sign;
using NUnit.Framework;
using co.com.lorvoro.verify.certificates.revocation;
using Org.BouncyCastle.X509;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Parameters;
using System.Security.Cryptography.Pkcs;
using co.com.lorvoro.commons;
using System.Security;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.certitoken;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Utilities.IO;
using Org.BouncyCastle.Pkcs;
using com.lorvoro.sign.certificate;



namespace TestProject1.source.co.com.lorvoro.sign.pkcs7Test
{
    [TestFixture]
    public class PKCS7SignTest
    {
        /// <summary>
        /// Static and shared by all tests in the fixture; setup reassigns this and the other path
        /// and password fields before each test, so a value changed inside one test is overwritten
        /// when setup runs again.
        /// </summary>
        private static String pkcs12Path;
        private static String pkcs12PasswordString;
        private static String pkcs12Path2;
        private static String pkcs12Password2;
        private static String pkcs12Password;
        private static String alias;
        private static String pkcs12PathRevocado;
        private static String pkcs12PasswordRevocado;
        private static String pkcs12PathVencido;
        private static String pkcs12PasswordVencido;
        private static String fileToSignPath;
        private static String fileToSignName;
        private static String signedFilePath;
        private static String signedFileAttachedName;
        private static String signedFileDetachedName;
        private static String fileToCoSignAttachedPath;
        private static String fileToCoSignAttachedName;
        private static String cosignedFileAttachedPath;
        private static String cosignedFileAttachedName;
        private static String crlAccess;
        private static String crlPathDirectory;

        private static bool attached;
        private static bool detached;

        /// <summary>
        /// One revocation checker, built in setup and handed to every PKCS7Parameters created in
        /// this fixture.
        /// </summary>
        private static RevocationVerify revocationVerify;

        /// <summary>
        /// [SetUp] makes NUnit call this before each test; several tests also call it themselves,
        /// which only assigns the same values again.
        /// </summary>
        [SetUp]
        public static void setup()
        {
            // The resources root is resolved relative to the process working directory, three
            // levels up, so running from a different output folder changes which files are found.
            DirectoryInfo raiz = new DirectoryInfo("../../../");

            String rutaSource = raiz.FullName;

            String pathResource = rutaSource + "/SignDotNet/test/resources";
            pkcs12Path = pathResource + "/Certificados/pruebas.p12";
            pkcs12PasswordString = "Password1";

            pkcs12Path2 = pathResource + "/Certificados/NUEVO_USUARIO.p12";
            pkcs12Password2 = "<PKCS12_PASSWORD_2>";

            pkcs12PathRevocado = pathResource + "/Certificados/certificadoRevocadoConCupo.p12";
            pkcs12PasswordRevocado = "Password1";

            pkcs12PathVencido = pathResource + "/Certificados/vencido.p12";
            pkcs12PasswordVencido = "<PKCS12_PASSWORD_VENCIDO>";

            // Built with the mode "CRL_ONLY", the current time and a fixed local directory as
            // third argument; DateTime.Now is read each time setup runs, so every test gets a
            // fresh time.
            revocationVerify = new RevocationVerify("CRL_ONLY", DateTime.Now, "C:/CRL/crl/", null);

            fileToSignPath = pathResource + "/In/";
            fileToSignName = "ArchivoImportante.txt.p7z";

            signedFilePath = pathResource + "/Out/";
            signedFileAttachedName = "documento.txt.p7z";
            signedFileDetachedName = "documento.txt.p7m";

            fileToCoSignAttachedPath = pathResource + "/Out/";
            fileToCoSignAttachedName = "documento.txtCosign.p7z";

            cosignedFileAttachedPath = pathResource + "/Out/";
            cosignedFileAttachedName = "documento.txt.p7z";

            signedFilePath = pathResource + "/Out/";

            crlPathDirectory = pathResource + "/CRL";

            // Values for the last PKCS7Parameters argument: the attached tests pass true, and
            // testDetached passes false and saves its result under the .p7m name.
            attached = true;
            detached = false;
        }

        /// <summary>
        /// Test de firma attached
        /// 
        /// Retorna atodo el documento p7m firmado
        /// </summary>
        public void testAttached()
        {
            setup();
            
            try
            {
                List<SignatureParameters> parametersList = new List<SignatureParameters>();

                // CertificateFromBytes receives the PKCS#12 content as a byte array plus its
                // password; testAttachedClaveInvalida uses the same call with a wrong password.
                global::co.com.lorvoro.sign.certificate.CertificateConfiguration certi = new CertificateFromBytes(File.ReadAllBytes(pkcs12Path), pkcs12PasswordString);

                // Arguments are the input file's bytes from UtilsSign.loadData2Sign, the shared
                // revocation checker, the certificate, null for the fourth parameter and attached
                // = true; the cast that follows sets FileNameAndExtension, which exists only on
                // PKCS7Parameters.
                SignatureParameters pkcs7 = new global::co.com.lorvoro.sign.pkcs7.PKCS7Parameters(
                   UtilsSign.loadData2Sign(fileToSignPath, fileToSignName),
                   revocationVerify,
                   certi,
                   null,
                   attached);

                ((global::co.com.lorvoro.sign.pkcs7.PKCS7Parameters)pkcs7).FileNameAndExtension = fileToSignName;

                parametersList.Add(pkcs7);

                // SignFactory.PKCS7 selects the signer, and the list it receives holds this single
                // parameter set.
                Sign signer = SignFactory.getSigner(SignFactory.PKCS7, parametersList);

                // signData works on the bytes already loaded into the parameters; testAttached1
                // shows the stream-based signStream instead.
                List<ProcessResponseSign> response_list = signer.signData();

                foreach (ProcessResponseSign response in response_list)
                {
                    // A failed response only prints each message's text and code to the console
                    // and does not fail the test; only a thrown exception reaches Assert.Fail.
                    if (!response.isExito())
                    {
                        foreach (MessageResponse mr in response.getMessageResponse())
                        {
                            System.Console.WriteLine("Mensaje: " + mr.getMensaje() + " Código: " + mr.getCodigo());
                        }
                    }
                    else
                    {
                        // Writes the result of the first response, response_list[0], to
                        // Out/documento.txt.p7z.
                        UtilsSign.saveSignedFile(signedFilePath + signedFileAttachedName, response_list[0].getResultado());
                    }
                    
                }

                
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
            // Blocks until a character arrives on standard input.
            Console.Read();
        }




        /// <summary>
        /// Stream variant of the attached signature: the input comes from an open FileStream and
        /// the parameters get a second FileStream named after the input plus ".p7z", and signing
        /// goes through signStream instead of signData.
        /// </summary>
        public void testAttached1()
        {
            setup();
            try
            {
                List<SignatureParameters> parametersList = new List<SignatureParameters>();

                global::co.com.lorvoro.sign.certificate.CertificateConfiguration certi2 = new CertificateFromPath(pkcs12Path, pkcs12PasswordString);

                string pathUsed = @"C:\Users\usuario.demo\Documents\Escritorio\Backup\prueba\te.txt";
                // FileMode.Open throws FileNotFoundException if the input is absent, which the
                // catch turns into a test failure; FileMode.Create creates the destination or
                // truncates an existing one.
                FileStream file = new System.IO.FileStream(pathUsed, System.IO.FileMode.Open);
                FileStream destination = new System.IO.FileStream(pathUsed + ".p7z", System.IO.FileMode.Create);
                SignatureParameters pkcs7 = new global::co.com.lorvoro.sign.pkcs7.PKCS7Parameters(file, destination, revocationVerify, certi2, null, attached);
                ((global::co.com.lorvoro.sign.pkcs7.PKCS7Parameters)pkcs7).FileNameAndExtension = fileToSignName;

                pkcs7.setVerifyDocument(false);

                parametersList.Add(pkcs7);

                Sign signer = SignFactory.getSigner(SignFactory.PKCS7, parametersList);

                // Unlike testAttached, nothing is saved with saveSignedFile afterwards; the
                // destination stream was already handed to the parameters.
                List<ProcessResponseSign> response_list = signer.signStream();

                foreach (ProcessResponseSign response in response_list)
                {

                    if (!response.isExito())
                    {
                        foreach (MessageResponse mr in response.getMessageResponse())
                        {
                            Console.WriteLine("Mensaje: " + mr.getMensaje() + " Código: " + mr.getCodigo());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
            Console.Read();
        }

        /// <summary>
        /// Builds a detached CMS signature with BouncyCastle directly: the PKCS#12 key signs a PDF
        /// by streaming it through CmsSignedDataStreamGenerator into a .p7m file, and the elapsed
        /// time is printed.
        /// </summary>
        private static void Main2(string[] args)
        {
            setup();
            FileStream file = null;
            FileStream fileOutput = null;
            try 
            {
                string pathUsed = @"C:\Users\usuario.demo\Desktop\prueba\prueba0.pdf";

                file = new System.IO.FileStream(pathUsed, System.IO.FileMode.Open);
                BufferedStream fileBufferedStream = new BufferedStream(file);

                // The whole PKCS#12 file is read into memory and opened with the password as a
                // char array.
                Pkcs12Store pk12 = new Pkcs12Store(new MemoryStream(File.ReadAllBytes(pkcs12Path)), pkcs12PasswordString.ToCharArray());
                String alias = null; // search for key
                // alias was just set to null, so this branch always runs and takes the first alias
                // the store enumerates; that entry has to hold both a certificate and a private
                // key for the two lookups below to give a usable signer.
                if (alias == null)
                {
                    System.Collections.IEnumerator aliases = pk12.Aliases.GetEnumerator();
                    aliases.MoveNext();
                    alias = (String)aliases.Current;
                }

                X509CertificateEntry signerCert = pk12.GetCertificate(alias);
                AsymmetricKeyEntry pk8 = pk12.GetKey(alias);

                CmsSignedDataStreamGenerator sGen = new CmsSignedDataStreamGenerator();
                // Registers the signer with its private key and certificate, using SHA-1 as the
                // digest algorithm.
                sGen.AddSigner(pk8.Key, signerCert.Certificate, CmsSignedGenerator.DigestSha1);

                // The signer certificate goes into a collection store so that AddCertificates
                // embeds it in the SignedData, letting a verifier find it inside the .p7m.
                ArrayList certList = new ArrayList();
                certList.Add(signerCert.Certificate);

                X509CollectionStoreParameters certStoreParameters = new X509CollectionStoreParameters(certList);

                IX509Store certStore = X509StoreFactory.Create("CERTIFICATE/COLLECTION", certStoreParameters);


                sGen.AddCertificates(certStore);

                DateTime inicio = DateTime.Now;
                Console.WriteLine("hora inicio "+inicio.ToString());

                CmsProcessable data = new CmsProcessableInputStream(fileBufferedStream);

                fileOutput = new System.IO.FileStream(pathUsed + ".p7m", System.IO.FileMode.Create);

                // false means the content is not encapsulated: the output holds only the
                // signature, and bytes written to bOut are digested rather than copied into the
                // file.
                Stream bOut = sGen.Open(fileOutput, false);

                // Copies the whole input through the generator stream in chunks, so the PDF is
                // never held in memory at once.
                Streams.PipeAll(fileBufferedStream, bOut);

                // Closing bOut completes the SignedData, computing the signature from the digest
                // and writing the signer info to fileOutput; this has to happen before fileOutput
                // is closed, or those final writes would go to a closed stream.
                bOut.Close();
                fileOutput.Close();

                file.Close();

                DateTime fin = DateTime.Now;
                Console.WriteLine("hora final " + fin.ToString());

                // Difference of tick counts, each tick being 100 ns; for example 25,000,000 ticks
                // prints as 00:00:02.5000000.
                TimeSpan result = new TimeSpan(fin.Ticks - inicio.Ticks);
                Console.WriteLine("tiempo total " + result.ToString());

                Console.ReadLine();
            }
            catch (Exception e)
            {
                Console.WriteLine("So, you wanna make an exception huh! : " + e.ToString());
                Console.ReadKey();
            }
            finally
            {
                // Closing a FileStream again does nothing, so these calls only matter when an
                // exception skipped the closes above, and they release the files in that case.
                if (file != null) file.Close();
                if (fileOutput != null) fileOutput.Close();
            }
        }
        /// <summary>
        /// Returns the full content of a seekable stream: it rewinds to position 0 and copies
        /// 32,768-byte chunks into a MemoryStream until Read returns 0. For a 70,000-byte stream
        /// the reads return 32,768, 32,768, 4,464 and then 0, giving a 70,000-byte array. Seek
        /// throws NotSupportedException on a stream that cannot seek.
        /// </summary>
        public static byte[] ReadFully(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[32768];
            using (MemoryStream ms = new MemoryStream())
            {
                while (true)
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                        return ms.ToArray();
                    ms.Write(buffer, 0, read);
                }
            }
        }

        /// <summary>
        /// Static property over the cert field below, so one value is shared across all instances
        /// of the fixture.
        /// </summary>
        public static Org.BouncyCastle.X509.X509Certificate Cert
        {
            get { return cert; }
            set { cert = value; }
        }

        private static Org.BouncyCastle.X509.X509Certificate cert;

        /// <summary>
        /// Test de firma attached certificado revocado.
        /// 
        /// Debe Retornar mensaje de error que indica certificado revocado
        /// </summary>
        [Test]
        public void testAttachedRevocado()
        {
            setup();
            try
            {
                // Loads the PKCS#12 of a revoked certificate; the test only checks that signing
                // fails, not which message explains it.
                global::co.com.lorvoro.sign.certificate.CertificateConfiguration certi = new CertificateFromBytes(File.ReadAllBytes(pkcs12PathRevocado), pkcs12PasswordRevocado);
                SignatureParameters pkcs7 = new global::co.com.lorvoro.sign.pkcs7.PKCS7Parameters(
                   UtilsSign.loadData2Sign(fileToSignPath, fileToSignName),
                   revocationVerify,
                   certi,
                   null,
                   attached);

                ((global::co.com.lorvoro.sign.pkcs7.PKCS7Parameters)pkcs7).FileNameAndExtension = fileToSignName;

                List<SignatureParameters> parametersList = new List<SignatureParameters>(){
                    pkcs7
                };

                Sign signer = SignFactory.getSigner(SignFactory.PKCS7, parametersList);

                List<ProcessResponseSign> response_list = signer.signData();

                // A revoked certificate must be refused: a successful signature fails the test.
                Assert.IsFalse(response_list[0].isExito(), "Se firmó con el certificado revocado");


            }
            catch (Exception e)
            {
                // The AssertionException from the assertion above is an Exception too, so it also
                // lands here and Assert.Fail raises it again with the same message.
                Assert.Fail(e.Message);
            }

        }

        /// <summary>
        /// Test de firma attached con clave invalida.
        /// 
        /// Debe Retornar mensaje de error que indica clave invalida
        /// </summary>
        [Test]
        public void testAttachedClaveInvalida()
        {

            try
            {

                // Prefixing "invalida" makes the password wrong while the PKCS#12 file stays
                // valid.
                global::co.com.lorvoro.sign.certificate.CertificateConfiguration certi = new CertificateFromBytes(File.ReadAllBytes(pkcs12Path), "invalida" + pkcs12PasswordString);
                SignatureParameters pkcs7 = new global::co.com.lorvoro.sign.pkcs7.PKCS7Parameters(
                   UtilsSign.loadData2Sign(fileToSignPath, fileToSignName),
                    revocationVerify,
                    certi,
                    null,
                    attached);

                List<SignatureParameters> parametersList = new List<SignatureParameters>()
                {
                    pkcs7
                };

                Sign signer = SignFactory.getSigner(SignFactory.PKCS7, parametersList);

                List<ProcessResponseSign> response_list = signer.signData();

                Assert.IsFalse(response_list[0].isExito(), "Se firmó con la clave invalida");


            }
            catch (Exception e)
            {
                // The test also passes when certificate setup throws, but only if the exception is
                // a CertificateInitException whose message contains "contraseña".
                Assert.IsTrue(e is CertificateInitException && e.Message.Contains("contraseña"), "la excepcion no es instancia de CertificateInitException");
            }

        }

        /// <summary>
        /// Test de firma attached con certificado crado desde X509Certificate2
        /// 
        /// Debe Retornar documento firmado
        /// </summary>
        [Test]
        public void testAttachedFromX509Certificate2()
        {
            try
            {
                // The X509Certificate2 constructor used below takes the password as a
                // SecureString, so the string is copied into one a character at a time.
                SecureString SecurePassword = new SecureString();
                for (int x = 0; x < pkcs12PasswordString.Length; x++)
                {
                    char c = pkcs12PasswordString[x];
                    SecurePassword.AppendChar(c);
                }

                // CertificateFromKeyStore wraps an X509Certificate2 built from the same PKCS#12
                // bytes, so this test differs from the byte-based ones only in how the certificate
                // is supplied.
                global::co.com.lorvoro.sign.certificate.CertificateConfiguration certi = new global::co.com.lorvoro.sign.certificate.CertificateFromKeyStore(new X509Certificate2(File.ReadAllBytes(pkcs12Path), SecurePassword));

                SignatureParameters pkcs7 = new global::co.com.lorvoro.sign.pkcs7.PKCS7Parameters(
                   UtilsSign.loadData2Sign(fileToSignPath, fileToSignName),
                   revocationVerify,
                   certi,
                   null,
                   attached);

                List<SignatureParameters> parametersList = new List<SignatureParameters>()
                {
                    pkcs7
                };

                Sign signer = SignFactory.getSigner(SignFactory.PKCS7, parametersList);

                List<ProcessResponseSign> response_list = signer.signData();


                // On failure, Assert.IsTrue on the false flag ends the test and reports the first
                // message's text and code; on success the signed bytes are saved.
                if (!response_list[0].isExito())
                    Assert.IsTrue(response_list[0].isExito(), "Mensaje: " + response_list[0].getMessageResponse().First.Value.getMensaje() +
                                                                " Código: " + response_list[0].getMessageResponse().First.Value.getCodigo());
                else
                    UtilsSign.saveSignedFile(signedFilePath + signedFileAttachedName, response_list[0].getResultado());
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        /// <summary>
        /// Test de firma attached con certificado crado desde keyStore
        /// 
        /// Debe Retornar documento firmado
        /// </summary>
        [Test]
        public void testAttachedFromKeyStoreWindows()
        {
            try
            {
                setup();
                global::co.com.lorvoro.keystore.CertificateManagement cm = new global::co.com.lorvoro.keystore.CertificateManagement();


                // The certificate comes from CertificateManagement.selectCertificate rather than
                // from a PKCS#12 file.
                global::co.com.lorvoro.sign.certificate.CertificateConfiguration certi = new global::co.com.lorvoro.sign.certificate.CertificateFromKeyStore(cm.selectCertificate());

                SignatureParameters pkcs7 = new global::co.com.lorvoro.sign.pkcs7.PKCS7Parameters(
                   UtilsSign.loadData2Sign(fileToSignPath, fileToSignName),
                   revocationVerify,
                   certi,
                   null,
                   attached);

                
                ((global::co.com.lorvoro.sign.pkcs7.PKCS7Parameters)pkcs7).FileNameAndExtension = fileToSignName;

                List<SignatureParameters> parametersList = new List<SignatureParameters>()
                {
                    pkcs7
                };

                Sign signer = SignFactory.getSigner(SignFactory.PKCS7, parametersList);

                List<ProcessResponseSign> response_list = signer.signData();


                if (!response_list[0].isExito())
                    Assert.IsTrue(response_list[0].isExito(), "Mensaje: " + response_list[0].getMessageResponse().First.Value.getMensaje() +
                                                                " Código: " + response_list[0].getMessageResponse().First.Value.getCodigo());
                else
                    UtilsSign.saveSignedFile(signedFilePath + signedFileAttachedName, response_list[0].getResultado());
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        /// <summary>
        /// Test para firma detached
        /// 
        /// Retorna solo la firma .p7m
        /// </summary>
        [Test]
        public void testDetached()
        {
            try
            {
                global::co.com.lorvoro.sign.certificate.CertificateConfiguration certi = new CertificateFromBytes(File.ReadAllBytes(pkcs12Path), pkcs12PasswordString);
                // Same inputs as the attached tests except the last argument, detached (false);
                // FileNameAndExtension is not set, and the result is saved under
                // documento.txt.p7m.
                SignatureParameters pkcs7 = new global::co.com.lorvoro.sign.pkcs7.PKCS7Parameters(
                   UtilsSign.loadData2Sign(fileToSignPath, fileToSignName),
                   revocationVerify,
                   certi,
                   null,
                   detached);

                List<SignatureParameters> parametersList = new List<SignatureParameters>()
                {
                    pkcs7
                };

                Sign signer = SignFactory.getSigner(SignFactory.PKCS7, parametersList);

                List<ProcessResponseSign> response_list = signer.signData();

                if (!response_list[0].isExito())
                    Assert.IsTrue(response_list[0].isExito(), "Mensaje: " + response_list[0].getMessageResponse().First.Value.getMensaje() +
                                                                " Código: " + response_list[0].getMessageResponse().First.Value.getCodigo());
                else
                    UtilsSign.saveSignedFile(signedFilePath + signedFileDetachedName, response_list[0].getResultado());

            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }
    }
}
