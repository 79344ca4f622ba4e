/*
 * Sends a string body to one microservice URL using the configured HTTP method and a JSON content
 * type, and returns the whole response body as text. Web errors become SignException, with fixed
 * messages for HTTP 401 and 403 and the URL appended for other failures. Nothing is parsed here;
 * callers decode the returned JSON themselves.
 */
using co.com.lorvoro.sign.exception;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace co.com.lorvoro.microservice
{
    /// <summary>
    /// Class type <see cref="MSClient"/>
    /// </summary>
    public class MSClient
    {
        /// <summary>
        /// Each SendRequest call replaces webRequest and postData, so these fields hold only the
        /// most recent request.
        /// </summary>
        private WebRequest webRequest;
        private string postData;
        /// <summary>
        /// Public and writable, so the method can change after construction; each SendRequest reads
        /// it when it builds the request.
        /// </summary>
        public string Method = "POST";
        private string ContentType = "application/json";
        private String URL = "";

        /// <summary>
        /// Metodo que asigna la Url de del microservicio
        /// </summary>
        /// <param name="url"></param>
        public MSClient(String url)
        {
            URL = url;
        }

        /// <summary>
        /// Metodo que asigna la Url de del microservicio y el tipo de metodo REST (Por defecto es el POST)
        /// </summary>
        /// <param name="url"></param>
        public MSClient(String url, String method)
        {
            URL = url;
            Method = method;
        }


        public String SendRequest(string postData)
        {
            webRequest = WebRequest.Create(URL);
            webRequest.Method = Method;
            webRequest.ContentType = ContentType;
            this.postData = postData;
            byte[] byteArray = Encoding.UTF8.GetBytes(postData);
            // ContentLength is the UTF-8 byte count, which matches the array written to the
            // request stream below.
            webRequest.ContentLength = byteArray.Length;
            try
            {
                Stream dataStream = webRequest.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();
                WebResponse response = webRequest.GetResponse();
                dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                String json = reader.ReadToEnd();
                reader.Close();
                dataStream.Close();
                response.Close();
                return json;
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
                            throw new SignException("Las credenciales de autenticación no son correctas");
                        }
                        if (statusCode == 403)
                        {
                            throw new SignException("No existe el usuario ingresado: ");
                        }
                    }
                    else
                    {
                        throw new SignException(ex.Message);
                    }

                }
                // Non-protocol failures and status codes other than 401 and 403 end here, with the
                // target URL added to the message.
                throw new SignException(ex.Message + ": " + URL);
            }
            catch (Exception ex)
            {
                // Other failures inside the try, such as a stream read error, are rewrapped with
                // only their message. The SignExceptions thrown in the catch above are not caught
                // here.
                throw new SignException(ex.Message);
            }
        }
    }


}
