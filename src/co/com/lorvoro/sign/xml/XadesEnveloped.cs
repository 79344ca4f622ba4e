/*
 * Produces an enveloped XAdES signature through FirmaXadesNet for each XmlParameters entry, and
 * optionally upgrades it to the T level with a time-stamp. Each pass builds fresh RSA-SHA256
 * settings, signs the input bytes with a Signer wrapping the certificate, and stores the result in
 * _signatureDocument. If a time-stamp was requested, the pass then picks a time-stamp client
 * according to the kind of TSA authentication. The finished document is encoded as UTF-8 bytes
 * inside a ProcessResponseSign. Every exception becomes a failure response whose code depends on
 * the exception type, so the result list has one entry per parameter, in input order.
 */
using co.com.lorvoro.commons;
using co.com.lorvoro.kronos;
using co.com.lorvoro.kronos.authentications;
using co.com.lorvoro.sign.exception;
using FirmaXadesNet;
using FirmaXadesNet.Crypto;
using FirmaXadesNet.Signature;
using FirmaXadesNet.Signature.Parameters;
using FirmaXadesNet.Upgraders;
using FirmaXadesNet.Upgraders.Parameters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;

namespace co.com.lorvoro.sign.xml
{
    class XadesEnveloped : Sign
    {
        /// <summary>
        /// Written by the signing step of each pass, then read by the time-stamp upgrade and the
        /// final serialization; the next pass overwrites it.
        /// </summary>
        SignatureDocument _signatureDocument;
        XadesService _xadesService = new XadesService();

        public XadesEnveloped(List<SignatureParameters> signatureParameters) : base (signatureParameters)
        {
             // Passes typeof(XmlParameters) to the base check, and signData's foreach then casts
             // each entry to that type.
             validateClassAndParameters (typeof (XmlParameters));
        }

        public override List<ProcessResponseSign> signData()
        {
            List<ProcessResponseSign> lResults = new List<ProcessResponseSign>();
            
            foreach (XmlParameters param in this.signatureParameters)
            {
                try
                {
                    // Built fresh for every document, so each one gets its own SigningDate taken
                    // at the moment of that pass.
                    SignatureParametersXML xadesParameters  = ObtenerParametrosFirma();
                    xadesParameters.SignaturePackaging = SignaturePackaging.ENVELOPED;

                    // The using disposes the Signer as soon as the document is signed, before the
                    // time-stamp step runs on _signatureDocument.
                    using (var certificadoFirma = new Signer(param.certificateConf.certificateX509))
                    {
                        xadesParameters.Signer = certificadoFirma; 

                        using (var factura = new MemoryStream(param.getBytesToSign()))
                        {
                            _signatureDocument = _xadesService.Sign(factura, xadesParameters);
                        }
                    }


                    // Timestamp is set to true only by XmlParameters' TimeStampSettings setter,
                    // which also stores TsaProperties.
                    if (param.Timestamp)
                    {

                        // A TSAWSTAuthentication builds the client from namespace, service name
                        // and credentials and passes true to Upgrade; every other case goes to the
                        // else branch, which uses the TSA Url and passes false.
                        if (param.TsaProperties.Authentication is TSAWSTAuthentication)
                        {
                            TSAWSTAuthentication authentication = (TSAWSTAuthentication)param.TsaProperties.Authentication;

                            UpgradeParameters upgradeParameters = new UpgradeParameters();
                            upgradeParameters.TimeStampClient = new FirmaXadesNet.Clients.TimeStampClient(
                                authentication.WebServiceNamespace,
                                authentication.WSDLNameService,
                                authentication.Username, 
                                authentication.Password);

                            XadesUpgraderService mejoraServicio = new XadesUpgraderService();
                            mejoraServicio.Upgrade(_signatureDocument, 
                                SignatureFormat.T,
                                upgradeParameters,
                                true,
                                param.TsaProperties);
                        }
                        else
                        {
                            // Any other authentication type fails this cast with
                            // InvalidCastException. A null Authentication also lands here, casts
                            // to null and throws NullReferenceException on Username, and both
                            // errors are reported under S0300.
                            TSAUserPassAuthentication userPassAuthentication = (TSAUserPassAuthentication)param.TsaProperties.Authentication;

                            UpgradeParameters upgradeParameters = new UpgradeParameters();
                            upgradeParameters.TimeStampClient = new FirmaXadesNet.Clients.TimeStampClient(
                                param.TsaProperties.Url, userPassAuthentication.Username, userPassAuthentication.Password);

                            XadesUpgraderService mejoraServicio = new XadesUpgraderService();
                            mejoraServicio.Upgrade(_signatureDocument, 
                                SignatureFormat.T, 
                                upgradeParameters,
                                false, 
                                param.TsaProperties);
                        }
                    }

                    // The output is always UTF-8, whatever encoding the XML declaration names, and
                    // GetBytes writes no byte order mark.
                    byte[] firmaXmlByte = System.Text.Encoding.UTF8.GetBytes(_signatureDocument.Document.OuterXml);

                    lResults.Add(new ProcessResponseSign(firmaXmlByte));

                }
                catch (ArgumentNullException ane) {
                    // The handlers run from specific to general; only the final Exception handler
                    // passes true as a third argument.
                    lResults.Add(ProcessResponseSign.getBadProcessResponse("S0100", ane));
                }
                catch (FileNotFoundException fnfe) {
                    lResults.Add(ProcessResponseSign.getBadProcessResponse("S0100", fnfe));
                }
                catch (CryptographicException ce) {
                    lResults.Add(ProcessResponseSign.getBadProcessResponse("S0105", ce));
                }
                catch (InvalidOperationException ioe) {
                    lResults.Add(ProcessResponseSign.getBadProcessResponse("S0104", ioe));
                }
                catch (Exception e) {
                    // Also catches a null TsaProperties and the cast and null errors from the
                    // time-stamp branch.
                    lResults.Add(ProcessResponseSign.getBadProcessResponse("S0300", e, true));
                }
            }

            return lResults;
        }

        /// <summary>
        /// SigningDate comes from the local clock through DateTime.Now.
        /// </summary>
        private SignatureParametersXML ObtenerParametrosFirma() {
            return new SignatureParametersXML() { SignatureMethod = SignatureMethod.RSAwithSHA256, SigningDate = DateTime.Now };
        }

        public override List<ProcessResponseSign> signStream()
        {
            // Returns null rather than an empty list, so callers must check before iterating.
            return null;
        }

        public override List<ProcessResponseSign> signStream(bool coSign)
        {
            return null;
        }
    }
}
