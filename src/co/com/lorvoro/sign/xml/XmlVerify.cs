/*
 * Checks a signed enveloped XML document and reports any problems as a list of MessageResponse
 * entries that is empty on success.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using co.com.lorvoro.commons;
using co.com.lorvoro.sign.exception;
using System.Security.Cryptography;
using co.com.lorvoro.exception;
using System.Xml.XPath;
using System.Xml.Schema;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.signatures;

namespace co.com.lorvoro.sign.xml
{
    [Serializable]
    public class XmlVerify
    {
        /// <summary>
        /// Sets up the enveloped-file verifier from the bytes and revocation settings. If the
        /// verifier cannot be created, returns a single S0108 message carrying the exception text
        /// and stack trace; otherwise returns the verifier's messages only when it reports failure.
        /// The enveloped signers treat a non-empty list as a failed signature.
        /// </summary>
        public static List<MessageResponse> verifyEnveloped(byte[] signedContent, RevocationVerify revocation)
        {
            List<MessageResponse> lMessage = new List<MessageResponse>();

            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = signedContent;
            parameters.RevocationValidation = revocation;

            String typeVerify = VerifySignFactory.XmlEnvelopedFile;
            VerifySign verifier = null;

            try
            {
                verifier = VerifySignFactory.GetVerifier(typeVerify, parameters);
            }
            catch (co.com.lorvoro.exception.VerifyCertificatesInitException e)
            {
                MessageResponse exceptionMessageResponse = new MessageResponse();
                exceptionMessageResponse.setCodigo("S0108");
                exceptionMessageResponse.setMensaje(SignException.getMessage("S0108") + " " + e.Message);
                exceptionMessageResponse.setTrace(SignException.getStackTrace(e));
                lMessage.Add(exceptionMessageResponse);

                return lMessage;
            }


            // Exceptions thrown by verifyDocument are not caught here, so they reach the caller's
            // try block.
            ProcessResponseVerify verifyResponse = verifier.verifyDocument(true);

            if (!verifyResponse.isExito())
            {
                lMessage.AddRange(verifyResponse.getMessageResponse());
            }

            return lMessage;
        }

    }
}
