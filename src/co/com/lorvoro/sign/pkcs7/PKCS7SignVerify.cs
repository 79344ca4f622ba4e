/*
 * Verifies a PKCS#7 signature and returns its problems as a list of MessageResponse, which is
 * empty when the document verifies. Both overloads fill a SignParameters with the signed content,
 * the clear content for detached signatures and the revocation setting. The attached flag picks
 * the attached or detached PKCS#7 verifier from VerifySignFactory. If creating the verifier throws
 * VerifyCertificatesInitException, the result is a single S0108 message instead of an exception.
 */
using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Collections.Generic;
using co.com.lorvoro.commons;
using co.com.lorvoro.exception;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.verify.signatures;
using co.com.lorvoro.commons.response;

namespace co.com.lorvoro.sign.pkcs7
{
    [Serializable]
    public class PKCS7SignVerify
    {

        /// <summary>
        /// PKCS7Sign.signData treats any non-empty result as a failed entry.
        /// </summary>
        public static List<MessageResponse> verifyPKCS7(byte[] signedContent, byte[] clearContent, RevocationVerify revocation, bool attached)
        {
            var respuesta = new List<MessageResponse>();
            SignParameters signParameters = new SignParameters();
            signParameters.DocumentSigned = (signedContent);
            signParameters.SignedContentDetached = (clearContent);
            signParameters.RevocationValidation = (revocation);
            String typeSign = "";
            if (attached)
            {
                typeSign = VerifySignFactory.PKCS7AttachedFile;
            }
            else
            {
                typeSign = VerifySignFactory.PKCS7DetachedFile;
            }
            VerifySign verifier = null;
            try
            {
                verifier = VerifySignFactory.GetVerifier(typeSign, signParameters);
            }
            catch (VerifyCertificatesInitException ex)
            {
                // The message text is the configured S0108 text, a space and the exception
                // message, and the stack trace is attached.
                MessageResponse messageResponse = new MessageResponse();
                messageResponse.setCodigo("S0108");
                messageResponse.setMensaje(SignException.getMessage("S0108") + " " + ex.Message);
                messageResponse.setTrace(SignException.getStackTrace(ex));
                respuesta.Add(messageResponse);
                return respuesta;
            }
            // Messages are copied only when the verifier reports failure, so a successful check
            // leaves the list empty.
            ProcessResponseVerify responseVerify = verifier.verifyDocument(true);
            if (!responseVerify.isExito())
            {
                respuesta.AddRange(responseVerify.getMessageResponse());
            }
            return respuesta;
        }

        /// <summary>
        /// Same steps as the byte-array overload, except the signed data is given as
        /// DocumentStream.
        /// </summary>
        public static List<MessageResponse> verifyPKCS7(FileStream signedContentStream, byte[] clearContent, RevocationVerify revocation, bool attached)
        {
            var respuesta = new List<MessageResponse>();
            SignParameters signParameters = new SignParameters();
            signParameters.DocumentStream = (signedContentStream);
            signParameters.SignedContentDetached = (clearContent);
            signParameters.RevocationValidation = (revocation);
            String typeSign = "";
            if (attached)
            {
                typeSign = VerifySignFactory.PKCS7AttachedFile;
            }
            else
            {
                typeSign = VerifySignFactory.PKCS7DetachedFile;
            }
            VerifySign verifier = null;
            try
            {
                verifier = VerifySignFactory.GetVerifier(typeSign, signParameters);
            }
            catch (VerifyCertificatesInitException ex)
            {
                MessageResponse messageResponse = new MessageResponse();
                messageResponse.setCodigo("S0108");
                messageResponse.setMensaje(SignException.getMessage("S0108") + " " + ex.Message);
                messageResponse.setTrace(SignException.getStackTrace(ex));
                respuesta.Add(messageResponse);
                return respuesta;
            }
            ProcessResponseVerify responseVerify = verifier.verifyDocument(true);
            if (!responseVerify.isExito())
            {
                respuesta.AddRange(responseVerify.getMessageResponse());
            }
            return respuesta;
        }
    }
}
