// Stand-in for the maker's timestamp client ("kronos", co.com.lorvoro.kronos), which is not
// available: an RFC 3161 client over HTTP built on BouncyCastle, with only the members the library
// calls. The request carries the digest, the policy OID and a nonce and goes by HTTP POST as
// application/timestamp-query; the answer is checked (status, nonce, digest, policy) before it is
// returned, and every failure is a KronosException.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using co.com.lorvoro.kronos.authentications;
using co.com.lorvoro.kronos.exception;
using co.com.lorvoro.kronos.response;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;

namespace co.com.lorvoro.kronos
{
    /// <summary>
    /// Where and how to ask for a timestamp, and what to stamp. The hash algorithm is a name that
    /// BouncyCastle's DigestUtilities knows ("SHA-256", "SHA256", "SHA-1", ...).
    /// </summary>
    public class TSAProperties
    {
        public TSAProperties(String url, String policyOid, String hashAlgorithm, TSAAuthentication authentication)
        {
            Url = url;
            PolicyOid = policyOid;
            TSAAlgorithm = hashAlgorithm;
            Authentication = authentication;
        }

        public String Url { get; set; }
        public String PolicyOid { get; set; }
        public String TSAAlgorithm { get; set; }
        public TSAAuthentication Authentication { get; set; }

        /// <summary>The digest that the next request stamps, set by setBytesToStamp.</summary>
        internal byte[] DigestToStamp { get; private set; }

        /// <summary>
        /// Sets what the next request stamps. With isHash true the bytes are already a digest made
        /// with TSAAlgorithm; otherwise they are hashed here with TSAAlgorithm.
        /// </summary>
        public void setBytesToStamp(byte[] bytesToStamp, bool isHash)
        {
            if (bytesToStamp == null)
            {
                throw new ArgumentNullException("bytesToStamp");
            }
            if (isHash)
            {
                DigestToStamp = (byte[])bytesToStamp.Clone();
            }
            else
            {
                IDigest digest = TimeStampObject.Digest(TSAAlgorithm);
                digest.BlockUpdate(bytesToStamp, 0, bytesToStamp.Length);
                byte[] hash = new byte[digest.GetDigestSize()];
                digest.DoFinal(hash, 0);
                DigestToStamp = hash;
            }
        }
    }

    /// <summary>One timestamp request to the authority named in the TSAProperties.</summary>
    public class TimeStampObject
    {
        /// <summary>Time allowed for the authority to answer, in milliseconds.</summary>
        private const int TimeoutMillis = 60000;

        private static readonly SecureRandom Random = new SecureRandom();

        private readonly TSAProperties tsaProperties;

        public TimeStampObject(TSAProperties tsaProperties)
        {
            if (tsaProperties == null)
            {
                throw new ArgumentNullException("tsaProperties");
            }
            this.tsaProperties = tsaProperties;
        }

        internal static IDigest Digest(String algorithm)
        {
            if (String.IsNullOrEmpty(algorithm))
            {
                throw new KronosException("No se indicó el algoritmo de hash del sello de tiempo.");
            }
            try
            {
                return DigestUtilities.GetDigest(algorithm);
            }
            catch (SecurityUtilityException e)
            {
                throw new KronosException("Algoritmo de hash no soportado para el sello de tiempo: " + algorithm + " (" + e.Message + ")");
            }
        }

        /// <summary>
        /// Asks the authority for a token over the digest set with setBytesToStamp, and returns it
        /// once the answer has been checked against the request.
        /// </summary>
        public ResponseTimeStamp stampObject()
        {
            if (String.IsNullOrEmpty(tsaProperties.Url))
            {
                throw new KronosException("No se indicó la URL de la autoridad de sello de tiempo.");
            }
            byte[] digest = tsaProperties.DigestToStamp;
            if (digest == null)
            {
                throw new KronosException("No se indicaron los datos a sellar (setBytesToStamp).");
            }
            int digestSize = Digest(tsaProperties.TSAAlgorithm).GetDigestSize();
            if (digest.Length != digestSize)
            {
                throw new KronosException("El resumen a sellar mide " + digest.Length + " bytes y el algoritmo "
                    + tsaProperties.TSAAlgorithm + " da " + digestSize + ".");
            }
            String digestOid = DigestUtilities.GetObjectIdentifier(tsaProperties.TSAAlgorithm).Id;

            TimeStampRequestGenerator generator = new TimeStampRequestGenerator();
            generator.SetCertReq(true);
            if (!String.IsNullOrEmpty(tsaProperties.PolicyOid))
            {
                generator.SetReqPolicy(tsaProperties.PolicyOid);
            }
            BigInteger nonce = new BigInteger(64, Random);
            TimeStampRequest request = generator.Generate(digestOid, digest, nonce);

            byte[] answer = Post(request.GetEncoded());

            TimeStampResponse response;
            try
            {
                response = new TimeStampResponse(answer);
            }
            catch (Exception e)
            {
                throw new KronosException("La respuesta de la autoridad de sello de tiempo no es una respuesta RFC 3161: " + e.Message);
            }

            int status = response.Status;
            if (status != (int)PkiStatus.Granted && status != (int)PkiStatus.GrantedWithMods)
            {
                throw new KronosException("La autoridad de sello de tiempo rechazó la solicitud (estado " + status + "): "
                    + response.GetStatusString());
            }
            try
            {
                // Checks the status again, the nonce, the message imprint, the policy and that the
                // token names its signing certificate as the request asked.
                response.Validate(request);
            }
            catch (TspException e)
            {
                throw new KronosException("La respuesta de la autoridad de sello de tiempo no corresponde a la solicitud: " + e.Message);
            }
            TimeStampToken token = response.TimeStampToken;
            if (token == null)
            {
                throw new KronosException("La autoridad de sello de tiempo no devolvió un sello.");
            }
            return new ResponseTimeStamp(token.GetEncoded());
        }

