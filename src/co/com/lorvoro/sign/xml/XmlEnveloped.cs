using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using System.Text;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.commons;
using co.com.lorvoro.sign.exception;
using System.Security.Cryptography;
using co.com.lorvoro.exception;
using System.Xml.XPath;
using System.Xml.Schema;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.sign.xml;

namespace co.com.lorvoro.sign.xml
{
    /// <summary>
    /// Enveloped XML-DSig signature that follows the same steps as XmlXadesEPESFE.
    /// </summary>
    class XmlEnveloped : Sign
    {
        SignedXml signature;

        /// <summary>
        /// Costructor de la clase XmlEnveloped
        /// </summary>
        /// <param name="signatureParameters">Clase con los parametros para firmar XML Enveloped.</param>
        public XmlEnveloped(List<SignatureParameters> signatureParameters) : base(signatureParameters)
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

            // The foreach casts each entry to XmlParameters; a different type throws outside the
            // try and stops all later entries.
            foreach (XmlParameters param in signatureParameters)
            {
                responsePerSignature = new ProcessResponseSign();

                try
                {
                    // Nuevo objeto XmlDocument con los datos que llevara el xml
                    XmlDocument content = new XmlDocument();
                    // Load throws XmlException for input that is not XML, and that is reported as
                    // S0300.
                    content.Load(new MemoryStream(param.getBytesToSign()));

                    // Intancia de SignedXml para poder realizar la firma del Xml
                    signature = new SignedXml(content);

                    // Add the key to the SignedXml document 
                    signature.SigningKey = param.certificateConf.certificateX509.PrivateKey;

                    /**************************************************************************/
                    /****** REFERENCIAS CONTENIDOS A FIRMAR *********/

                    foreach (String tag in param.tagsToSign)
                    {

                        // Referencia dentro del Xml que se va firmar
                        Reference reference = new Reference();
                        // "" signs the whole document, and "x" signs the element whose Id is x.
                        // With several tags, one reference is created per tag.
                        reference.Uri = (tag.Equals("")) ? "" : "#" + tag;

                        // Transform reference que se agrega a la referenca generada
                        XmlDsigEnvelopedSignatureTransform transform = new XmlDsigEnvelopedSignatureTransform();

                        //Se añade referencia al transformador
                        reference.AddTransform(transform);

                        // Se añade la referencia a la firma
                        signature.AddReference(reference);
                    }

                    /**************************************************************************/

                    // Assemble any key information to include in the signature

                    /*************** ADICIONAL PARA EL FE *************/

                    KeyInfo keyInfo = new KeyInfo();
                    // The key value and the certificate are both embedded, so a verifier needs no
                    // outside key source.
                    keyInfo.AddClause(new RSAKeyValue((RSA)param.certificateConf.certificateX509.PrivateKey));
                    keyInfo.AddClause(new KeyInfoX509Data(param.certificateConf.certificateX509) );
                    signature.KeyInfo = keyInfo;

                    /*************************************************/

                    // Compute the signature                    
                    signature.ComputeSignature();

                    // Inserted the computed signature into the XML to sign                    
                    XmlElement signatureXML = signature.GetXml();
                    // The signature goes in as the last child of the root, which is the position
                    // the enveloped transform expects.
                    content.DocumentElement.AppendChild(content.ImportNode(signatureXML, true));

                    // Get the bytes of the signed XML document                    
                    byte[] signResult = Encoding.GetEncoding(content.FirstChild is XmlDeclaration d && d.Encoding != "" ? d.Encoding : "utf-8").GetBytes(content.OuterXml);

                    // When verification fails, a response is returned without bytes and with the
                    // verifier's messages.
                    if (param.isVerifyDocument())
                    {
                        List<MessageResponse> messageResponse = XmlVerify.verifyEnveloped(signResult, param.getRevocationVerify());
                        if (messageResponse.Count > 0)
                        {
                            ProcessResponseSign badVerify = new ProcessResponseSign();
                            badVerify.setExito(false);
                            foreach (MessageResponse mr in messageResponse)
                            {
                                badVerify.getMessageResponse().AddLast(mr);
                            }

                            responseXmlSign.Add(badVerify);

                            // Skips the success response after a failure response has already been
                            // added for this entry.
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
