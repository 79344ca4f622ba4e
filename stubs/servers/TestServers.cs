// Stand-in: test servers on 127.0.0.1 (RFC 3161 timestamp authority, RFC 6960 OCSP responder,
// CertiToken signing and certificate-list services) for the services the library talks to, which
// are not available here. Start() runs them in-process; Main runs them by hand.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509.Store;
using BcCert = Org.BouncyCastle.X509.X509Certificate;

namespace StubServers
{
    /// <summary>The test servers, all on one HttpListener at http://127.0.0.1:Port/. Dispose stops them and deletes the PKI folder.</summary>
    public partial class TestServers : IDisposable
    {
        public int Port { get; private set; }
        public TestPki Pki { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
        public string TsaUrl { get { return BaseUrl + "tsa"; } }
        public string TsaWsUrl { get { return BaseUrl + "tsa/ws"; } }
        public string TsaUser { get { return "tsauser"; } }
        public string TsaPassword { get { return "tsapass"; } }
        public string OcspUrl { get { return BaseUrl + "ocsp"; } }
        public string SignUrl { get { return BaseUrl + "certitoken/sign"; } }
        public string ListUrl { get { return BaseUrl + "certitoken/list"; } }
        public string CertiTokenUser { get { return "1001"; } }
        public string CertiTokenPassword { get { return "clave1001"; } }
        /// <summary>Serial of the user's signing certificate: hex, upper case.</summary>
        public string SignerSerial { get { return Pki.Signer.Cert.SerialNumber.ToString(16).ToUpperInvariant(); } }
        /// <summary>Issuer DN of the user's signing certificate (BouncyCastle X509Name.ToString()).</summary>
        public string SignerIssuer { get { return Pki.CaCert.SubjectDN.ToString(); } }
        /// <summary>When true the TSA answers every request with status rejection.</summary>
        public bool TsaRefuse { get; set; }

        HttpListener listener;
        long tsaSerial;

        public static TestServers Start()
        {
            var t = new TestServers();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            t.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string dir = Path.Combine(Path.GetTempPath(), "stubpki-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            t.Pki = TestPki.Generate(dir, t.OcspUrl);
            t.InitUsers();
            t.listener = new HttpListener();
            t.listener.Prefixes.Add(t.BaseUrl);
            t.listener.Start();
            var th = new Thread(t.Loop) { IsBackground = true, Name = "StubServers" };
            th.Start();
            return t;
        }

        public void Dispose()
        {
            var l = listener;
            listener = null;
            if (l == null) return;
            try { l.Stop(); l.Close(); } catch (Exception) { }
            try { Directory.Delete(Pki.Folder, true); } catch (Exception) { }
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    var l = listener;
                    if (l == null) return;
                    ctx = l.GetContext();
                }
                catch (Exception) { if (listener == null) return; continue; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
                string m = ctx.Request.HttpMethod;
                byte[] body = ReadAll(ctx.Request.InputStream);
                if (m == "POST" && (path == "/tsa" || path == "/tsa/ws")) Tsa(ctx, body);
                else if (m == "POST" && path == "/ocsp") Ocsp(ctx, body);
                else if (m == "GET" && path.StartsWith("/ocsp/"))
                    Ocsp(ctx, Convert.FromBase64String(Uri.UnescapeDataString(ctx.Request.RawUrl.Substring(6))));
                else if (m == "POST" && path == "/certitoken/sign") Sign(ctx, body);
                else if (m == "POST" && path == "/certitoken/list") List(ctx, body);
                else Send(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
            }
            catch (Exception e)
            {
                try { Send(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.ToString())); } catch (Exception) { }
            }
        }

        static byte[] ReadAll(Stream s)
        {
            var ms = new MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        }

        static void Send(HttpListenerContext ctx, int status, string type, byte[] data)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.OutputStream.Close();
        }

