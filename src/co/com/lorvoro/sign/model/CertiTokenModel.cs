using System;
using System.Collections.Generic;

namespace co.com.lorvoro.sign.model
{
    /// <summary>
    /// One key and value of metadata sent with a CertiToken signing request.
    /// </summary>
    [Serializable]
    public class MetadataCertiToken
    {
        public String key { get; set; }
        public String value { get; set; }

        public MetadataCertiToken(String key, String value)
        {
            this.key = key;
            this.value = value;
        }
    }

    /// <summary>
    /// JSON request to the CertiToken signing service: the user's credentials, the certificate
    /// that signs, the metadata and the Base64 hash to sign.
    /// </summary>
    [Serializable]
    public class RequestMessage
    {
        public String user { get; set; }
        public String password { get; set; }
        public String serialCertificate { get; set; }
        public String issuer { get; set; }
        public List<MetadataCertiToken> metadata { get; set; }
        public String hash { get; set; }
    }

    /// <summary>
    /// JSON answer of the CertiToken signing service: code 200 with the Base64 signature in data,
    /// or an error code with its title and detail.
    /// </summary>
    [Serializable]
    public class Response
    {
        public int code { get; set; }
        public String data { get; set; }
        public String title { get; set; }
    }
}