        private byte[] Post(byte[] query)
        {
            HttpWebRequest http;
            try
            {
                http = (HttpWebRequest)WebRequest.Create(tsaProperties.Url);
            }
            catch (Exception e)
            {
                throw new KronosException("URL de la autoridad de sello de tiempo no válida: " + tsaProperties.Url + " (" + e.Message + ")");
            }
            http.Method = "POST";
            http.ContentType = "application/timestamp-query";
            http.Accept = "application/timestamp-reply";
            http.Timeout = TimeoutMillis;
            http.ReadWriteTimeout = TimeoutMillis;
            http.AllowAutoRedirect = false;
            Authenticate(http);
            http.ContentLength = query.Length;
            try
            {
                using (Stream body = http.GetRequestStream())
                {
                    body.Write(query, 0, query.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
                using (Stream input = response.GetResponseStream())
                {
                    MemoryStream data = new MemoryStream();
                    input.CopyTo(data);
                    return data.ToArray();
                }
            }
            catch (WebException e)
            {
                HttpWebResponse failed = e.Response as HttpWebResponse;
                if (failed != null)
                {
                    int code = (int)failed.StatusCode;
                    String description = failed.StatusDescription;
                    failed.Close();
                    throw new KronosException("La autoridad de sello de tiempo respondió HTTP " + code + " " + description + ".");
                }
                throw new KronosException("No se pudo contactar la autoridad de sello de tiempo " + tsaProperties.Url + ": " + e.Message);
            }
            catch (IOException e)
            {
                throw new KronosException("Error de comunicación con la autoridad de sello de tiempo " + tsaProperties.Url + ": " + e.Message);
            }
        }

        private void Authenticate(HttpWebRequest http)
        {
            TSAAuthentication authentication = tsaProperties.Authentication;
            TSAUserPassAuthentication userPass = authentication as TSAUserPassAuthentication;
            TSAWSTAuthentication webService = authentication as TSAWSTAuthentication;
            TSACertAuthentication certificate = authentication as TSACertAuthentication;
            if (userPass != null)
            {
                Basic(http, userPass.Username, userPass.Password);
            }
            else if (webService != null)
            {
                // The web-service kind posts to the same URL with its own user and password.
                Basic(http, webService.Username, webService.Password);
            }
            else if (certificate != null)
            {
                // A client certificate for an https authority (TLS client authentication).
                http.ClientCertificates.Add(certificate.Certificate);
            }
        }

        private static void Basic(HttpWebRequest http, String user, String password)
        {
            if (String.IsNullOrEmpty(user))
            {
                return;
            }
            String credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + (password ?? "")));
            http.Headers[HttpRequestHeader.Authorization] = "Basic " + credentials;
        }
    }
}

namespace co.com.lorvoro.kronos.response
{
    /// <summary>The authority's checked answer.</summary>
    public class ResponseTimeStamp
    {
        private readonly ResponseTSR responseTSR;

        internal ResponseTimeStamp(byte[] token)
        {
            responseTSR = new ResponseTSR { TSRStampToken = token };
        }

        public ResponseTSR getResponseTSR()
        {
            return responseTSR;
        }
    }

    public class ResponseTSR
    {
        /// <summary>The timestamp token (a CMS SignedData), DER encoded.</summary>
        public byte[] TSRStampToken { get; set; }
    }
}

namespace co.com.lorvoro.kronos.exception
{
    public class KronosException : Exception
    {
        public KronosException(String message) : base(message)
        {
        }
    }
}

namespace co.com.lorvoro.kronos.authentications
{
    /// <summary>How the client proves itself to the authority; null means no authentication.</summary>
    public abstract class TSAAuthentication
    {
    }

    /// <summary>HTTP Basic credentials.</summary>
    public class TSAUserPassAuthentication : TSAAuthentication
    {
        public TSAUserPassAuthentication(String username, String password)
        {
            Username = username;
            Password = password;
        }

        public String Username { get; set; }
        public String Password { get; set; }
    }

    /// <summary>A client certificate (with its key) presented to an https authority.</summary>
    public class TSACertAuthentication : TSAAuthentication
    {
        public TSACertAuthentication(byte[] pkcs12, String password) : this(pkcs12, password, null)
        {
        }

        /// <summary>The third argument is one that callers pass as null; it is not used.</summary>
        public TSACertAuthentication(byte[] pkcs12, String password, Object unused)
        {
            if (pkcs12 == null)
            {
                throw new ArgumentNullException("pkcs12");
            }
            Certificate = new X509Certificate2(pkcs12, password, X509KeyStorageFlags.Exportable);
        }

        public TSACertAuthentication(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            Certificate = certificate;
        }

        internal X509Certificate2 Certificate { get; private set; }
    }

    /// <summary>
    /// The web-service kind: its request goes to the same URL, with its user and password as HTTP
    /// Basic credentials; the namespace and service name are kept for the callers.
    /// </summary>
    public class TSAWSTAuthentication : TSAAuthentication
    {
        public String WebServiceNamespace { get; set; }
        public String WSDLNameService { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
    }
}
