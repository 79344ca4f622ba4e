// Stand-in for the maker's timestamp client ("kronos"), which is not available: an RFC 3161
// client over HTTP built on BouncyCastle, with only the members the library calls.
using System;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.kronos.authentications;
using co.com.lorvoro.kronos.response;

namespace co.com.lorvoro.kronos
{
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

        public void setBytesToStamp(byte[] bytesToStamp, bool isHash)
        {
            throw new NotImplementedException("issue 4");
        }
    }

    public class TimeStampObject
    {
        public TimeStampObject(TSAProperties tsaProperties)
        {
            throw new NotImplementedException("issue 4");
        }

        public ResponseTimeStamp stampObject()
        {
            throw new NotImplementedException("issue 4");
        }
    }
}

namespace co.com.lorvoro.kronos.response
{
    public class ResponseTimeStamp
    {
        public ResponseTSR getResponseTSR()
        {
            throw new NotImplementedException("issue 4");
        }
    }

    public class ResponseTSR
    {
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
    public abstract class TSAAuthentication
    {
    }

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

    public class TSACertAuthentication : TSAAuthentication
    {
        public TSACertAuthentication(byte[] pkcs12, String password) : this(pkcs12, password, null)
        {
        }

        public TSACertAuthentication(byte[] pkcs12, String password, Object unused)
        {
            throw new NotImplementedException("issue 4");
        }

        public TSACertAuthentication(X509Certificate2 certificate)
        {
            throw new NotImplementedException("issue 4");
        }
    }

    public class TSAWSTAuthentication : TSAAuthentication
    {
        public String WebServiceNamespace { get; set; }
        public String WSDLNameService { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
    }
}
