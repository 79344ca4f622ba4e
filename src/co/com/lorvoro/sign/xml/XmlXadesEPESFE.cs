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
    /// Enveloped XML-DSig signature built with SignedXml. The signature element is appended to the
    /// root, and the result can be verified optionally before it is returned.
    /// </summary>
    class XmlXadesEPESFE : Sign
    {
        SignedXml signature;

        /// <summary>
        /// Costructor de la clase XmlXadesEPESFE
        /// </summary>
        /// <param name="signatureParameters">Clase con los parametros para firmar XML Enveloped.</param>
        public XmlXadesEPESFE(List<SignatureParameters> signatureParameters) : base(signatureParameters)
        {
            validateClassAndParameters(typeof(XmlParameters));
        }

        /// <summary>
        /// Metodo que permite realizar la operación de firma sobre el XML.
        /// </summary>
        public override List<ProcessResponseSign> signData()
        {
            List<ProcessResponseSign> responseXmlSign = new List<ProcessResponseSign>();
            ProcessResponseSign responsePerSignature;

            // Any entry that is not an XmlParameters throws InvalidCastException from the foreach
            // itself, outside the try, and aborts the whole batch.
            foreach (XmlParameters param in signatureParameters)
            {
                responsePerSignature = new ProcessResponseSign();

                try
                {

                    // Nuevo objeto XmlDocument con los datos que llevara el xml
                    XmlDocument content = new XmlDocument();
                    content.Load(new MemoryStream(param.getBytesToSign()));


                    // Intancia de SignedXml para realizar la firma del Xml
                    signature = new SignedXml(content);

                    // Llave privada del certificado para realizar la firma del xml
                    signature.SigningKey = param.certificateConf.certificateX509.PrivateKey;

                    /**************************************************************************/
                    /****** REFERENCIAS CONTENIDOS A FIRMAR *********/

                    foreach (String tag in param.tagsToSign)
                    {

                        // Referencia dentro del Xml que se va firmar
                        Reference reference = new Reference();
                        // An empty tag gives Uri "", which references the whole document; any
                        // other tag references the element whose Id matches, for example
                        // "comprobante" becomes "#comprobante".
                        reference.Uri = (tag.Equals("")) ? "" : "#" + tag;

                        // Transform reference que se agrega a la referenca generada
                        XmlDsigEnvelopedSignatureTransform transform = new XmlDsigEnvelopedSignatureTransform();

                        //Se añade referencia al transformador
                        reference.AddTransform(transform);

                        // Se añade la referencia a la firma
                        signature.AddReference(reference);
                    }

                    /*************** ADICIONAL PARA EL FE *************/

                    // Datos de la llave publica del certificado
                    KeyInfo keyInfo = new KeyInfo();
                    // The cast to RSA throws if the certificate key is not RSA, which rules out
                    // other key types for this signer.
                    keyInfo.AddClause(new RSAKeyValue((RSA)param.certificateConf.certificateX509.PrivateKey));
                    keyInfo.AddClause(new KeyInfoX509Data(param.certificateConf.certificateX509));
                    signature.KeyInfo = keyInfo;

                    /*************************************************/

                    //Se construye la firma
                    signature.ComputeSignature();

                    // A partir de la firma se recupera un objeto tipo XML que contiene la firma digial del XML a firmar original   
                    XmlElement signatureXML = signature.GetXml();

                    // Se agrega la firma al final del elemento raiz del xml firmado
                    content.DocumentElement.AppendChild(content.ImportNode(signatureXML, true));

                    // The bytes use the encoding declared in the XML, or UTF-8 when it declares none.
                    byte[] signResult = Encoding.GetEncoding(content.FirstChild is XmlDeclaration d && d.Encoding != "" ? d.Encoding : "utf-8").GetBytes(content.OuterXml);

                    // Verification runs against the bytes exactly as they will be returned, so any
                    // encoding problem from the previous step shows up here.
                    if (param.isVerifyDocument())
                    {

                        List<MessageResponse> messageResponse = XmlVerify.verifyEnveloped(signResult, param.getRevocationVerify());
                        // A non-empty message list means the verification failed; the signed bytes
                        // are then dropped and only the messages are returned.
                        if (messageResponse.Count > 0)
                        {
                            ProcessResponseSign badVerify = new ProcessResponseSign();
                            badVerify.setExito(false);
                            foreach (MessageResponse mr in messageResponse)
                            {
                                badVerify.getMessageResponse().AddLast(mr);
                            }

                            responseXmlSign.Add(badVerify);

                            // continue skips the success response, so each entry still gets
                            // exactly one response.
                            continue;
                        }
                    }

                    responseXmlSign.Add(new ProcessResponseSign(signResult));

                }
                catch (ArgumentNullException ane) {
                    responseXmlSign.Add(ProcessResponseSign.getBadProcessResponse("S0100", ane));
                }
                catch (FileNotFoundException fnfe) {
                    responseXmlSign.Add(ProcessResponseSign.getBadProcessResponse("S0100", fnfe));
                }
                catch (CryptographicException ce) {
                    responseXmlSign.Add(ProcessResponseSign.getBadProcessResponse("S0105", ce));
                }
                catch (InvalidOperationException ioe) {
                    responseXmlSign.Add(ProcessResponseSign.getBadProcessResponse("S0104", ioe));
                }
                catch (Exception e) {
                    responseXmlSign.Add(ProcessResponseSign.getBadProcessResponse("S0300", e));
                }
            }
            return responseXmlSign;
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
