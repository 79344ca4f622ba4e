/*
 * Tests XML signing through Env.Signer and checks the output with XmlVerify.verifyEnveloped. The
 * Sign helper signs the fixed invoice, or caller-supplied bytes, with the signer certificate and
 * one tag, and asserts a single successful response. The tests then check for a Signature element,
 * an empty verification result, the declared encoding being kept, and the one message code
 * reported after the signed text is edited.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using co.com.lorvoro.commons;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.xml;
using NUnit.Framework;

namespace SignDotNet.Tests
{
    [TestFixture]
    public class XmlVerifyTests
    {
        private const string Xml = "<factura><item Id=\"detalle\">Servicio de prueba</item><total>100</total></factura>";

        /// <summary>
        /// A null xml falls back to the UTF-8 bytes of Xml, and tag becomes the only entry of the
        /// tag array.
        /// </summary>
        private static byte[] Sign(string type, string tag, byte[] xml = null)
        {
            XmlParameters p = new XmlParameters(xml ?? Encoding.UTF8.GetBytes(Xml), Env.Ocsp(), Env.Certificate(Env.Pki.SignerP12), new[] { tag });
            // Single() fails the test unless signData returns exactly one response.
            ProcessResponseSign r = Env.Signer(type, p).signData().Single();
            Assert.IsTrue(r.isExito(), Env.Messages(r));
            return r.getResultado();
        }

        [TestCase("xml.XmlEnveloped", "")]
        [TestCase("xml.XmlXadesEPESFE", "detalle")]
        public void Sign_Enveloped_VerifiedByXmlVerify(string type, string tag)
        {
            byte[] signed = Sign(type, tag);
            StringAssert.Contains("<Signature", Encoding.UTF8.GetString(signed));
            CollectionAssert.IsEmpty(XmlVerify.verifyEnveloped(signed, Env.Crl()));
        }

        [TestCase("xml.XmlEnveloped", "")]
        [TestCase("xml.XmlXadesEPESFE", "detalle")]
        public void Sign_Enveloped_WritesTheDeclaredEncoding(string type, string tag)
        {
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            // The ñ in "año" is one byte in ISO-8859-1, so the check below matches only if the
            // signed output keeps that encoding.
            byte[] signed = Sign(type, tag, latin1.GetBytes("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>" + Xml.Replace("prueba", "año")));
            StringAssert.Contains("Servicio de año", latin1.GetString(signed));
        }

        [TestCase("Servicio de prueba", "Servicio alterado", "VS01")]
        [TestCase("<total>100</total>", "<total>100", "VS06")]
        public void VerifyEnveloped_TamperedOrBroken_Reported(string from, string to, string code)
        {
            // The edit is applied to the text after signing; the second case drops a closing tag,
            // leaving the XML malformed.
            byte[] tampered = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(Sign(SignFactory.XMLEnveloped, "")).Replace(from, to));
            List<MessageResponse> messages = XmlVerify.verifyEnveloped(tampered, Env.Crl());
            // Single() also fails unless exactly one message is reported.
            Assert.AreEqual(code, messages.Single().getCodigo());
        }
    }
}
