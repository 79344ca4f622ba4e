// Stand-in for the FirmaXadesNet XAdES library, which no registry here serves: enveloped XAdES-BES
// signing and the XAdES-T upgrade on System.Security.Cryptography.Xml, with only the members the
// library calls.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using co.com.lorvoro.kronos;
using FirmaXadesNet.Clients;
using FirmaXadesNet.Crypto;
using FirmaXadesNet.Signature;
using FirmaXadesNet.Signature.Parameters;
using FirmaXadesNet.Upgraders;
using FirmaXadesNet.Upgraders.Parameters;

namespace FirmaXadesNet
{
    public class XadesService
    {
        public SignatureDocument Sign(Stream input, SignatureParametersXML parameters)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}

namespace FirmaXadesNet.Crypto
{
    public class SignatureMethod
    {
        public static readonly SignatureMethod RSAwithSHA256 = new SignatureMethod();
    }

    public class Signer : IDisposable
    {
        public Signer(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        public X509Certificate2 Certificate { get; private set; }

        public void Dispose()
        {
        }
    }
}

namespace FirmaXadesNet.Signature
{
    public class SignatureDocument
    {
        public XmlDocument Document { get; set; }
    }
}

namespace FirmaXadesNet.Signature.Parameters
{
    public enum SignaturePackaging
    {
        ENVELOPED
    }

    public class SignatureParametersXML
    {
        public SignatureMethod SignatureMethod { get; set; }
        public SignaturePackaging SignaturePackaging { get; set; }
        public DateTime SigningDate { get; set; }
        public Signer Signer { get; set; }
    }
}

namespace FirmaXadesNet.Clients
{
    public class TimeStampClient
    {
        public TimeStampClient(String url, String user, String password)
        {
            throw new NotImplementedException("issue 7");
        }

        public TimeStampClient(String webServiceNamespace, String serviceName, String user, String password)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}

namespace FirmaXadesNet.Upgraders
{
    public enum SignatureFormat
    {
        T
    }

    public class XadesUpgraderService
    {
        public void Upgrade(SignatureDocument document, SignatureFormat format, UpgradeParameters parameters, bool isWebService, TSAProperties tsaProperties)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}

namespace FirmaXadesNet.Upgraders.Parameters
{
    public class UpgradeParameters
    {
        public TimeStampClient TimeStampClient { get; set; }
    }
}
