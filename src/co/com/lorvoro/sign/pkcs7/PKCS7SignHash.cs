/*
 * Produces PKCS#7/CMS signatures for a list of PKCS7Parameters in three ways. It can sign
 * in-memory bytes locally, stream a file through a key taken from a PKCS#12 store, or work in two
 * steps where SHA-1 digests are handed out and signatures made elsewhere are merged back in. For
 * the two-step path getHashs must run first: it records in each parameter the exact bytes it
 * hashed and fills in a file name. The joinPKCS7Signatures overloads then attach each returned
 * signature to those bytes. Each signer yields one ProcessResponseSign in list order, with
 * failures reported as coded messages, except that signStream stops at its first failure.
 */
using co.com.lorvoro.sign.exception;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using co.com.lorvoro.sign.pkcs7;
using co.com.lorvoro.sign;

using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using System.Security.Cryptography.Pkcs;

using co.com.lorvoro.commons;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.verify.signatures;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Utilities.IO;

using ContentInfo = System.Security.Cryptography.Pkcs.ContentInfo;


namespace co.com.lorvoro.sign.pkcs7
{
    public class PKCS7SignHash : Sign
    {
        /// <summary>
        /// validateClassAndParameters is given the PKCS7Parameters type; the unchecked casts in
        /// every method below depend on the list holding only that type.
        /// </summary>
        public PKCS7SignHash(List<SignatureParameters> signatureParameters)
            : base(signatureParameters)
        {
            validateClassAndParameters(typeof(PKCS7Parameters));
        }

        /// <summary>
        /// Builds one string covering every signer as base64 SHA-1 digest, '$', file name, '%', in
        /// list order. For a.pdf and an unnamed signer the result is
        /// "H1$a.pdf%H2$defaultName.dat%", and joinPKCS7Signatures relies on the trailing '%' when
        /// counting.
        /// </summary>
        public String getHashs()
        {
            String hashb64 = "";
            foreach (SignatureParameters signatureParametersLocal in signatureParameters)
            {
                PKCS7Parameters pkcs7ParametersLocal = ((PKCS7Parameters)signatureParametersLocal);

                HashAlgorithm sha1 = null;
                sha1 = new SHA1CryptoServiceProvider();

                byte[] bytes = pkcs7ParametersLocal.getBytesToSign();

                // bytesToSign1 keeps the bytes actually hashed, which joinPKCS7 later uses as the
                // signed content; it starts out as the raw input.
                pkcs7ParametersLocal.setBytesToSign1(bytes);

                SignParameters signParameters = new SignParameters();

                signParameters.DocumentSigned = bytes;

                signParameters.RevocationValidation = pkcs7ParametersLocal.getRevocationVerify();

                // The input is run through the attached-PKCS#7 verifier. When that returns clear
                // content, the input was already a signed container, so its inner document is
                // hashed and stored instead of the wrapper.
                VerifySign verifier = VerifySignFactory.GetVerifier(VerifySignFactory.PKCS7AttachedFile, signParameters);

                ProcessResponseVerify verifyResponse = verifier.verifyDocument(true);

                if (verifyResponse.getDocumentClear() != null)
                {
                    bytes = verifyResponse.getDocumentClear();
                    pkcs7ParametersLocal.setBytesToSign1(bytes);
                }

                if (pkcs7ParametersLocal.FileNameAndExtension != null && !(pkcs7ParametersLocal.FileNameAndExtension.Equals("")))
                {
                    hashb64 = hashb64 + Convert.ToBase64String(sha1.ComputeHash(bytes)) + "$" + pkcs7ParametersLocal.FileNameAndExtension + "%";
                }
                    
                else
                {
                    // Filling in the default name also means a later signData call on the same
                    // parameters routes to the hash-signing path.
                    pkcs7ParametersLocal.FileNameAndExtension = "defaultName.dat";
                    hashb64 = hashb64 + Convert.ToBase64String(sha1.ComputeHash(bytes)) + "$" + pkcs7ParametersLocal.FileNameAndExtension + "%";
                }
                    
            }
            return hashb64;
        }

        

