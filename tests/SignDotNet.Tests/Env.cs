/*
 * Shared helpers for all test classes: they start the test servers and PKI once, build certificate
 * and revocation settings from them, wrap SignFactory, and turn a response's messages into
 * assertion text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.commons;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.verify.certificates.revocation;
using com.lorvoro.sign.certificate;
using StubServers;

namespace SignDotNet.Tests
{
    /// <summary>
    /// Shared test environment: the stand-in servers and their test PKI, started once per run.
    /// </summary>
    public static class Env
    {
        /// <summary>
        /// Lazy with its default mode is thread-safe: TestServers.Start runs on the first read of
        /// Servers, and every later read gets the same instance.
        /// </summary>
        private static readonly Lazy<TestServers> servers = new Lazy<TestServers>(TestServers.Start);

        public static TestServers Servers { get { return servers.Value; } }

        public static TestPki Pki { get { return Servers.Pki; } }

        public static CertificateConfiguration Certificate(String p12Path)
        {
            // Every certificate is opened with the PKI's one shared password.
            return new CertificateFromBytes(File.ReadAllBytes(p12Path), Pki.Password);
        }

        public static RevocationVerify Crl()
        {
            // Each call builds a new CRL-only check at the current time, reading CRLs from the
            // PKI's folder.
            return new RevocationVerify("CRL_ONLY", DateTime.Now, Pki.CrlFolder);
        }

        public static RevocationVerify Ocsp()
        {
            return new RevocationVerify("OCSP_ONLY", DateTime.Now, Pki.CrlFolder);
        }

        public static Sign Signer(String type, params SignatureParameters[] parameters)
        {
            // The params array becomes the List that SignFactory.getSigner takes, keeping its
            // order.
            return SignFactory.getSigner(type, new List<SignatureParameters>(parameters));
        }

        public static String Messages(ProcessResponseSign response)
        {
            // One line per message, as "code message", for instance "S0717 ..."; with no messages
            // the result is empty.
            String text = "";
            foreach (MessageResponse message in response.getMessageResponse())
            {
                text += message.getCodigo() + " " + message.getMensaje() + "\n";
            }
            return text;
        }
    }
}
