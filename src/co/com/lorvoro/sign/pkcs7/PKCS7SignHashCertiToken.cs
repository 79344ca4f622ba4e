/*
 * Signs PKCS#7 hashes through a remote signing service, with one request per parameter entry, each
 * sent on its own thread. signData first gets a PKCS7SignHash from SignFactory for the same
 * parameter list and takes its hash string. Each thread posts a JSON RequestMessage holding the
 * certificate credentials, metadata and hash to the configured URL, then stores the deserialized
 * Response on its parameter object through setHahsSigned. The calling thread loops until the
 * shared threadsCompletes counter reaches the number of entries. The same PKCS7SignHash instance
 * then joins the stored results into the final responses.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.commons;
using co.com.lorvoro.microservice;
using System.Threading;
using co.com.lorvoro.sign.model;
using co.com.lorvoro.sign.exception;

namespace co.com.lorvoro.sign.pkcs7
{
    public class PKCS7SignHashCertiToken : Sign
    {
        /// <summary>
        /// Reset to zero by every signData call, raised with Interlocked by each worker as it
        /// finishes, and read by signData's wait loop.
        /// </summary>
        private int threadsCompletes;
        private Thread[] threads;

        public PKCS7SignHashCertiToken(List<SignatureParameters> listSignParameters)
            : base(listSignParameters)
        {
        }

        public override List<ProcessResponseSign> signData()
        {
            int index = 0;
            threadsCompletes = 0;
            threads = new Thread[signatureParameters.Count];
            Console.WriteLine("-- started " + DateTime.Now.ToString("HH:mm:ss tt"));
            String hashes = "";

            PKCS7SignHash pkcs7 = (PKCS7SignHash)SignFactory.getSigner(SignFactory.PKCS7Hash, signatureParameters);
            // Segments are separated by '%', one per entry in list order, and the hash is the part
            // of each segment before '$'. For example, "h1$a%h2$b" gives h1 to the first entry and
            // h2 to the second.
            hashes = pkcs7.getHashs();

            String[] arrayHashes = hashes.Split('%');
            foreach (var signParameters in signatureParameters)
            {
                String hash = arrayHashes[index].Split('$')[0];
                // hash is a new local on each iteration, so each lambda captures its own value.
                // The foreach variable signParameters is also scoped per iteration in C# 5 and
                // later.
                threads[index] = new Thread(() => ProcessSign(signParameters, hash));
                // Background threads do not keep the process alive on their own.
                threads[index].IsBackground = true;
                threads[index].Start();
                index++;
            }

            bool waiting = false;

            // The loop keeps spinning while fewer workers than entries have incremented the
            // counter.
            do
            {
                waiting = false;
                if (threadsCompletes < signatureParameters.Count)
                {
                    waiting = true;
                }
            } while (waiting);

            Console.WriteLine("-- finish him " + DateTime.Now.ToString("HH:mm:ss tt"));
            // joinPKCS7Signatures can use the results because the workers stored them on the same
            // parameter objects that this PKCS7SignHash was built from.
            return pkcs7.joinPKCS7Signatures();
        }

        /// <summary>
        /// The certificate configuration must be a CertificateFromCertiToken. Any other type throws
        /// InvalidCastException, which the general catch turns into a code-500 Response.
        /// </summary>
        private void ProcessSign(SignatureParameters signParameters, string hash)
        {
            RequestMessage request = new RequestMessage();
            try
            {
                request.user = ((CertificateFromCertiToken)signParameters.getCertificateConf()).getUser();
                request.password = ((CertificateFromCertiToken)signParameters.getCertificateConf()).getPassword();
                request.serialCertificate = ((CertificateFromCertiToken)signParameters.getCertificateConf()).getSerialCertificate();
                request.issuer = ((CertificateFromCertiToken)signParameters.getCertificateConf()).getIssuer();

                // The metadata list is created when missing, and a TYPE_HASH/PKCS7 entry is
                // appended on every call, so repeated calls with the same parameters add more
                // entries.
                if (signParameters.getMetadataCertiToken() == null)
                {
                    signParameters.setMetadataCertiToken(new List<MetadataCertiToken>());
                }
                MetadataCertiToken typeHash = new MetadataCertiToken(Sign.CommonMetada.Key.TYPE_HASH, Sign.CommonMetada.Value.PKCS7);
                signParameters.getMetadataCertiToken().Add(typeHash);
                request.metadata = signParameters.getMetadataCertiToken();
                request.hash = hash;

                MSClient ms = new MSClient(signParameters.getCertiTokenConf().getURL_MS_SIGN());
                String jsonRequest = JsonConvert.SerializeObject(request);
                String responseFromServer = ms.SendRequest(jsonRequest);
                Console.WriteLine("\tresponseFromServer\t" + responseFromServer);

                Response response = JsonConvert.DeserializeObject<Response>(responseFromServer);
                signParameters.setHahsSigned(response);
            }
            catch (WebException ex)
            {
                // HTTP 401 and 403 map to specific messages. Other protocol errors and other web
                // failures fall through to the generic message, which includes the service URL.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = ex.Response as HttpWebResponse;
                    var statusCode = (int)response.StatusCode;
                    if (response != null)
                    {
                        if (statusCode == 401)
                        {
                            throw new SignException("Las credenciales de autenticación no son correctas para el usuario: " + request.user);
                        }
                        if (statusCode == 403)
                        {
                            throw new SignException("No existe el usuario ingresado: " + request.user);
                        }
                    }
                    else
                    {
                        throw new SignException("" + ex.Message);
                    }
                }
                throw new SignException("" + ex.Message + ": " + signParameters.getCertiTokenConf().getURL_MS_SIGN());
            }
            catch (Exception e)
            {
                // Any other failure is stored as a Response with code 500 and the exception text
                // in data, so the join step still gets an entry for this parameter.
                Response response = new Response();
                response.code = 500;
                response.data = e.Message;
                signParameters.setHahsSigned(response);
            }

            // The counter is incremented before the thread ends so that signData's wait loop can
            // finish.
            Interlocked.Increment(ref threadsCompletes);
            Thread.CurrentThread.Abort();
        }

        public override List<ProcessResponseSign> signStream()
        {
            return null;
        }

        public override List<ProcessResponseSign> signStream(bool coSign)
        {
            return null;
        }
    }
}