        /// <summary>
        /// Recibe las firmas PKCS7 en Base64 separadas por '%', una por cada parametro
        /// del signatario y en el mismo orden de la lista.
        /// </summary>
        /// <param name="base64Signatures"></param>
        /// <returns></returns>
        public List<ProcessResponseSign> joinPKCS7Signatures(String base64Signatures)
        {
            // Splitting a '%'-terminated string leaves an empty last element, so "S1%S2%" gives
            // three parts for two signers; the count check subtracts that one.
            String[] signatures = base64Signatures.Split('%');

            // A count mismatch is the only case that throws; problems with a single signer are
            // recorded in its parameters instead.
            if ((signatures.Length - 1) != signatureParameters.Count)
            {
                throw new SignException(SignException.getMessage("S0714"));
            }

            int indexSignature = 0;

            foreach (SignatureParameters signatureParameter in signatureParameters)
            {
                PKCS7Parameters pkcs7Parameters = (PKCS7Parameters)signatureParameter;

                byte[] decodedBase64SignatureBytes = null;
                try
                {
                    decodedBase64SignatureBytes = Convert.FromBase64String(signatures[indexSignature]);
                }
                catch (FormatException e)
                {
                    // An entry that is not valid base64 gets an S0718 message and no signature.
                    // The index still advances, so later signatures stay matched to their signers.
                    MessageResponse messageResponse = new MessageResponse();
                    messageResponse.setCodigo("S0718");
                    messageResponse.setMensaje(SignException.getMessage("S0718"));
                    messageResponse.setTrace(SignException.getStackTrace(e));
                    pkcs7Parameters.Pkcs7ParametersSignature.Message = messageResponse;
                    indexSignature++;
                    continue;
                }

                pkcs7Parameters.Pkcs7ParametersSignature.Signature = decodedBase64SignatureBytes;

                indexSignature++;
            }

            return joinPKCS7();
        }

        /// <summary>
        /// Toma la firma de cada parametro del signatario desde la respuesta del servicio rest.
        /// </summary>
        /// <returns></returns>
        public List<ProcessResponseSign> joinPKCS7Signatures()
        {
            foreach (SignatureParameters signatureParameter in signatureParameters)
            {
                PKCS7Parameters pkcs7Parameters = (PKCS7Parameters)signatureParameter;

                byte[] decodedBase64SignatureBytes = null;

                // Only result code 200 is decoded. Any other code becomes the message, built from
                // the returned code, title and data, and the signature stays null so that
                // joinPKCS7 reports it.
                if (signatureParameter.getHahsSigned().code == 200)
                {

                    try
                    {
                        decodedBase64SignatureBytes = Convert.FromBase64String(signatureParameter.getHahsSigned().data);
                    }
                    catch (FormatException e)
                    {
                        MessageResponse messageResponse = new MessageResponse();
                        messageResponse.setCodigo("S0718");
                        messageResponse.setMensaje(SignException.getMessage("S0718"));
                        messageResponse.setTrace(SignException.getStackTrace(e));
                        pkcs7Parameters.Pkcs7ParametersSignature.Message = messageResponse;
                        // continue skips the assignment below, leaving Signature null for
                        // joinPKCS7 to report.
                        continue;
                    }
 
                }else
                {
                    MessageResponse messageResponse = new MessageResponse();
                    messageResponse.setCodigo(signatureParameter.getHahsSigned().code.ToString());
                    messageResponse.setMensaje(signatureParameter.getHahsSigned().title+" "+ signatureParameter.getHahsSigned().data);
                    pkcs7Parameters.Pkcs7ParametersSignature.Message = messageResponse;
                }

                pkcs7Parameters.Pkcs7ParametersSignature.Signature = decodedBase64SignatureBytes;

            }

            return joinPKCS7();
        }

