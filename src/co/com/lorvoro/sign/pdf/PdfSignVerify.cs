/*
 * Embeds a finished signature into a prepared PDF and checks the result, turning every failure
 * into a list of coded messages instead of throwing. The raw signature bytes go into the signature
 * dictionary, and the appearance object produces the signed document. That document goes to a PDF
 * verifier from VerifySignFactory, with the caller's revocation settings and, for encrypted files,
 * the owner password. Each failing step adds one message and returns at once, so the list holds
 * either that single entry or the verifier's own messages. An empty list means the document was
 * built and verified with no reported problem.
 */
using System;
using System.Collections.Generic;
using System.IO;
using co.com.lorvoro.commons;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.exception;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.verify.signatures;
using iTextSharpCert.text;
using iTextSharpCert.text.pdf;

namespace co.com.lorvoro.sign.pdf
{
    [Serializable]
    public class PdfSignVerify
    {
        /// <summary>
        /// signature is the encoded signature to embed; passwordOwner is passed on only when
        /// isCypher is true and is otherwise ignored.
        /// </summary>
        public static List<MessageResponse> verifyPDF(byte[] signature, PdfSignatureAppearance sap, RevocationVerify revocation, bool isCypher, string passwordOwner)
        {
            List<MessageResponse> messages = new List<MessageResponse>();

            PdfDictionary dic = new PdfDictionary();
            // PDF signature dictionaries store the Contents entry as a hex string, hence the
            // hex-writing flag on the wrapped signature bytes.
            dic.Put(PdfName.CONTENTS, new PdfString(signature).SetHexWriting(true));

            MemoryStream os;
            try
            {
                // The signed document comes back as a memory stream; an IOException and a
                // DocumentException map to different message codes, and either one ends the
                // method.
                os = sap.CloseClone(dic);
            }
            catch (IOException e)
            {
                MessageResponse message = new MessageResponse();
                message.setCodigo("S0710");
                message.setMensaje(SignException.getMessage("S0710"));
                message.setTrace(SignException.getStackTrace(e));
                messages.Add(message);
                return messages;
            }
            catch (DocumentException e)
            {
                MessageResponse message = new MessageResponse();
                message.setCodigo("S0711");
                message.setMensaje(SignException.getMessage("S0711"));
                message.setTrace(SignException.getStackTrace(e));
                messages.Add(message);
                return messages;
            }
            byte[] signedDocument = null;
            try
            {
                // A failure while copying the stream reuses code S0711 from the document error
                // above.
                signedDocument = os.ToArray();
            }
            catch (IOException e)
            {
                MessageResponse message = new MessageResponse();
                message.setCodigo("S0711");
                message.setMensaje(SignException.getMessage("S0711"));
                message.setTrace(SignException.getStackTrace(e));
                messages.Add(message);
                return messages;
            }

            SignParameters signParameters = new SignParameters();
            signParameters.DocumentSigned = signedDocument;

            if (isCypher)
            {
                // Set only for encrypted documents; for other files the property is left
                // untouched.
                signParameters.PdfPasswordCypher = passwordOwner;
            }

            signParameters.RevocationValidation = revocation;

            VerifySign verifier = null;

            try
            {
                // Both catch blocks build the same S0108 message with the exception text appended;
                // the specific type comes first because the general catch would otherwise take it.
                verifier = VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, signParameters);
            }
            catch (VerifyCertificatesInitException e)
            {
                MessageResponse message = new MessageResponse();
                message.setCodigo("S0108");
                message.setMensaje(SignException.getMessage("S0108") + " " + e.Message);
                message.setTrace(SignException.getStackTrace(e));
                messages.Add(message);
                return messages;
            }
            catch (Exception e)
            {
                MessageResponse message = new MessageResponse();
                message.setCodigo("S0108");
                message.setMensaje(SignException.getMessage("S0108") + " " + e.Message);
                message.setTrace(SignException.getStackTrace(e));
                messages.Add(message);
                return messages;
            }

            // The verifier's messages are copied only when it reports failure, so a successful
            // check leaves the list empty.
            ProcessResponseVerify verifyMsg = verifier.verifyDocument(true);

            if (!verifyMsg.isExito())
            {
                messages.AddRange(verifyMsg.getMessageResponse());
            }

            return messages;
        }
    }
}
