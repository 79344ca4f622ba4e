/*
 * Creates detached XML signatures. For each XmlDetachedParameters entry it signs the content named
 * by UriXml with the certificate's private key. It returns the standalone Signature element,
 * preceded by an XML declaration, as bytes. Each entry gets its own response, and an exception in
 * one entry becomes a failure response without stopping the others. The stream methods return
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using co.com.lorvoro.sign;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.sign.interoperabilidad;
using co.com.lorvoro.sign.utils;
using co.com.lorvoro.commons;

namespace co.com.lorvoro.sign.xml
{
    public class XmlDetached : Sign
    {
        public XmlDetached(List<SignatureParameters> signatureParameters): base(signatureParameters)
        {
            validateClassAndParameters(typeof(XmlDetachedParameters));
        }

        public override List<ProcessResponseSign> signData()
        {
            var respuesta = new List<ProcessResponseSign>();

            foreach (XmlDetachedParameters signParameters in this.signatureParameters)
            {
                try
                {
                    // No document is loaded into SignedXml, so the digest covers whatever
                    // SignedXml retrieves from this URI while computing the signature.
                    Reference reference = new Reference();
                    reference.Uri = signParameters.UriXml;

                    SignedXml signedXml = new SignedXml();
                    signedXml.SigningKey = signParameters.getCertificateConf().certificateX509.PrivateKey;
                    signedXml.AddReference(reference);

                    KeyInfo keyInfo = new KeyInfo();
                    // The cast to RSA throws InvalidCastException for a non-RSA key, which the
                    // final catch reports as S0300.
                    keyInfo.AddClause(new RSAKeyValue((RSA)signParameters.getCertificateConf().certificateX509.PrivateKey));
                    keyInfo.AddClause(new KeyInfoX509Data(signParameters.getCertificateConf().certificateX509));
                    signedXml.KeyInfo = keyInfo;

                    signedXml.ComputeSignature();
                    XmlElement signatureElement = signedXml.GetXml();

                    XmlDocument doc = new XmlDocument();
                    // The signature element is reloaded into a new document so an XML declaration
                    // can be placed before it.
                    doc.LoadXml(signatureElement.OuterXml);
                    XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", null, null);
                    // The encoding named here comes from the parameters and is written into the
                    // declaration text.
                    declaration.Encoding = signParameters.XmlEncodingDeclaration;
                    doc.PrependChild(declaration);

                    byte[] signByteArray = System.Text.Encoding.Default.GetBytes(doc.OuterXml);
                    respuesta.Add(new ProcessResponseSign(signByteArray));

                }
                catch (ArgumentNullException e)
                {
                    // Each catch adds a failure response and lets the loop go on to the next
                    // entry. The specific types must stay ahead of Exception.
                    respuesta.Add(ProcessResponseSign.getBadProcessResponse("S0100", e));
                }
                catch (FileNotFoundException e)
                {
                    respuesta.Add(ProcessResponseSign.getBadProcessResponse("S0100", e));
                }
                catch (CryptographicException e)
                {
                    respuesta.Add(ProcessResponseSign.getBadProcessResponse("S0207", e));
                }
                catch (InvalidOperationException e)
                {
                    respuesta.Add(ProcessResponseSign.getBadProcessResponse("S0104", e));
                }
                catch (Exception e)
                {
                    respuesta.Add(ProcessResponseSign.getBadProcessResponse("S0300", e));
                }
            }

            return respuesta;
        }
        public override List<ProcessResponseSign> signStream()
        {
            return null;
        }
        public override List<ProcessResponseSign> signStream(bool coSign)
        {
            return null;
        }
    }
}