        /// <summary>
        /// Turns each signer's detached signature into an attached CMS container over the bytes
        /// recorded by getHashs, adding the existing signers when the original input was itself
        /// signed data.
        /// </summary>
        private List<ProcessResponseSign> joinPKCS7()
        {
            List<ProcessResponseSign> processResponseSigns = new List<ProcessResponseSign>();
            ProcessResponseSign processResponseSign;

            foreach (SignatureParameters signatureParameter in signatureParameters)
            {
                try
                {
                    processResponseSign = new ProcessResponseSign();
                    PKCS7Parameters pkcs7Parameters = (PKCS7Parameters)signatureParameter;

                    // A missing signature yields S0721 followed by the reason stored earlier by
                    // the join methods.
                    if (pkcs7Parameters.Pkcs7ParametersSignature.Signature == null)
                    {
                        MessageResponse messageResponse = new MessageResponse();
                        processResponseSign.setExito(false);
                        messageResponse.setCodigo("S0721");
                        messageResponse.setMensaje(SignException.getMessage("S0721")+" "+ pkcs7Parameters.Pkcs7ParametersSignature.Message.getMensaje());
                        messageResponse.setTrace(pkcs7Parameters.Pkcs7ParametersSignature.Message.getTrace());
                        processResponseSign.addMessage(messageResponse);
                        processResponseSigns.Add(processResponseSign);
                        continue;
                    }
                    CmsProcessable processable = new CmsProcessableByteArray(pkcs7Parameters.getBytesToSign1());

                    CmsSignedDataGenerator gen = new CmsSignedDataGenerator();

                    // The received signature is read as detached data over bytesToSign1, so it
                    // must have been made over the digest that getHashs computed from those same
                    // bytes.
                    CmsSignedData receivedSignedData = new CmsSignedData(processable, pkcs7Parameters.Pkcs7ParametersSignature.Signature);

                    // Certificates, attribute certificates and signer infos are copied unchanged
                    // into a fresh generator; no new signature is computed here.
                    gen.AddCertificates(receivedSignedData.GetCertificates("Collection"));

                    gen.AddAttributeCertificates(receivedSignedData.GetAttributeCertificates("Collection"));

                    gen.AddSigners(receivedSignedData.GetSignerInfos());

                    CmsProcessable _signedContent = null;

                    Boolean alreadySigned = false;

                    CmsSignedData signedData = null;

                    try
                    {

                        // If the original input parses as signed data, its certificates and
                        // signers join the output, making a co-signed container. Any parse failure
                        // just means plain content and is ignored.
                        signedData = new CmsSignedData(pkcs7Parameters.getBytesToSign());
                        gen.AddCertificates(signedData.GetCertificates("Collection"));
                        gen.AddAttributeCertificates(signedData.GetAttributeCertificates("Collection"));
                        gen.AddSigners(signedData.GetSignerInfos());
                        alreadySigned = true;
                    }
                    catch (Exception)
                    {

                    }


                    if (alreadySigned)
                    {
                        // When co-signing, the original encapsulated content is reused so that all
                        // signers cover the same data.
                        _signedContent = signedData.SignedContent;
                    }
                    else
                    {
                        _signedContent = processable;
                    }


                    CmsSignedData output = null;

                    // true encapsulates the content, so the result carries the document as well as
                    // the signatures.
                    output = gen.Generate(_signedContent, true);

                    byte[] encoded = null;

                    try
                    {
                        encoded = output.GetEncoded();
                    }
                    catch (IOException e)
                    {
                        processResponseSign = ProcessResponseSign.getBadProcessResponse("S0305", e);
                        processResponseSigns.Add(processResponseSign);
                        continue;
                    }

                    processResponseSigns.Add(new ProcessResponseSign(encoded));

                }
                catch (Exception e)
                {
                    // Any other failure for this signer is printed and reported as S0721, and the
                    // loop moves on to the next signer.
                    Console.WriteLine(e.ToString());
                    processResponseSigns.Add(ProcessResponseSign.getBadProcessResponse("S0721", e));
                }

            }
            return processResponseSigns;
        }

        /// <summary>
        /// Chooses per signer by file name: a non-empty name means bytesToSign holds a digest to
        /// sign, otherwise the bytes are the content itself.
        /// </summary>
        public override List<ProcessResponseSign> signData()
        {
            List<ProcessResponseSign> processResponseSigns = new List<ProcessResponseSign>();

            foreach (SignatureParameters signatureParameter in signatureParameters)
            {

                PKCS7Parameters pkcs7Parameters = (PKCS7Parameters)signatureParameter;
                
                if( pkcs7Parameters.FileNameAndExtension != null && !(pkcs7Parameters.FileNameAndExtension.Equals("")))
                {
                    processResponseSigns.Add(signDataPkcs7Hash(pkcs7Parameters));
                }
                else
                {
                    processResponseSigns.Add(signDataPDF(pkcs7Parameters));
                }
                   
            }

            return processResponseSigns;
        }

