/*
 * Produces CMS/PKCS#7 signatures for a list of PKCS7Parameters, one result per entry, either from
 * bytes in memory (signData) or from file streams (signStream). signData builds a CmsSigner from
 * each entry's X509 certificate and calls BeforeRequestAuthentication before signing, then
 * AuthenticationFailed or AuthenticationSuccess after it. When the entry asks for it, signData
 * checks the output through PKCS7SignVerify.verifyPKCS7 before reporting it. In signData an
 * exception while signing stops the whole loop. signStream hands each entry to SignedLargeCMS,
 * either co-signing or creating a new signature, and closes both of the entry's streams
 * afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
using co.com.lorvoro.sign.exception;
using System.Collections.Generic;
using co.com.lorvoro.commons;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.verify.signatures.formats.pkcs7.LargeCMS;
using co.com.lorvoro.verify.signatures;
using co.com.lorvoro.exception;

namespace co.com.lorvoro.sign.pkcs7
{
    /// <summary>
    /// Both constructors pass the list to the base class and then call validateClassAndParameters
    /// with PKCS7Parameters, the type that signData and signStream cast every list element to in
    /// their loops.
    /// </summary>
    [Serializable]
    public class PKCS7Sign : Sign
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public PKCS7Sign(List<SignatureParameters> signatureParameters)
            : base(signatureParameters)
        {
            validateClassAndParameters(typeof(PKCS7Parameters));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PKCS7Sign(List<SignatureParameters> signatureParameters, co.com.lorvoro.sign.interoperabilidad.SignProcessListener SignProcessListener)
            : base(signatureParameters)
        {
            // The listener is assigned only in this constructor; the one-argument constructor
            // leaves it unassigned here.
            this.SignProcessListener = SignProcessListener;
            validateClassAndParameters(typeof(PKCS7Parameters));
        }

        /// <summary>
        /// If every entry signs and verifies, the list holds one success response per entry in list
        /// order. A failed verification adds a failure response and moves on to the next entry, but
        /// a signing exception returns at once.
        /// </summary>
        public override List<ProcessResponseSign> signData()
        {
            var respuesta = new List<ProcessResponseSign>();

            // The cast to PKCS7Parameters happens in the foreach, outside the try, so an element
            // of another type throws instead of becoming a failure response.
            foreach (PKCS7Parameters signatureParameter in this.signatureParameters)
            {
                PKCS7Parameters signParameters = signatureParameter;

                byte[] byteArraySigned = null;

                try
                {
                    CmsSigner signer = new CmsSigner(signParameters.certificateConf.certificateX509);

                    SignedCms p7;

                    // bytesToSign is first tried as an encoded SignedCms. If it decodes and
                    // Attached is true, the new signer is added to that existing message. If
                    // Attached is false, the decoded message is dropped and the raw bytes are
                    // wrapped as detached content.
                    try
                    {//si no lo logro decodificar, lo codifica de cero
                        p7 = new SignedCms();
                        p7.Decode(signParameters.bytesToSign);
                        if (!signParameters.Attached)
                        {
                            ContentInfo contentInfo2 = new ContentInfo(signParameters.bytesToSign);
                            p7 = new SignedCms(contentInfo2, !signParameters.Attached);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed Decode means bytesToSign is plain content, so it is wrapped in
                        // ContentInfo. The content is detached when Attached is false, and only on
                        // this path a document-name attribute from FileNameAndExtension is added,
                        // skipped for null or empty names.
                        ContentInfo contentInfo = new ContentInfo(signParameters.bytesToSign);
                        p7 = new SignedCms(contentInfo, !signParameters.Attached);
                        if (signParameters.FileNameAndExtension != null && !signParameters.FileNameAndExtension.Equals(""))
                        {
                            signer.SignedAttributes.Add(new Pkcs9DocumentName(signParameters.FileNameAndExtension));
                        }
                    }

                    // The signing-time attribute is added on every path. WholeChain embeds the
                    // signer's certificate chain in the message, so a verifier has the
                    // intermediates at hand.
                    signer.SignedAttributes.Add(new Pkcs9SigningTime());
                    signer.IncludeOption = X509IncludeOption.WholeChain;

                    BeforeRequestAuthentication();
                    try
                    {
                        // silent set to false lets the platform show a prompt if the private key
                        // needs user interaction.
                        p7.ComputeSignature(signer, false);
                    }
                    catch (Exception e)
                    {
                        // The failure is reported to the hook and rethrown so the catch blocks
                        // below turn it into an error response.
                        AuthenticationFailed();
                        throw e;
                    }
                    AuthenticationSuccess();
                    byteArraySigned = p7.Encode();
                }
                catch (FileNotFoundException e)
                {
                    // The specific exception types must stay ahead of the final Exception catch,
                    // or they would never be reached. Only the CryptographicException case passes
                    // a third argument, true, to getBadProcessResponse.
                    respuesta.Add(ProcessResponseSign.getBadProcessResponse("S0100", e));
                    return respuesta;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    respuesta.Add(ProcessResponseSign.getBadProcessResponse("VC14", e, true));
                    return respuesta;
                }
                catch (ArgumentNullException e)
                {
                    respuesta.Add(ProcessResponseSign.getBadProcessResponse("511", e));
                    return respuesta;
                }
                catch (InvalidOperationException e)
                {
                    respuesta.Add(ProcessResponseSign.getBadProcessResponse("S0209", e));
                    return respuesta;
                }
                catch (Exception e)
                {
                    respuesta.Add(ProcessResponseSign.getBadProcessResponse("S0300", e));
                    return respuesta;
                }

                // The new encoding is checked against getBytesToSign with the same Attached mode.
                // Any message returned marks the entry failed and copies all messages into its
                // response, and continue skips the success response for that entry.
                if (signParameters.isVerifyDocument())
                {
                    List<MessageResponse> messageResponseVerify = PKCS7SignVerify.verifyPKCS7(byteArraySigned, signParameters.getBytesToSign(), signParameters.getRevocationVerify(), signParameters.Attached);
                    if (messageResponseVerify.Count != 0)
                    {
                        ProcessResponseSign response = new ProcessResponseSign();
                        response.setExito(false);
                        foreach (MessageResponse msResponse in messageResponseVerify)
                        {
                            response.getMessageResponse().AddLast(msResponse);
                        }
                        respuesta.Add(response);
                        continue;
                    }
                }
                respuesta.Add(new ProcessResponseSign(byteArraySigned));
            }
            return respuesta;
        }

        /// <summary>
        /// The parameterless form creates a new signature rather than co-signing.
        /// </summary>
        public override List<ProcessResponseSign> signStream()
        {
            return signStream(false);
        }

        /// <summary>
        /// Unlike signData, a failure here is recorded and the loop carries on with the next entry.
        /// </summary>
        public override List<ProcessResponseSign> signStream(bool coSign)
        {
            var respuesta = new List<ProcessResponseSign>();

            foreach (PKCS7Parameters signatureParameter in this.signatureParameters)
            {
                X509Store x509Store = null;
                try
                {
                    X509Certificate2 cert = signatureParameter.certificateConf.certificateX509;
                    PKCS7Parameters signParameters = signatureParameter;
                    FileStream fs = signParameters.getFileStreamToSign();
                    FileStream fileStreamSigned = signParameters.getFileStreamSigned();
                    
                    SignedLargeCMS signedLargeCms = new SignedLargeCMS();
                    if (coSign)
                    {
                        // With coSign, the existing signature read from fs gets another signer,
                        // and the result is written to fileStreamSigned.
                        signedLargeCms.coSignLargeFile(cert, fs, fileStreamSigned);
                    }
                    else {
                        signedLargeCms.EncodeAndSign(cert, false, fs, fileStreamSigned);
                    }
                    // The success response carries null bytes because the signed output has
                    // already been written to fileStreamSigned.
                    respuesta.Add(new ProcessResponseSign((byte[])null));
                }
                catch (Exception e)
                {
                    respuesta.Add(ProcessResponseSign.getBadProcessResponse("S0300", e));
                }
                finally
                {
                    if (x509Store != null)
                    {
                        x509Store.Close();
                    }
                    // The streams are closed whether signing succeeds or throws.
                    if (signatureParameter.getFileStreamToSign() != null)
                    {
                        signatureParameter.getFileStreamToSign().Close();
                    }
                    if (signatureParameter.getFileStreamSigned() != null)
                    {
                        signatureParameter.getFileStreamSigned().Close();
                    }
                }


            }

            return respuesta;
        }

        private Byte[] convert(byte[] data,
                string srcEncoding,
                string targetEncoding)
        {
            return null;
        }
    }
}
