using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using co.com.lorvoro.certitoken;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.commons;
using System.Text;
using co.com.lorvoro.sign.exception;
using System.Security.Cryptography;
using co.com.lorvoro.exception;
using System.Xml.XPath;
using System.Xml.Schema;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.signatures;
using co.com.lorvoro.sign.xml;

namespace co.com.lorvoro.sign.xml
{
    /// <summary>
    /// Enveloping signature: the input document is wrapped in an Object element inside the
    /// Signature, and the Signature becomes the root of the output.
    /// </summary>
    class XmlEnveloping : Sign
    {
        SignedXml signature;
        XmlDocument messageToSign;

        /// <summary>
        /// Costructor de la clase XmlEnveloping
        /// </summary>
        /// <param name="signatureParameters">Clase con los parametros para firmar xml enveloping</param>
        public XmlEnveloping(List<SignatureParameters> signatureParameters) : base(signatureParameters)
        {
            validateClassAndParameters(typeof(XmlParameters));
        }

        public override List<ProcessResponseSign> signData()
        {
            List<ProcessResponseSign> lResult = new List<ProcessResponseSign>();
            XmlParameters xmlParameters;
            foreach (SignatureParameters param in this.signatureParameters)
            {
                xmlParameters = (XmlParameters)param;
                try
                {
                    // messageToSign is a field, so concurrent calls on the same instance would
                    // overwrite each other's document.
                    messageToSign = new XmlDocument();
                    messageToSign.Load(new MemoryStream(xmlParameters.getBytesToSign()));

                    // Create a SignedXml object.
                    signature = new SignedXml(messageToSign);

                    signature.SigningKey = xmlParameters.certificateConf.certificateX509.PrivateKey;

                    // Add data object to document.
                    if (messageToSign.FirstChild is XmlDeclaration)
                    {
                        messageToSign.RemoveChild(messageToSign.FirstChild);
                    }

                    DataObject dataObject = new DataObject();
                    dataObject.Data = messageToSign.ChildNodes;
                    // Only tagsToSign[0] is used. An empty array throws IndexOutOfRangeException,
                    // and null throws NullReferenceException; both are reported as S0300.
                    dataObject.Id = (xmlParameters.tagsToSign[0].Equals("")) ? "Object" : xmlParameters.tagsToSign[0];
                    signature.AddObject(dataObject);

                    Reference reference = new Reference();
                    // The Uri must match the DataObject Id set above; with "" the object is named
                    // "Object", because an empty Uri would cover the output, signature included.
                    reference.Uri = "#" + dataObject.Id;
                    signature.AddReference(reference);

                    KeyInfo keyInfo = new KeyInfo();

                    keyInfo.AddClause(new RSAKeyValue((RSA)xmlParameters.certificateConf.certificateX509.PrivateKey));
                    keyInfo.AddClause(new KeyInfoX509Data(xmlParameters.certificateConf.certificateX509));

                    signature.KeyInfo = keyInfo;

                    signature.ComputeSignature();

                    //Agregamos declaración xml final al documento final, se utiliza un documento xml auxiliar.
                    XmlDocument xmlSignedFinalPrepared = new XmlDocument();
                    // The signature is copied into a new document so that a declaration can be
                    // placed before the Signature root.
                    xmlSignedFinalPrepared.LoadXml(signature.GetXml().OuterXml);
                    XmlDeclaration documentDeclaration = xmlSignedFinalPrepared.CreateXmlDeclaration("1.0", null, null);
                    // The declaration's encoding comes from XmlEncodingDeclaration, and the bytes
                    // below use it, or UTF-8 when it names none.
                    documentDeclaration.Encoding = xmlParameters.XmlEncodingDeclaration;
                    xmlSignedFinalPrepared.PrependChild(documentDeclaration);

                    byte[] signResult = Encoding.GetEncoding(documentDeclaration.Encoding != "" ? documentDeclaration.Encoding : "utf-8").GetBytes(xmlSignedFinalPrepared.OuterXml);

                    lResult.Add(new ProcessResponseSign(signResult));
                }
                catch (ArgumentNullException ane) {
                    lResult.Add(ProcessResponseSign.getBadProcessResponse("S0100", ane));
                }
                catch (FileNotFoundException fnfe) {
                    lResult.Add(ProcessResponseSign.getBadProcessResponse("S0100", fnfe));
                }
                catch (CryptographicException ce) {
                    lResult.Add(ProcessResponseSign.getBadProcessResponse("S0105", ce));
                }
                catch (InvalidOperationException ioe) {
                    lResult.Add(ProcessResponseSign.getBadProcessResponse("S0104", ioe));
                }
                catch (Exception e) {
                    lResult.Add(ProcessResponseSign.getBadProcessResponse("S0300", e));
                }
            }
            return lResult;
        }

        /// <summary>
        /// Metodo para realizar la operación de firma sobre un stream.
        /// </summary>
        public override List<ProcessResponseSign> signStream()
        {
            return null;
        }

        /// <summary>
        /// Metodo para realizar la operación de cofirma sobre un stream.
        /// </summary>
        /// <param name="coSign">bool que identifica si realiza la cofirma o no.</param>
        public override List<ProcessResponseSign> signStream(bool coSign)
        {
            return null;
        }
    }
}