        /// <summary>
        /// Signs a precomputed digest without the content: the digest goes into the message-digest
        /// signed attribute, and the generator is given no data.
        /// </summary>
        private ProcessResponseSign signDataPkcs7Hash(PKCS7Parameters pkcs7Parameters)
        {
            ProcessResponseSign processResponseSign;

            ArrayList collect = new ArrayList();

            // Used as the digest itself; it has to be a SHA-1 value to match the DigestSha1
            // algorithm declared for the signer below.
            byte[] messageDigest = pkcs7Parameters.getBytesToSign();

            try
            {
                ArrayList chain = new ArrayList();
                //Adicionamos y construimos la cadena de confianza

                if(pkcs7Parameters.getCertificateConf().MapCA == null)
                {
                    // Without MapCA the chain comes from chainCA; otherwise it comes from
                    // chainCAHash using that map.
                    chain = pkcs7Parameters.getCertificateConf().chainCA();
                }else
                {
                    chain = pkcs7Parameters.getCertificateConf().chainCAHash(pkcs7Parameters.getCertificateConf().MapCA);
                }
                
                //If no chain information then build one from explicitly passed certificate
                if (chain.Count == 0)
                {
                    chain.Add(pkcs7Parameters.getCertificateConf().certificateX509);
                }

                Org.BouncyCastle.X509.X509Certificate[] bcChain = new Org.BouncyCastle.X509.X509Certificate[chain.Count];

                for (int j = 0; j < chain.Count; j++)
                {
                    // Entries that convert to null are left out of the certificate store.
                    bcChain[j] = DotNetUtilities.FromX509Certificate((System.Security.Cryptography.X509Certificates.X509Certificate)chain[j]);
                    if (bcChain[j] == null)
                    {
                        continue;
                    }
                    {
                        collect.Add(bcChain[j]);
                    }
                }

                X509CollectionStoreParameters X509CollectionStoreParameters = new X509CollectionStoreParameters(collect);

                IX509Store x509Store = X509StoreFactory.Create("CERTIFICATE/COLLECTION",X509CollectionStoreParameters);

                CmsSignedDataGenerator signedDataGenerator = new CmsSignedDataGenerator();

                Org.BouncyCastle.Asn1.Cms.Attribute attrMessageDigest = new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(messageDigest)));


