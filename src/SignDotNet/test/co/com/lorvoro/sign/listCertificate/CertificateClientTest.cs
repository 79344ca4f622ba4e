/*
 * Asks the certificate-listing client for the certificates tied to an identifier and password,
 * then prints each certificate's subject fields, serial values, issuer and validity window. setup
 * fills the two static fields before the request is built. A SignException from the call prints
 * its message and fails the test.
 */
using System;
using co.com.lorvoro.listCertificate;
using NUnit.Framework;
using co.com.lorvoro.listCertificate.model;
using co.com.lorvoro.certitoken;
using co.com.lorvoro.sign.exception;

namespace SignDotNet.test.co.com.lorvoro.sign.listCertificate
{
    [TestFixture]
    public class CertificateClientTest
    {
        /// <summary>
        /// Static and shared by every test in the fixture; setup overwrites both values each time
        /// it runs.
        /// </summary>
        static String nuip;
        static String password;

        /// <summary>
        /// NUnit runs this before the test, which also calls setup itself.
        /// </summary>
        [SetUp]
        public static void setup()
        {
            nuip = "<nuip>";
            password = "<password>";
        }

        [Test]
        public static void ListCertificate()
        {
            setup();

            try
            {
                CertificateClient certificateClient = new CertificateClient();
                EntityRequest requestData = new EntityRequest(nuip, password);
                // The first argument is an empty string and the second is the list endpoint; the
                // configuration is passed with the credentials to GetListCertificates.
                CertiTokenConfiguration certiTokenConfiguration = new CertiTokenConfiguration("",
                      "http://certificates.example:38080/certificate/list");

                EntityResponse response = certificateClient.GetListCertificates(requestData, certiTokenConfiguration);

                // Reads response.Entity.certificates without a null check, so a null entity or
                // list raises NullReferenceException, which the SignException handler does not
                // catch.
                foreach (Certificate c in response.Entity.certificates)
                {
                    Console.WriteLine("CN = " + c.cn);
                    Console.WriteLine("O = " + c.o);
                    Console.WriteLine("serialNumber = " + c.serialNumber);
                    Console.WriteLine("OU = " + c.ou);
                    Console.WriteLine("Serial = " + c.serial);
                    Console.WriteLine("issuer = " + c.issuer);
                    Console.WriteLine("Inicio de validez = " + c.validity.NotBefore);
                    Console.WriteLine("Fin de la validez = " + c.validity.NotAfter + "\n");
                }
            }
            catch (SignException se)
            {
                Console.WriteLine(se.Message);
                Assert.Fail(se.Message);
            }

            // Blocks until a line is read from standard input, so the test does not finish until
            // input arrives or the input stream closes.
            Console.ReadLine();
        }

    }
}
