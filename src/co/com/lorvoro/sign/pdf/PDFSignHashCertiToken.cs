/*
 * Signs a batch of PDF documents by sending each document's hash to a remote signing service in
 * parallel and then embedding the returned signatures. signData asks a PdfSign built from the same
 * parameter list for one base64 hash per document, starts one background thread per document
 * running ProcessSign, and waits until the shared completion counter reaches the number of
 * documents. ProcessSign stores each service reply on its SignatureParameters through
 * setHahsSigned, and joinPDFSignatures then turns those replies into finished PDFs or per-document
 * errors. The stream-signing entry points are not supported and return null.
 */
using co.com.lorvoro.commons;
using co.com.lorvoro.microservice;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.sign.model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace co.com.lorvoro.sign.pdf
{
    [Serializable]
    public class PDFSignHashCertiToken : Sign
    {
        /// <summary>
        /// Number of ProcessSign runs that reached their end; worker threads raise it with
        /// Interlocked.Increment, signData reads it with Volatile.Read, and it is reset to zero at
        /// the start of each signData call.
        /// </summary>
        private int threadsCompletes = 0;
        /// <summary>
        /// One worker per document, indexed in the order of signatureParameters.
        /// </summary>
        private Thread[] threads;

        /// <summary>
        /// Constructor que permite asignar la lista de firmas
        /// </summary>
        /// <param name="listSignParameters">Lista de firmas a procesar</param>
        public PDFSignHashCertiToken(List<SignatureParameters> listSignParameters) : base(listSignParameters) { }

        /// <summary>
        /// Metodo que permite sellar todo los documentos que se ingresan por medio del metodo actSignParameter( listSignParameters);
        /// </summary>
        /// <returns> retorna la respuesta de la firma</returns>
        public override List<ProcessResponseSign> signData()
        {
            int i = 0;
            threadsCompletes = 0;
            threads = new Thread[signatureParameters.Count];
            Console.WriteLine("-- started " + DateTime.Now.ToString("HH:mm:ss tt"));
            // getHashs, called next, prepares each document and leaves its signature appearance on
            // the parameters, so joinPDFSignatures is called on this same signer afterwards.
            PdfSign sign = (PdfSign)SignFactory.getSigner(SignFactory.PDF, signatureParameters);
            // getHashs ends every hash with '%', so N documents split into N+1 entries with the
            // last one empty; entries 0 to N-1 line up with signatureParameters.
            String[] hashes = sign.getHashs().Split('%');
            foreach (SignatureParameters signParameters in signatureParameters)
            {
                // Per-iteration copy of the counter: the lambda runs later on another thread, and
                // capturing i itself could let the first document read a later value such as 2.
                var index = i;
                threads[i] = new Thread(() => ProcessSign(signParameters, hashes[index]));
                // Background threads do not keep the process alive if it ends while they are still
                // waiting on the service.
                threads[i].IsBackground = true;
                threads[i].Start();
                i++;
            }
            bool working = false;
            // Spins until every worker has counted itself; the stored replies are only read after
            // this loop, by joinPDFSignatures.
            do
            {
                working = false;
                if (Volatile.Read(ref threadsCompletes) < signatureParameters.Count)
                {
                    working = true;
                }
            } while (working);
            Console.WriteLine("-- finish him " + DateTime.Now.ToString("HH:mm:ss tt"));
            return sign.joinPDFSignatures();
        }

        /// <summary>
        /// Runs on a worker thread for one document: fills a request with the user, password,
        /// certificate serial and issuer, the document metadata and the hash, posts it as JSON to
        /// the configured signing URL and stores the deserialized Response on the parameters.
        /// </summary>
        private void ProcessSign(SignatureParameters signParameters, string hash)
        {
            RequestMessage request = new RequestMessage();
            try
            {
                // The certificate configuration must be a CertificateFromCertiToken; any other
                // type fails the cast and ends in the general catch as a code 500 response.
                request.user = ((CertificateFromCertiToken)signParameters.getCertificateConf()).getUser();
                request.password = ((CertificateFromCertiToken)signParameters.getCertificateConf()).getPassword();
                request.serialCertificate = ((CertificateFromCertiToken)signParameters.getCertificateConf()).getSerialCertificate();
                request.issuer = ((CertificateFromCertiToken)signParameters.getCertificateConf()).getIssuer();
                if (signParameters.getMetadataCertiToken() == null)
                {
                    signParameters.setMetadataCertiToken(new List<MetadataCertiToken>());
                }
                // Marks the hash as a PDF hash; the entry is appended on every call, so signing
                // the same parameters twice sends it twice.
                MetadataCertiToken metadataHash = new MetadataCertiToken(CommonMetada.Key.TYPE_HASH, CommonMetada.Value.PDF);
                signParameters.getMetadataCertiToken().Add(metadataHash);
                request.metadata = signParameters.getMetadataCertiToken();
                request.hash = hash;
                MSClient mSClient = new MSClient(signParameters.getCertiTokenConf().getURL_MS_SIGN());
                String jsonRequest = JsonConvert.SerializeObject(request);
                String responseFromServer = mSClient.SendRequest(jsonRequest);
                Console.WriteLine("\tresponseFromServer\t" + responseFromServer);
                Response response = JsonConvert.DeserializeObject<Response>(responseFromServer);
                signParameters.setHahsSigned(response);
            }
            catch (WebException e)
            {
                // HTTP 401 and 403 replies become a SignException with a credentials or
                // unknown-user message; other web failures end in a SignException that carries the
                // service URL.
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = e.Response as HttpWebResponse;
                    int StatusCode = (int)response.StatusCode; 
                    if (response != null)
                    {
                        if (StatusCode == 401)
                        {
                            throw new SignException("Las credenciales de autenticación no son correctas para el usuario: " + request.user);
                        }
                        if (StatusCode == 403)
                        {
                            throw new SignException("No existe el usuario ingresado: " + request.user);
                        }
                    }
                    else
                    {
                        throw new SignException(e.Message);
                    }
                }
                throw new SignException(e.Message + ": " + signParameters.getCertiTokenConf().getURL_MS_SIGN());
            }
            catch (Exception e)  
            {
                // Any other failure is stored as a code 500 Response holding the exception
                // message, which joinPDFSignatures reports as this document's error instead of a
                // signature.
                Response response = new Response();
                response.code = 500;
                response.data = e.Message;
                signParameters.setHahsSigned(response); 
            }
            // Signals signData's wait loop that this document now has a stored reply.
            Interlocked.Increment(ref threadsCompletes);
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
