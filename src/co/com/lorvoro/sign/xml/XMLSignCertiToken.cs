using co.com.lorvoro.commons;
using co.com.lorvoro.microservice;
using co.com.lorvoro.sign.certificate;
using co.com.lorvoro.sign.model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;

namespace co.com.lorvoro.sign.xml
{
    /// <summary>
    /// Enveloped XML signature made by the CertiToken service: each document goes to the service in
    /// Base64 with the tags to sign, and comes back signed.
    /// </summary>
    [Serializable]
    public class XMLSignCertiToken : Sign
    {
        private int threadsCompletes = 0;

        public XMLSignCertiToken(List<SignatureParameters> listSignParameters) : base(listSignParameters) { }

        /// <summary>
        /// Sends every document to the signing service, one thread each, and returns the signed XML
        /// or the service's refusal for each.
        /// </summary>
        public override List<ProcessResponseSign> signData()
        {
            threadsCompletes = 0;
            foreach (XmlParameters xmlParameters in signatureParameters)
            {
                new Thread(() => ProcessSign(xmlParameters)) { IsBackground = true }.Start();
            }
            while (Volatile.Read(ref threadsCompletes) < signatureParameters.Count) { }

            List<ProcessResponseSign> responses = new List<ProcessResponseSign>();
            foreach (SignatureParameters signParameters in signatureParameters)
            {
                Response response = signParameters.getHahsSigned();
                if (response.code != 200)
                {
                    MessageResponse messageResponse = new MessageResponse();
                    messageResponse.setCodigo(response.code.ToString());
                    messageResponse.setMensaje(response.title + " " + response.data);
                    ProcessResponseSign refused = new ProcessResponseSign();
                    refused.setExito(false);
                    refused.addMessage(messageResponse);
                    responses.Add(refused);
                    continue;
                }
                try
                {
                    responses.Add(new ProcessResponseSign(Convert.FromBase64String(response.data)));
                }
                catch (FormatException e)
                {
                    responses.Add(ProcessResponseSign.getBadProcessResponse("S0718", e));
                }
            }
            return responses;
        }

        private void ProcessSign(XmlParameters xmlParameters)
        {
            RequestMessage request = new RequestMessage();
            try
            {
                CertificateFromCertiToken certificate = (CertificateFromCertiToken)xmlParameters.getCertificateConf();
                request.user = certificate.getUser();
                request.password = certificate.getPassword();
                request.serialCertificate = certificate.getSerialCertificate();
                request.issuer = certificate.getIssuer();
                if (xmlParameters.getMetadataCertiToken() == null)
                {
                    xmlParameters.setMetadataCertiToken(new List<MetadataCertiToken>());
                }
                xmlParameters.getMetadataCertiToken().Add(new MetadataCertiToken(CommonMetada.Key.TYPE_HASH, CommonMetada.Value.XML));
                xmlParameters.getMetadataCertiToken().Add(new MetadataCertiToken(CommonMetada.Key.TYPE_XML, CommonMetada.Value.ENVELOPED));
                foreach (String tag in xmlParameters.TagsToSign)
                {
                    xmlParameters.getMetadataCertiToken().Add(new MetadataCertiToken(CommonMetada.Key.REF_URI, tag));
                }
                request.metadata = xmlParameters.getMetadataCertiToken();
                request.hash = Convert.ToBase64String(xmlParameters.getBytesToSign());
                MSClient mSClient = new MSClient(xmlParameters.getCertiTokenConf().getURL_MS_SIGN());
                String responseFromServer = mSClient.SendRequest(JsonConvert.SerializeObject(request));
                xmlParameters.setHahsSigned(JsonConvert.DeserializeObject<Response>(responseFromServer));
            }
            catch (Exception e)
            {
                Response response = new Response();
                response.code = 500;
                response.data = e.Message;
                xmlParameters.setHahsSigned(response);
            }
            Interlocked.Increment(ref threadsCompletes);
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