                Org.BouncyCastle.Asn1.Cms.Attribute attrContentType = new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.ContentType, new DerSet(CmsObjectIdentifiers.Data));
                Org.BouncyCastle.Asn1.Cms.Attribute attrSigningTime = new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.SigningTime, new DerSet(new Org.BouncyCastle.Asn1.Cms.Time(DateTime.UtcNow)));

                ///1.2.840.113556.3.7 or 1.3.6.1.4.1.311.88.2.1 ADFS
                DerObjectIdentifier documentNameOid = new DerObjectIdentifier("1.3.6.1.4.1.311.88.2.1");
                // The file name is stored as UTF-16 bytes in the document-name attribute.
                DerSet documentNameSet = new DerSet(new DerOctetString(System.Text.Encoding.Unicode.GetBytes(pkcs7Parameters.FileNameAndExtension)));
                Org.BouncyCastle.Asn1.Cms.Attribute attrDocumentName = new Org.BouncyCastle.Asn1.Cms.Attribute(documentNameOid, documentNameSet);


                Asn1EncodableVector signedAttributes = new Asn1EncodableVector();
                signedAttributes.Add(attrMessageDigest);
                signedAttributes.Add(attrSigningTime);
                signedAttributes.Add(attrContentType);
                signedAttributes.Add(attrDocumentName);

                signedDataGenerator.AddCertificates(x509Store);

                Org.BouncyCastle.Asn1.Cms.AttributeTable attributeTable = new Org.BouncyCastle.Asn1.Cms.AttributeTable(signedAttributes);

                // The supplied table, holding the digest, signing time, content type and name,
                // becomes the signer's signed attributes.
                CmsAttributeTableGenerator tableGenerator = new DefaultSignedAttributeTableGenerator(attributeTable);

                // The private key and certificate come from the certificate configuration; the
                // store added above supplies the chain certificates in the output.
                signedDataGenerator.AddSigner(DotNetUtilities.GetKeyPair(pkcs7Parameters.getCertificateConf().PrivateKey).Private, DotNetUtilities.FromX509Certificate(pkcs7Parameters.getCertificateConf().certificateX509),
                                            CmsSignedDataGenerator.DigestSha1, tableGenerator, null);

                // With no content passed and false for encapsulation, the result is a detached
                // signature whose only link to the document is the digest attribute.
                CmsSignedData signedData = signedDataGenerator.Generate(CmsSignedDataGenerator.Data, null, false);

                processResponseSign = new ProcessResponseSign(signedData.GetEncoded());
            }
            catch (Exception e)
            {
                // Any failure is printed and returned as S0300, for this signer only.
                Console.WriteLine(e.ToString());
                return ProcessResponseSign.getBadProcessResponse("S0300", e);
            }

            return processResponseSign;
        }

        /// <summary>
        /// Signs full content with the platform SignedCms, adding a signer to existing CMS data
        /// when the input already is one.
        /// </summary>
        private ProcessResponseSign signDataPDF(PKCS7Parameters pkcs7Parameters)
        {
            ArrayList collect = new ArrayList();

            byte[] encodedMessage = null;

            try
            {

                CmsSigner signer = new CmsSigner(pkcs7Parameters.certificateConf.certificateX509);
                SignedCms signedCms = null;
                try
                {

                    signedCms = new SignedCms();
                    // If the bytes decode as an existing CMS message and attached signing is
                    // requested, the new signer is added to that message, producing a co-signature
                    // over its content.
                    signedCms.Decode(pkcs7Parameters.bytesToSign);

                    // In detached mode the decoded message is discarded, and a detached CMS is
                    // built with the raw bytes as content.
                    if (!(pkcs7Parameters.Attached))
                    {
                        ContentInfo content = new ContentInfo(pkcs7Parameters.bytesToSign);
                        signedCms = new SignedCms(content, !(pkcs7Parameters.Attached));
                    }

                }
                catch (Exception ex)
                {
                    // Bytes that are not CMS become new content, attached or detached according to
                    // the flag; only this path adds the document-name attribute.
                    ContentInfo content = new ContentInfo(pkcs7Parameters.bytesToSign);
                    signedCms = new SignedCms(content, !(pkcs7Parameters.Attached));
                    if (pkcs7Parameters.FileNameAndExtension != null && !(pkcs7Parameters.FileNameAndExtension.Equals("")))
                        signer.SignedAttributes.Add(new Pkcs9DocumentName(pkcs7Parameters.FileNameAndExtension));
                }

                signer.SignedAttributes.Add(new Pkcs9SigningTime());

                // WholeChain asks the platform to include the signer's certificate chain in the
                // output.
                signer.IncludeOption = X509IncludeOption.WholeChain;

                // The second argument false lets the platform show a prompt if the private key
                // needs one.
                signedCms.ComputeSignature(signer, false);

                encodedMessage = signedCms.Encode();

            }
            catch (FileNotFoundException e)
            {
                // Each exception type maps to a fixed code, and the more specific types come
                // before Exception so that it does not take them.
                return ProcessResponseSign.getBadProcessResponse("S0100", e);

            }
            catch (CryptographicException e)
            {
                return ProcessResponseSign.getBadProcessResponse("S0207", e);
            }
            catch (ArgumentNullException e)
            {
                return ProcessResponseSign.getBadProcessResponse("511", e);
            }
            catch (InvalidOperationException e)
            {
                return ProcessResponseSign.getBadProcessResponse("S0209", e);
            }
            catch (Exception e)
            {
                return ProcessResponseSign.getBadProcessResponse("S0300", e);
            }

            return new ProcessResponseSign(encodedMessage);
        }

        public override List<ProcessResponseSign> signStream()
        {
            return signStream(false);
        }

        /// <summary>
        /// Signs each signer's input file directly into its output file with a key from a PKCS#12
        /// file, so the content is never held whole in memory; a success carries no bytes.
        /// </summary>
        public override List<ProcessResponseSign> signStream(Boolean coSign)
        {
            List<ProcessResponseSign> processResponseSigns = new List<ProcessResponseSign>();

            foreach (SignatureParameters signatureParameter in signatureParameters)
            {
                PKCS7Parameters pkcs7Parameters = (PKCS7Parameters)signatureParameter;

                FileStream inFile = pkcs7Parameters.getFileStreamToSign();

                FileStream outFile = pkcs7Parameters.getFileStreamSigned();

                Stream os = null;

                try
                {

                    BufferedStream bufferedIn = new BufferedStream(inFile);

                    String certificatePath = pkcs7Parameters.getCertificateConf().pathP12;

                    String password = pkcs7Parameters.getCertificateConf().passwordP12;

                    Pkcs12Store pkcs12Store;

                    using (FileStream p12Stream = new FileStream(certificatePath, FileMode.Open))
                    {
                        // The store is read fully while the file is open, so the using block can
                        // close the file straight away.
                        pkcs12Store = new Pkcs12Store(p12Stream, password.ToCharArray());
                    }

                    String alias = null;

                    if (alias == null)
                    {
                        // Walks the aliases until one holds a private key; the enumerator's
                        // current alias then supplies both the certificate and the key.
                        IEnumerator enumerator = pkcs12Store.Aliases.GetEnumerator();
                        // The first alias that holds a key; a certificate-only entry has none.
                        while (enumerator.MoveNext() && !pkcs12Store.IsKeyEntry((string)enumerator.Current))
                        {
                        }

                        alias = (string)enumerator.Current;
                    }

                    X509CertificateEntry cert = pkcs12Store.GetCertificate(alias);

                    AsymmetricKeyEntry key = pkcs12Store.GetKey(alias);

                    CmsSignedDataStreamGenerator signedDataStreamGenerator = new CmsSignedDataStreamGenerator();

                    // This path uses SHA-256, unlike the SHA-1 hash path, and adds only the signer
                    // certificate rather than a chain.
                    signedDataStreamGenerator.AddSigner(key.Key, cert.Certificate, CmsSignedDataStreamGenerator.DigestSha256);

                    ArrayList collList = new ArrayList();

                    collList.Add(cert.Certificate);

                    X509CollectionStoreParameters parameters = new X509CollectionStoreParameters(collList);

                    IX509Store certs = X509StoreFactory.Create("CERTIFICATE/COLLECTION", parameters);

                    signedDataStreamGenerator.AddCertificates(certs);



                    CmsProcessable cmsProcessable = new CmsProcessableInputStream(bufferedIn);

                    // true encapsulates the content: everything piped into os is hashed and
                    // written to outFile, and closing os writes the signature.
                    os = signedDataStreamGenerator.Open(outFile, true);

                    Org.BouncyCastle.Utilities.IO.Streams.PipeAll(bufferedIn, os);

                    // os must close first so the CMS structure is finished before the underlying
                    // file is closed.
                    os.Close();

                    bufferedIn.Close();

                    outFile.Close();

                }
                catch (FileNotFoundException e)
                {

                    // The first failure ends the whole call, returning results for earlier signers
                    // plus this error; later signers are not processed.
                    processResponseSigns.Add(ProcessResponseSign.getBadProcessResponse("S0100", e));
                    return processResponseSigns;

                }
                catch (CryptographicException e)
                {

                    processResponseSigns.Add(ProcessResponseSign.getBadProcessResponse("S0207", e));
                    return processResponseSigns;
                }
                catch (ArgumentNullException e)
                {

                    processResponseSigns.Add(ProcessResponseSign.getBadProcessResponse("511", e));
                    return processResponseSigns;
                }
                catch (InvalidOperationException e)
                {

                    processResponseSigns.Add(ProcessResponseSign.getBadProcessResponse("S0209", e));
                    return processResponseSigns;
                }
                catch (Exception e)
                {

                    processResponseSigns.Add(ProcessResponseSign.getBadProcessResponse("S0300", e));
                    return processResponseSigns;
                }
                finally
                {
                    // Closed on every path; on success they are already closed above.
                    inFile?.Close();
                    outFile?.Close();
                }

                if (pkcs7Parameters.isVerifyDocument())
                {

                    // The output is reopened by name because the original stream has been closed
                    // in finally.
                    FileStream outFileOpen = new FileStream(outFile.Name, FileMode.Open);

                    // Verification gets the original to-sign bytes and the attached flag; any
                    // returned message marks this signer as failed, carrying those messages.
                    List<MessageResponse> validations = PKCS7SignVerify.verifyPKCS7(outFileOpen, pkcs7Parameters.getBytesToSign(), pkcs7Parameters.getRevocationVerify(), pkcs7Parameters.Attached);

                    if (validations.Count != 0)
                    {

                        //Mensajes culminada la validación
                        ProcessResponseSign processResponseSign = new ProcessResponseSign();
                        processResponseSign.setExito(false);
                        foreach (MessageResponse message in validations)
                        {
                            processResponseSign.getMessageResponse().AddLast(message);
                        }
                        processResponseSigns.Add(processResponseSign);
                        continue;

                    }

                }

                // A success carries no bytes because the signature was written to the output file.
                processResponseSigns.Add(new ProcessResponseSign((Byte[])null));

            }

            return processResponseSigns;
        }
    }

}
