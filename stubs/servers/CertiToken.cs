// Stand-in: test CertiToken services (remote hash and XML signing, certificate list) for the services
// the library talks to, which are not available here. Users and certificates come from TestPki.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using System.IO;
using System.Net;
using System.Security.Cryptography.Xml;
using System.Xml;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using BcAttribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using CmsAttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;
using CmsAttributes = Org.BouncyCastle.Asn1.Cms.CmsAttributes;

namespace StubServers
{
    public partial class TestServers
    {
        class User
        {
            public string Password;
            public List<IssuedCert> Certs = new List<IssuedCert>();
        }

        readonly Dictionary<string, User> users = new Dictionary<string, User>();

        void InitUsers()
        {
            users["1001"] = new User { Password = "clave1001", Certs = { Pki.Signer } };
            users["1002"] = new User { Password = "clave1002", Certs = { Pki.Revoked } };
        }

        static void Json(HttpListenerContext ctx, int status, JObject o)
        {
            Send(ctx, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(o.ToString(Newtonsoft.Json.Formatting.None)));
        }

        static JObject Reply(int code, string title, string data)
        {
            return new JObject { { "code", code }, { "title", title }, { "data", data } };
        }

        static string Str(JToken o, string name)
        {
            var jo = o as JObject;
            JToken t = jo == null ? null : jo.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return t == null || t.Type == JTokenType.Null ? null : t.ToString();
        }

        // Returns the user when the credentials are right; otherwise answers 403 or 401.
        User Login(HttpListenerContext ctx, string name, string password, bool hashed)
        {
            User u;
            if (name == null || !users.TryGetValue(name, out u))
            {
                Json(ctx, 403, Reply(403, "Usuario no existe", name));
                return null;
            }
            string expected = u.Password;
            if (hashed)
                using (var sha = SHA256.Create())
                    expected = "{x-sha256}" + Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(u.Password)));
            if (password != expected)
            {
                Json(ctx, 401, Reply(401, "Credenciales incorrectas", name));
                return null;
            }
            return u;
        }

        static string NormSerial(string s)
        {
            return (s ?? "").Replace(" ", "").Replace(":", "").TrimStart('0').ToUpperInvariant();
        }

        static bool SameDn(string dn, X509Name name)
        {
            if (string.IsNullOrEmpty(dn)) return true;
            try { if (new X509Name(dn).Equivalent(name, false)) return true; } catch (Exception) { }
            return string.Equals(dn.Trim(), name.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        void Sign(HttpListenerContext ctx, byte[] body)
        {
            JObject req = JObject.Parse(Encoding.UTF8.GetString(body));
            User u = Login(ctx, Str(req, "user"), Str(req, "password"), false);
            if (u == null) return;
            string serial = NormSerial(Str(req, "serialCertificate")), issuer = Str(req, "issuer");
            IssuedCert c = u.Certs.Find(x => NormSerial(x.Cert.SerialNumber.ToString(16)) == serial && SameDn(issuer, x.Cert.IssuerDN));
            if (c == null)
            {
                Json(ctx, 200, Reply(404, "Certificado no encontrado", "Serial " + Str(req, "serialCertificate") + ", emisor " + issuer));
                return;
            }
            string type = null;
            var refUris = new List<string>();
            var meta = req.GetValue("metadata", StringComparison.OrdinalIgnoreCase) as JArray;
            if (meta != null)
                foreach (JToken m in meta)
                {
                    if (string.Equals(Str(m, "key"), "typeHash", StringComparison.OrdinalIgnoreCase)) type = Str(m, "value");
                    if (string.Equals(Str(m, "key"), "RefURI", StringComparison.OrdinalIgnoreCase)) refUris.Add(Str(m, "value") ?? "");
                }
            if (type != "pdf" && type != "pkcs7" && type != "xml")
            {
                Json(ctx, 200, Reply(400, "Tipo de hash no soportado", "typeHash: " + (type ?? "(ninguno)")));
                return;
            }
            byte[] hash;
            try { hash = Convert.FromBase64String(Str(req, "hash") ?? ""); }
            catch (FormatException) { hash = null; }
            if (hash == null || hash.Length == 0)
            {
                Json(ctx, 200, Reply(400, "Hash no valido", "hash"));
                return;
            }
            byte[] signed;
            try { signed = type == "xml" ? SignXml(c, hash, refUris) : SignHash(c, hash); }
            catch (XmlException e)
            {
                Json(ctx, 200, Reply(400, "XML no valido", e.Message));
                return;
            }
            Json(ctx, 200, Reply(200, "OK", Convert.ToBase64String(signed)));
        }

        /// <summary>Enveloped XML-DSig with the user's key: one reference per RefURI ("" is the whole document), certificate in KeyInfo.</summary>
        static byte[] SignXml(IssuedCert c, byte[] xml, List<string> refUris)
        {
            var doc = new XmlDocument();
            doc.Load(new MemoryStream(xml));
            RSA key = RSA.Create();
            key.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)c.Key));
            var signedXml = new SignedXml(doc) { SigningKey = key };
            foreach (string uri in refUris)
            {
                var reference = new Reference(uri == "" ? "" : "#" + uri);
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
            }
            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(DotNetUtilities.ToX509Certificate(c.Cert)));
            signedXml.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
            return Encoding.UTF8.GetBytes(doc.OuterXml);
        }

        /// <summary>Detached CMS (SHA1withRSA) whose messageDigest attribute is the given hash; chain included.</summary>
        public byte[] SignHash(IssuedCert c, byte[] hash)
        {
            var attrs = new Hashtable();
            attrs[CmsAttributes.MessageDigest] = new BcAttribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(hash)));
            var gen = new CmsSignedDataGenerator();
            gen.AddSigner(c.Key, c.Cert, CmsSignedGenerator.DigestSha1,
                new DefaultSignedAttributeTableGenerator(new CmsAttributeTable((IDictionary)attrs)), null);
            gen.AddCertificates(Store(c.Cert, Pki.CaCert));
            return gen.Generate(CmsSignedGenerator.Data, null, false).ContentInfo.GetEncoded(Asn1Encodable.Der);
        }

        void List(HttpListenerContext ctx, byte[] body)
        {
            JObject req = JObject.Parse(Encoding.UTF8.GetString(body));
            string nuip = Str(req, "nuip");
            User u = Login(ctx, nuip, Str(req, "password"), true);
            if (u == null) return;
            var list = new JArray();
            foreach (IssuedCert c in u.Certs)
            {
                X509Name s = c.Cert.SubjectDN;
                list.Add(new JObject {
                    { "cn", Rdn(s, X509Name.CN) }, { "o", Rdn(s, X509Name.O) }, { "ou", Rdn(s, X509Name.OU) },
                    { "serial", c.Cert.SerialNumber.ToString(16).ToUpperInvariant() },
                    { "serialNumber", Rdn(s, X509Name.SerialNumber) },
                    { "issuer", c.Cert.IssuerDN.ToString() },
                    { "validity", new JObject {
                        { "NotBefore", c.Cert.NotBefore.ToString("yyyy-MM-dd HH:mm:ss") },
                        { "NotAfter", c.Cert.NotAfter.ToString("yyyy-MM-dd HH:mm:ss") } } } });
            }
            Json(ctx, 200, new JObject { { "code", 200 }, { "nuip", nuip }, { "certificates", list } });
        }

        static string Rdn(X509Name n, DerObjectIdentifier oid)
        {
            IList v = n.GetValueList(oid);
            return v.Count > 0 ? (string)v[0] : null;
        }
    }
}