        // RFC 3161. The authority has a user, so it takes only requests with its Basic credentials.
        void Tsa(HttpListenerContext ctx, byte[] body)
        {
            string auth = ctx.Request.Headers["Authorization"];
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(TsaUser + ":" + TsaPassword));
            if (auth == null || auth.Trim() != expected)
            {
                ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"tsa\"");
                Send(ctx, 401, "text/plain", Encoding.UTF8.GetBytes("Unauthorized"));
                return;
            }
            TimeStampRequest req;
            try { req = new TimeStampRequest(body); }
            catch (Exception) { Send(ctx, 400, "text/plain", Encoding.UTF8.GetBytes("Bad timestamp query")); return; }
            var tsa = Pki.Tsa;
            // Whatever policy the request names is used without any check, and a fixed test policy
            // is used when it names none; RFC 3161 lets an authority refuse a policy it does not
            // support with the unacceptedPolicy failure, but this stub never does.
            var tg = new TimeStampTokenGenerator(tsa.Key, tsa.Cert, TspAlgorithms.Sha256, req.ReqPolicy ?? "1.3.6.1.4.1.99999.1");
            tg.SetCertificates(Store(tsa.Cert));
            var algs = new ArrayList { TspAlgorithms.Sha1, TspAlgorithms.Sha256, TspAlgorithms.Sha384, TspAlgorithms.Sha512 };
            var rg = new TimeStampResponseGenerator(tg, algs);
            TimeStampResponse resp = TsaRefuse
                ? rg.GenerateFailResponse(PkiStatus.Rejection, PkiFailureInfo.SystemFailure, "TSA refuses (test)")
                : rg.Generate(req, BigInteger.ValueOf(Interlocked.Increment(ref tsaSerial)), DateTime.UtcNow);
            Send(ctx, 200, "application/timestamp-reply", resp.GetEncoded());
        }

        // RFC 6960, signed by the CA itself.
        void Ocsp(HttpListenerContext ctx, byte[] body)
        {
            OcspReq req;
            try { req = new OcspReq(body); }
            catch (Exception)
            {
                Send(ctx, 200, "application/ocsp-response", new OCSPRespGenerator().Generate(OcspRespStatus.MalformedRequest, null).GetEncoded());
                return;
            }
            DateTime now = DateTime.UtcNow;
            var g = new BasicOcspRespGenerator(Pki.CaCert.GetPublicKey());
            foreach (Req r in req.GetRequestList())
            {
                CertificateID id = r.GetCertID();
                CertificateStatus st = new UnknownStatus();
                DateTime when;
                if (id.MatchesIssuer(Pki.CaCert) && Pki.Issued.ContainsKey(id.SerialNumber))
                    st = Pki.RevokedSerials.TryGetValue(id.SerialNumber, out when)
                        ? new RevokedStatus(when, CrlReason.KeyCompromise) : CertificateStatus.Good;
                g.AddResponse(id, st, now, now.AddDays(1), null);
            }
            X509Extensions ext = req.RequestExtensions;
            X509Extension nonce = ext == null ? null : ext.GetExtension(OcspObjectIdentifiers.PkixOcspNonce);
            if (nonce != null)
                g.SetResponseExtensions(new X509Extensions((IDictionary)new Hashtable { { OcspObjectIdentifiers.PkixOcspNonce, nonce } }));
            BasicOcspResp basic = g.Generate(new Asn1SignatureFactory("SHA256WithRSA", Pki.CaKey), new[] { Pki.CaCert }, now);
            Send(ctx, 200, "application/ocsp-response", new OCSPRespGenerator().Generate(OcspRespStatus.Successful, basic).GetEncoded());
        }

        static IX509Store Store(params BcCert[] certs)
        {
            return X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(certs));
        }

        public static void Main(string[] args)
        {
            using (var s = Start())
            {
                Console.WriteLine("Stub servers on " + s.BaseUrl);
                Console.WriteLine("  TSA (RFC 3161):   " + s.TsaUrl + "  (also " + s.TsaWsUrl + "; Basic " + s.TsaUser + "/" + s.TsaPassword + ")");
                Console.WriteLine("  OCSP:             " + s.OcspUrl);
                Console.WriteLine("  CertiToken sign:  " + s.SignUrl + "  (user " + s.CertiTokenUser + "/" + s.CertiTokenPassword + ")");
                Console.WriteLine("  CertiToken list:  " + s.ListUrl);
                Console.WriteLine("  Signer serial:    " + s.SignerSerial);
                Console.WriteLine("  Signer issuer:    " + s.SignerIssuer);
                Console.WriteLine("  PKI folder:       " + s.Pki.Folder + "  (PKCS#12 password " + s.Pki.Password + ")");
                Console.WriteLine("Press Enter to stop.");
                if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
