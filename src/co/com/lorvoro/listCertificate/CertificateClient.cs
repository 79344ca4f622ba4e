/*
 * Posts a certificate-list request as UTF-8 JSON to the configured list URL and returns either an
 * Entity or an ErrorResponse. Both come back through the EntityResponse base, and IsSuccess tells
 * them apart. Transport failures become SignException, with messages naming the nuip for HTTP 401
 * and 403. Validity is the date pair nested in each Certificate of the reply.
 */
using co.com.lorvoro.listCertificate.model;
using co.com.lorvoro.sign.exception;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace co.com.lorvoro.listCertificate
{
    /// <summary>
    /// Clase <see cref="CertificateClient"/>
    /// </summary>
    public class CertificateClient
    {

        public EntityResponse GetListCertificates(EntityRequest certificateRequest, certitoken.CertiTokenConfiguration certiTokenConf)
        {
            // Only the exact empty string is rejected here; a null nuip is serialized and sent
            // like any other value.
            if (!"".Equals(certificateRequest.nuip))
            {
                WebRequest request = WebRequest.Create(certiTokenConf.getURL_MS_LIST_CERTIFICATE());
                request.Method = "POST";
                String jsonRequest = JsonConvert.SerializeObject(certificateRequest);
                byte[] byteArray = Encoding.UTF8.GetBytes(jsonRequest);
                request.ContentType = "application/json";
                // ContentLength counts encoded bytes, not characters, so a non-ASCII character in
                // the nuip still matches the body written below.
                request.ContentLength = byteArray.Length;
                try
                {
                    Stream dataStream = request.GetRequestStream();
                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Close();
                    WebResponse response = request.GetResponse();
                    Console.WriteLine(((HttpWebResponse)response).StatusDescription);
                    dataStream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(dataStream);
                    String json = reader.ReadToEnd();
                    Entity entity = JsonConvert.DeserializeObject<Entity>(json);
                    //- close the stream -
                    reader.Close();
                    dataStream.Close();
                    response.Close();
                    // A reply counts as success only when code is 200 and nuip is non-empty.
                    // Otherwise the same JSON text is read again into an ErrorResponse, which is
                    // returned with IsSuccess false rather than thrown.
                    if (entity == null || entity.code != 200 || entity.nuip == "")
                    {
                        ErrorResponse error = JsonConvert.DeserializeObject<ErrorResponse>(json);
                        error.IsSuccess = false;
                        return error;
                    }

                    entity.IsSuccess = true;
                    return entity;
                }
                catch (WebException ex)
                {
                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        var response = ex.Response as HttpWebResponse;
                        var statusCode = (int)response.StatusCode;
                        if (response != null)
                        {
                            if (statusCode == 401)
                            {
                                // These SignExceptions leave the method directly, because an
                                // exception thrown inside a catch block is not caught by the
                                // sibling catch (Exception) below.
                                throw new SignException("Las credenciales de autenticación no son correctas para el usuario: " + certificateRequest.nuip);
                            }
                            if (statusCode == 403)
                            {
                                throw new SignException("No existe el usuario ingresado: "+certificateRequest.nuip);
                            }
                        }
                        else
                        {
                            throw new SignException(ex.Message);
                        }

                    }
                    // Reached for non-protocol failures such as name resolution or connection
                    // errors, and for status codes other than 401 and 403. The list URL is
                    // appended to the message.
                    throw new SignException(ex.Message + ": " + certiTokenConf.getURL_MS_LIST_CERTIFICATE());
                }
                catch (Exception ex)
                {
                    // Other failures inside the try, such as a JSON parse error, are rewrapped
                    // with only their message, so the original exception type and stack are not
                    // carried.
                    throw new SignException(ex.Message);
                }
            }
            else
            {
                throw new Exception("El usuario no puede estar vacío." );
            }
        }
    }

    /// <summary>
    /// Class type <see cref="Validity"/>
    /// </summary>
    public class Validity
    {
        private String _NotBefore;
        private String _NotAfter;

        /// <summary>
        /// Atributo que contiene la fecha de inicio de validez del certificado
        /// </summary>
        public string NotBefore { get => _NotBefore; set => _NotBefore = value; }

        /// <summary>
        /// Atributo que contiene la fecha de expiracion del certificado
        /// </summary>
        public string NotAfter { get => _NotAfter; set => _NotAfter = value; }
    }
}
