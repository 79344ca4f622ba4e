/*
 * Produces signed PDFs in two phases around an external signature. getHashs opens each document,
 * sets up the signature appearance and signature dictionary, reserves room for the signature with
 * PreClose, keeps the appearance and stamper on the document's PdfParametersSignature, and returns
 * the SHA-1 of each signed byte range as base64 followed by '%'. The signatures then come from
 * signData, which signs each hash through a PKCS7 signer, or from the two joinPDFSignatures
 * overloads, which read them from a string or from each parameter's stored service reply. joinPDF
 * finally verifies, timestamps and LTV-validates as configured, closes the reserved gap with the
 * signature and returns one response per document, so getHashs must run first on the same
 * parameter objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.commons;
using iTextSharpCert.text;
using iTextSharpCert.text.pdf;
using System.Collections;
using co.com.lorvoro.sign.pkcs7;
using iTextSharpCert.text.pdf.security;
using co.com.lorvoro.kronos;
using co.com.lorvoro.kronos.response;
using co.com.lorvoro.sign.interoperabilidad;

namespace co.com.lorvoro.sign.pdf
{
    [Serializable]
    public class PdfSign : Sign
    {
        /// <summary>
        /// Attribute type under which joinPDF attaches the timestamp token as an unsigned attribute
        /// of each signer.
        /// </summary>
        private const String ID_TIME_STAMP_TOKEN = "1.2.840.113549.1.9.16.2.14";
       //personalizacion de evento de firma
        private MySignatureEvent sigEvent;
        /// <summary>
        /// Passes typeof(PdfParameters) to validateClassAndParameters; every method below casts
        /// each entry to PdfParameters.
        /// </summary>
        public PdfSign(List<SignatureParameters> signatureParameters)
            : base(signatureParameters)
        {
            validateClassAndParameters(typeof(PdfParameters));
        }


        /// <summary>
        /// Same as above, also keeping the listener that signData hands to the PKCS7 signer.
        /// </summary>
        public PdfSign(List<SignatureParameters> signatureParameters, SignProcessListener SignProcessListener) : base(signatureParameters) 
        {
            this.SignProcessListener = SignProcessListener;
            validateClassAndParameters(typeof(PdfParameters));
        }

        /// <summary>
        /// Asigna el evento que se requiere para personalizar las diferentes etapas de
		  /// la firma y de la validacion LTV.
        /// </summary>
        public virtual MySignatureEvent SigEvent
        {
            get { return sigEvent; }
            set { this.sigEvent = value; }
        }
         /// <summary>
        /// Metodo que permite obtener el hash en base 64 del documento que se requiere firmar.
        /// </summary>
        /// <returns>string con concatenacion de hash en base 64 </returns>
        public string getHashs()
        {
            // Accumulates one base64 hash plus '%' per document in list order, e.g. two documents
            // give "h1%h2%".
            String hashs = "";
            // Bytes reserved for the encoded signature; joinPDF pads to the same 20002 bytes, so
            // the two values must stay equal.
            int estimatedSize = 20002;
            foreach (SignatureParameters signParameters in signatureParameters)
            {
                PdfParameters pdfParameters = (PdfParameters)signParameters;
                // This stream is not closed here: the stamper and appearance stored below still
                // write into it when joinPDF closes the signature.
                Stream fout = new MemoryStream();
                PdfReader reader = null;
                PdfStamper stp = null;
                try
                {
                    // An encrypted source PDF is opened with PasswordPDF as its password.
                    if (pdfParameters.CypherPDF)
                    {
                        ASCIIEncoding encoding = new ASCIIEncoding();
                        reader = new PdfReader(pdfParameters.getBytesToSign(), encoding.GetBytes(pdfParameters.PasswordPDF));
                    }
                    else
                    {
                        reader = new PdfReader(pdfParameters.getBytesToSign());
                    }
                    // The last argument selects append mode: documents that will be encrypted are
                    // rewritten instead of appended, and a rewrite would invalidate earlier
                    // signatures, which is why the next check rejects them.
                    stp = PdfStamper.CreateSignature(reader, fout, '\0', null, !pdfParameters.Encryption);
                    AcroFields af = stp.AcroFields;
                    // Existing signature fields combined with Encryption are rejected with S0718
                    // before anything is written.
                    if (af.GetSignatureNames().Count != 0 && pdfParameters.Encryption)
                    {
                        throw new SignException(SignException.getMessage("S0718"));
                    }
                    if (pdfParameters.Encryption)
                    {
                        ASCIIEncoding encoding = new ASCIIEncoding();
                        // UserPassword serves as both user and owner password, with 128-bit
                        // standard encryption and the given Permissions.
                        stp.SetEncryption(encoding.GetBytes(pdfParameters.UserPassword), encoding.GetBytes(pdfParameters.UserPassword), pdfParameters.Permissions, PdfWriter.STANDARD_ENCRYPTION_128);
                    }
                }
                catch (DocumentException e)
                {
                    throw new SignException(SignException.getMessage("S0701"));
                }
                catch (IOException e)
                {
                    throw new SignException(SignException.getMessage("S0700"));
                }
                PdfSignatureAppearance sap = stp.SignatureAppearance;
                sap.SignDate = DateTime.Now;
                sap.Reason = pdfParameters.SignReason;
                sap.Location = pdfParameters.SignLocation;
                sap.SignatureEvent = this.sigEvent;
                // Exactly one image setting in a pdfByParts document places the signature in that
                // setting's named field with its image, text, layer and rendering options.
                if (pdfParameters.getImageSettingList()!=null  && pdfParameters.getImageSettingList().Count==1 && pdfParameters.isPdfByParts())
                {
                    sap.SetVisibleSignature(pdfParameters.getImageSettingList().First.Value.SignFielName);
                    sap.SignatureGraphic = pdfParameters.getImageSettingList().First.Value.Image;

                    sap.Layer2Text = pdfParameters.getImageSettingList().First.Value.ContentSignature;

                    sap.Acro6Layers = pdfParameters.getImageSettingList().First.Value.ImageValidation;

                    sap.SignatureRenderingMode = pdfParameters.getImageSettingList().First.Value.RenderingSignature;
                }
                // Visible signatures hand the whole image setting list to the appearance.
                if (pdfParameters.SignVisible)
                {
                    sap.ImageSettings = pdfParameters.getImageSettingList();
                }
                // With the ADBE_PKCS7_SHA1 subfilter the PKCS#7 signs the SHA-1 digest of the byte
                // range, which is the digest computed at the end of this loop.
                PdfSignature pdfSignature = new PdfSignature(PdfName.ADOBE_PPKMS,  PdfName.ADBE_PKCS7_SHA1);
                pdfSignature.Date = new PdfDate(sap.SignDate);
                if (sap.Reason != null)
                {
                    pdfSignature.Reason = sap.Reason;
                }
                if (sap.Location != null)
                {
                    pdfSignature.Location = sap.Location;
                }


                // Custom entries share one dictionary: BiometricData1, BiometricData2, and so on,
                // then Metadata1, Metadata2, and so on; the counter restarts for the second loop
                // but the prefixes keep keys apart. Both lists must be non-null for the foreach
                // loops.
                PdfDictionary biometricMetadataDict = new PdfDictionary();
                int biometricMetadataNumber = 1;

                foreach (var bmt in pdfParameters.getBiometricData())
                {
                    biometricMetadataDict.Put(new PdfName("BiometricData" + biometricMetadataNumber), new PdfString(bmt));
                    biometricMetadataNumber++;
                }

                biometricMetadataNumber = 1;
                foreach (var mtd in pdfParameters.getMetadata())
                {
                    biometricMetadataDict.Put(new PdfName("Metadata" + biometricMetadataNumber), new PdfString(mtd));
                    biometricMetadataNumber++;
                }
                // The dictionary is attached under its custom name only when it holds at least one
                // entry.
                if (biometricMetadataDict.Keys.Count > 0)
                    pdfSignature.Put(new PdfName("ElectronicSignatureLorvoro"), biometricMetadataDict);

                sap.CryptoDictionary = pdfSignature;

                Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
                // Hex writing doubles each byte and adds the two string delimiters: 20002 * 2 + 2
                // = 40006 characters reserved for CONTENTS.
                exc[PdfName.CONTENTS] = estimatedSize * 2 + 2;
                try
                {
                    // PreClose lays out the document with the CONTENTS gap left open; the range
                    // stream read below covers everything except that gap.
                    sap.PreClose(exc);
                }
                catch (IOException e)
                {
                    throw new SignException(SignException.getMessage("S0702"));
                }
                catch (DocumentException e)
                {
                    throw new SignException(SignException.getMessage("S0703") + " " + e.Message);
                }
                // Kept for joinPDF, which fills the gap through sap.Close; these must be set
                // before any join method runs.
                pdfParameters.PdfParametersSignature.Sap = sap;
                pdfParameters.PdfParametersSignature.Stp = stp;

                // Digests the byte range in 8192-byte chunks; the empty final block completes the
                // hash so sha.Hash can be read.
                HashAlgorithm sha = new SHA1CryptoServiceProvider();
                Stream data = sap.GetRangeStream();
                int szRead = 0;
                byte[] buff = new byte[8192];
                while ((szRead = data.Read(buff, 0, 8192)) > 0)
                {
                    sha.TransformBlock(buff, 0, szRead, buff, 0);
                }
                sha.TransformFinalBlock(buff, 0, 0);
                // Appends the 20-byte SHA-1 as base64 plus the '%' separator that callers split
                // on.
                hashs = hashs + Convert.ToBase64String(sha.Hash) + "%";
            }

            return hashs;
        }


        /// <summary>
        /// Metodo que permite estampar el timestamp en el pdf resultante de la llamada a la firma
		  /// de forma separada
        /// </summary>
        /// <returns></returns>
        public List<ProcessResponseSign> stampData()
        {
            List<ProcessResponseSign> responses = new List<ProcessResponseSign>();
            // A single cache is shared by reference across all documents of this call.
            ResponseOcspCache responseOcspCache = new ResponseOcspCache();
            foreach (SignatureParameters signParameters in signatureParameters)
            {
                PdfParameters pdfParameters = (PdfParameters)signParameters;
                Stream fout = new MemoryStream();
                PdfReader reader = null;
                PdfStamper stp = null;
                reader = new PdfReader(pdfParameters.getBytesToSign());
                stp = PdfStamper.CreateSignature(reader, fout, '\0', null, !pdfParameters.Encryption);
                AcroFields af = stp.AcroFields;
                PdfSignatureAppearance sap = stp.SignatureAppearance;
                // Runs LtvVerify.ltv on the document's bytesToSign with its LTV TSA and revocation
                // settings, no password and a final true flag, adding one response per document.
                responses.Add(LtvVerify.ltv(pdfParameters.Id, pdfParameters.bytesToSign, pdfParameters.getLtvTsaCertificates(), pdfParameters.getLtvTsaProperties(), pdfParameters.getLtvRevocationVerify(), ref responseOcspCache, null, true));
            }
            return responses;
        }




        /// <summary>
        /// Metodo que permite una vez obtenido las firmas en base 64 unr el resultado en 
		  /// el pdf final
        /// </summary>
        /// <param name="base64Signatures">firmas obtenidas por el metodo getHashs</param>
        /// <returns>Respuesta con el pdf final</returns>
        public List<ProcessResponseSign> joinPDFSignatures(String base64Signatures)
        {
            // The string must hold one base64 signature per document, each followed by '%', so N
            // documents split into N+1 parts; any other count raises S0714.
            String[] signatures = base64Signatures.Split('%');
            if (signatures.Length - 1 != signatureParameters.Count)
            {
                throw new SignException(SignException.getMessage("S0714"));
            }
            int contSignature = 0;
            foreach (SignatureParameters signParameters in signatureParameters)
            {
                PdfParameters pdfParameters = (PdfParameters)signParameters;
                byte[] signature = null;
                try
                {
                    // Signatures are matched to documents by position.
                    signature = Convert.FromBase64String(signatures[contSignature]);
                }
                catch (FormatException e)
                {
                    // Undecodable base64 stores S0718 on the document, leaves its Signature unset
                    // and still advances the position so the remaining signatures stay aligned.
                    MessageResponse messageResponse = new MessageResponse();
                    messageResponse.setCodigo("S0718");
                    messageResponse.setMensaje(SignException.getMessage("S0718"));
                    messageResponse.setTrace(SignException.getStackTrace(e));
                    pdfParameters.PdfParametersSignature.Message = messageResponse;
                    contSignature++;
                    continue;
                }
                pdfParameters.PdfParametersSignature.Signature = signature;
                contSignature++;
            }
            return joinPDF();
        }


        /// <summary>
        /// Metodo que permite una vez obtenido las firmas en base 64 unr el resultado en 
		  /// el pdf final
        /// </summary>
        /// <returns>Respuesta con el pdf final</returns>
        public List<ProcessResponseSign> joinPDFSignatures()
        {
            // Reads the Response each parameter holds through getHahsSigned: code 200 means data
            // is the base64 signature, any other code becomes an error message built from the
            // code, title and data.
            foreach (SignatureParameters signParameters in signatureParameters)
            {
                PdfParameters pdfParameters = (PdfParameters)signParameters;
                byte[] signature = null;
                if (signParameters.getHahsSigned().code == 200)
                {
                    try
                    {
                        signature = Convert.FromBase64String(signParameters.getHahsSigned().data);
                    }
                    catch (FormatException e)
                    {
                        // Bad base64 in a 200 reply stores S0718 and skips the assignment below.
                        MessageResponse messageResponse = new MessageResponse();
                        messageResponse.setCodigo("S0718");
                        messageResponse.setMensaje(SignException.getMessage("S0718"));
                        messageResponse.setTrace(SignException.getStackTrace(e));
                        pdfParameters.PdfParametersSignature.Message = messageResponse;
                        continue;
                    }
                }
                else
                {
                    MessageResponse messageResponse = new MessageResponse();
                    messageResponse.setCodigo((signParameters.getHahsSigned().code).ToString());
                    messageResponse.setMensaje(signParameters.getHahsSigned().title + " " + signParameters.getHahsSigned().data);
                    pdfParameters.PdfParametersSignature.Message = messageResponse;
                }
                // For non-200 replies this sets Signature to null, which joinPDF reports as S0720
                // with the stored message.
                pdfParameters.PdfParametersSignature.Signature = signature;
            }
            return joinPDF();
        }



        /// <summary>
        /// Finishes each document from its stored Sap, Signature and Message, adding exactly one
        /// response per document in list order; a failure at any step adds an error response and
        /// moves on to the next document.
        /// </summary>
        private List<ProcessResponseSign> joinPDF()
        {
            List<ProcessResponseSign> responses = new List<ProcessResponseSign>();
            // Must equal the size reserved in getHashs; a signature longer than 20002 bytes makes
            // the Array.Copy below throw.
            int estimatedSize = 20002;
            // Shared across all documents of this call and passed by reference to every
            // LtvVerify.ltv call.
            ResponseOcspCache responseOcspCache = new ResponseOcspCache();
            foreach (SignatureParameters signParameters in signatureParameters)
            {
                PdfParameters pdfParameters = (PdfParameters)signParameters;
                // A null signature means an earlier step stored a Message explaining why; its text
                // and trace are reported under S0720.
                if (pdfParameters.PdfParametersSignature.Signature == null)
                {
                    ProcessResponseSign processResponse = new ProcessResponseSign();
                    MessageResponse messageResponse = new MessageResponse();
                    processResponse.setExito(false);
                    messageResponse.setCodigo("S0720");
                    messageResponse.setMensaje(SignException.getMessage("S0720") + " " + pdfParameters.PdfParametersSignature.Message.getMensaje());
                    messageResponse.setTrace(pdfParameters.PdfParametersSignature.Message.getTrace());
                    processResponse.addMessage(messageResponse);
                    responses.Add(processResponse);
                    continue;
                }
                if (pdfParameters.isVerifyDocument())
                {
                    ProcessResponseSign processResponse = new ProcessResponseSign();
                    // verifyPDF gets the signature, appearance, revocation settings and the
                    // password that opens the document (PasswordPDF for an encrypted source,
                    // otherwise UserPassword); any returned message fails the document.
                    List<MessageResponse> messageResponses = PdfSignVerify.verifyPDF(pdfParameters.PdfParametersSignature.Signature, pdfParameters.PdfParametersSignature.Sap, pdfParameters.getRevocationVerify(),  pdfParameters.CypherPDF || pdfParameters.Encryption, pdfParameters.CypherPDF? pdfParameters.PasswordPDF: pdfParameters.UserPassword);
                    if (messageResponses.Count != 0)
                    {
                        processResponse.setExito(false);
                        processResponse.Id = pdfParameters.Id;
                        foreach (MessageResponse verifyMessage in messageResponses)
                        {
                            processResponse.getMessageResponse().AddLast(verifyMessage);
                        }
                        responses.Add(processResponse);
                        continue;
                    }
                }
                // A document with both a signature and a stored message falls to the else branch
                // and is reported with that message.
                if (pdfParameters.PdfParametersSignature.Message == null)
                {
                    PdfSignatureAppearance sap = pdfParameters.PdfParametersSignature.Sap;
                    PdfDictionary dic = new PdfDictionary();
                    // Zero-filled buffer of the reserved size; the signature is copied to its
                    // start and the rest stays as zero padding inside CONTENTS.
                    byte[] paddedSig = new byte[estimatedSize];
                    // Timestamping rebuilds the CMS: each signer's signature value is sent to the
                    // TSA and the returned token is added as an unsigned attribute.
                    if (pdfParameters.Timestamp)
                    {
                        CmsSignedData signedData=null;
                        try
                        {
                             signedData = new CmsSignedData(pdfParameters.PdfParametersSignature.Signature);
                        }
                        catch (CmsException e)
                        {
                            responses.Add(ProcessResponseSign.getBadProcessResponse("S0706", e));
                            continue;
                        }
                        ArrayList newSigners = new ArrayList();
                        bool hasError = false;
                        foreach (SignerInformation signerInfo in signedData.GetSignerInfos().GetSigners())
                        {
                            byte[] hashSign = signerInfo.GetSignature();
                            ResponseTimeStamp responseTimeStamp = null;
                            try
                            {

                                // The bytes stamped are the signer's signature value, not the
                                // document digest.
                                pdfParameters.TsaProperties.setBytesToStamp(hashSign, false);
                                TimeStampObject timeStampObject = new TimeStampObject(pdfParameters.TsaProperties);
                                responseTimeStamp = timeStampObject.stampObject();
                                // Notifies the listener after each successful stamp.
                                TimestampFinished(signParameters);
                            }
                            catch (co.com.lorvoro.kronos.exception.KronosException e)
                            {
                                ProcessResponseSign processResponse = new ProcessResponseSign();
                                processResponse.Id = pdfParameters.Id;
                                MessageResponse messageResponse = new MessageResponse();
                                processResponse.setExito(false);
                                messageResponse.setCodigo("S0707");
                                messageResponse.setMensaje(SignException.getMessage("S0707") + " " + e.Message);
                                messageResponse.setTrace(SignException.getStackTrace(e));
                                processResponse.addMessage(messageResponse);
                                responses.Add(processResponse);
                                hasError = true;
                                // A TSA failure ends this document's signer loop; hasError then
                                // skips the document so only one response is added for it.
                                break;
                            }
                          
                            // The timestamp token is parsed into an ASN.1 object so it can become
                            // an attribute value.
                            byte[] token = responseTimeStamp.getResponseTSR().TSRStampToken;

                            Asn1Object tstObject = null;
                            try
                            {
                                tstObject = new Asn1InputStream(token).ReadObject();
                            }
                            catch (System.IO.IOException e)
                            {
                                responses.Add(ProcessResponseSign.getBadProcessResponse("S0708", e));
                                hasError = true;
                                break;
                            }

                           Hashtable unsignedAttributes = new Hashtable();
                            DerSet tstAttributeValues = new DerSet(tstObject);
                            Org.BouncyCastle.Asn1.Cms.Attribute attr = new Org.BouncyCastle.Asn1.Cms.Attribute(new DerObjectIdentifier(ID_TIME_STAMP_TOKEN), tstAttributeValues);
                            unsignedAttributes.Add(ID_TIME_STAMP_TOKEN, attr);
                            
                            AttributeTable tableAttribute = new AttributeTable(unsignedAttributes);
                            // ReplaceUnsignedAttributes swaps in the whole table, so the new
                            // signer carries only the timestamp attribute as unsigned data.
                            newSigners.Add(SignerInformation.ReplaceUnsignedAttributes(signerInfo, tableAttribute));
                        }
                        if(hasError)
                        {
                            continue;
                        }
                        SignerInformationStore signerStore = new SignerInformationStore(newSigners);
                        // Keeps the original content and certificates and replaces only the signer
                        // infos.
                        CmsSignedData newSignature = CmsSignedData.ReplaceSigners(signedData, signerStore);
                        try
                        {
                            Array.Copy(newSignature.GetEncoded(), 0, paddedSig, 0, newSignature.GetEncoded().Length);
                        }
                        catch (IOException e)
                        {
                            responses.Add(ProcessResponseSign.getBadProcessResponse("S0709", e));
                            continue;
                        }
                    }
                    else
                    {
                        Array.Copy(pdfParameters.PdfParametersSignature.Signature, 0, paddedSig, 0, pdfParameters.PdfParametersSignature.Signature.Length);
                    }
                    // The padded signature goes in as a hex string, matching the 40006 characters
                    // reserved by PreClose; sap.Close then completes the PDF.
                    dic.Put(PdfName.CONTENTS, new PdfString(paddedSig).SetHexWriting(true));
                    try
                    {
                        sap.Close(dic);
                    }
                    catch (IOException e)
                    {
                        responses.Add(ProcessResponseSign.getBadProcessResponse("S0710", e));
                        continue;
                    }
                    catch (DocumentException e)
                    {
                        responses.Add(ProcessResponseSign.getBadProcessResponse("S0710", e));
                        continue;
                    }

                    byte[] result=null;
                    try
                    {

                        // After Close, Originalout holds the finished PDF; it is rewound, read
                        // whole into result and closed.
                        result = new byte[sap.Originalout.Length];
                        sap.Originalout.Seek(0, SeekOrigin.Begin);
                        sap.Originalout.Read(result, 0, result.Length);
                        sap.Originalout.Close();
                    }
                    catch (IOException e)
                    {
                        responses.Add(ProcessResponseSign.getBadProcessResponse("S0711", e));
                        continue;
                    }
                    //validacion ltv
                    if (pdfParameters.isLtvValidation())
                    {
                        // LTV validation gets the password that opens the signed result:
                        // UserPassword when this run encrypted it, PasswordPDF when the source was
                        // encrypted, otherwise null; its response is used in place of the plain
                        // success response.
                        if (pdfParameters.Encryption)
                        {
                            responses.Add(LtvVerify.ltv(pdfParameters.Id, result, pdfParameters.getLtvTsaCertificates(), pdfParameters.getLtvTsaProperties(), pdfParameters.getLtvRevocationVerify(), ref responseOcspCache, pdfParameters.UserPassword));
                        }
                        else
                        {
                            responses.Add(LtvVerify.ltv(pdfParameters.Id, result, pdfParameters.getLtvTsaCertificates(), pdfParameters.getLtvTsaProperties(), pdfParameters.getLtvRevocationVerify(), ref responseOcspCache, pdfParameters.CypherPDF ? pdfParameters.PasswordPDF : null));
                        }
                    }
                    else
                    {
                        // Without LTV the signed PDF bytes are returned directly as a successful
                        // response.
                        ProcessResponseSign processResponse = new ProcessResponseSign();
                        processResponse.Id = pdfParameters.Id;
                        processResponse.setExito(true);
                        processResponse.setResultado(result);
                        responses.Add(processResponse);
                    }
                }
                else
                {
                    ProcessResponseSign processResponse = new ProcessResponseSign();
                    processResponse.Id = pdfParameters.Id;
                    processResponse.setExito(false);
                    processResponse.addMessage(pdfParameters.PdfParametersSignature.Message);
                    responses.Add(processResponse);
                }
            }

            return responses;
        }



        /// <summary>
        /// Metodo que permite sellar todo los documentos que se ingresan por medio del metodo actSignParameter( listSignParameters);
        /// </summary>
        /// <returns> retorna la respuesta de la firma</returns>
        public override List<ProcessResponseSign> signData()
        {
            // Signs each hash in turn through a PKCS7 signer with the document's certificate and
            // revocation settings; failures are stored as the document's Message and reported by
            // joinPDF.
            String[] hashs = this.getHashs().Split('%');
            // Same count rule as joinPDFSignatures: N hashes plus a trailing empty entry.
            if (hashs.Length - 1 != signatureParameters.Count)
            {
                throw new SignException(SignException.getMessage("S0714"));
            }
            for (int i = 0; i < signatureParameters.Count; i++)
            {
                MessageResponse messageResponse = new MessageResponse();
                PdfParameters pdfParameters = (PdfParameters)signatureParameters[i];
                byte[] hash = null;
                try
                {
                    hash = Convert.FromBase64String(hashs[i]);
                }
                catch (IOException e)
                {
                    messageResponse.setCodigo("S0712");
                    messageResponse.setMensaje(SignException.getMessage("S0712"));
                    messageResponse.setTrace(SignException.getStackTrace(e));
                    pdfParameters.PdfParametersSignature.Message = messageResponse;
                    continue;
                }
                PKCS7Parameters pkcs7Parameters = new PKCS7Parameters(hash, pdfParameters.getRevocationVerify(), pdfParameters.getCertificateConf(), null, true);
                // The PKCS7 signer only signs the digest; document verification, when requested,
                // happens in joinPDF on the finished PDF.
                pkcs7Parameters.setVerifyDocument(false);
                List<SignatureParameters> paramsSigns = new List<SignatureParameters>();
                paramsSigns.Add(pkcs7Parameters);
                Sign sign = null;
                try
                {
                    // A failure to create the signer is stored as S0713 with the exception message
                    // instead of stopping the batch.
                    sign = SignFactory.getSigner(SignFactory.PKCS7, paramsSigns, SignProcessListener);
                }
                catch (Exception e)
                {
                    messageResponse.setCodigo("S0713");
                    messageResponse.setMensaje(SignException.getMessage("S0713") + " " + e.Message);
                    messageResponse.setTrace(SignException.getStackTrace(e));
                    pdfParameters.PdfParametersSignature.Message = messageResponse;
                    continue;
                }
                List<ProcessResponseSign> response = sign.signData();
                // Only the first response is read because the list passed holds a single
                // parameter; on success SignFinished is raised for this document.
                if (response[0].isExito())
                {
                    pdfParameters.PdfParametersSignature.Signature = response[0].getResultado();
                    SignFinished(signatureParameters[i]);
                }
                else
                {
                    // Keeps the first error message, which joinPDF reports under S0720 since
                    // Signature stays null.
                    pdfParameters.PdfParametersSignature.Message = response[0].getMessageResponse().First.Value;
                }
            }
            return joinPDF();
        }
        /// <summary>
        /// No soportado para PDF.
        /// </summary>
        /// <returns>null</returns>
        public override List<ProcessResponseSign> signStream()
        {
            return null;
        }

        /// <summary>
        /// No soportado para PDF.
        /// </summary>
		  /// <param name="coSign"></param>
        /// <returns>null</returns>
        public override List<ProcessResponseSign> signStream(bool coSign)
        {
            return null;
        }

    }
}
