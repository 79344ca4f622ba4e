/*
 * Helpers shared by the signers. They serialize biometric or metadata records to XML bytes, load
 * and save files and XML documents, look up messages in the application settings, hash strings
 * with SHA-1 or SHA-256, and format bytes as hex or Base64. Argument, ListArguments,
 * ElectronicSignatureBiometricData and ElectronicSignatureMetaData are property holders whose
 * public properties XmlSerializer writes when CrearXmlInformacion serializes them. loadData2Sign
 * wraps I/O failures in a SignException whose text starts with the IO100 message. The other file
 * helpers let exceptions reach the caller.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Xml;
using System.Configuration;
using co.com.lorvoro.sign.exception;
using System.Xml.Serialization;

namespace co.com.lorvoro.sign.utils
{
    /// <summary>
    /// A name/value pair. XmlSerializer needs the public parameterless constructor to handle this
    /// type.
    /// </summary>
    [Serializable]
    public class Argument
    {

        private string _nombre;
        private string _valor;

        public Argument()
        {

        }

        public Argument(string nombre, string valor)
        {
            _nombre = nombre;
            _valor = valor;
        }

        public string Name
        {
            get { return _nombre; }
            set { _nombre = value; }
        }
        public string Value
        {
            get { return _valor; }
            set { _valor = value; }
        }

    }

    [Serializable]
    public class ListArguments
    {

        /// <summary>
        /// Stays null until add is first called or the Argument property is set.
        /// </summary>
        private System.Collections.Generic.List<Argument> _argument;

        public ListArguments()
        {
        }

        public System.Collections.Generic.List<Argument> Argument
        {
            get { return _argument; }
            set { _argument = value; }
        }

        /// <summary>
        /// Creates the backing list on first use, so callers need not set Argument before adding.
        /// </summary>
        public void add(Argument argument)
        {
            if (_argument == null)
            {
                _argument = new System.Collections.Generic.List<Argument>();
            }
            _argument.Add(argument);
        }

    }

    /// <summary>
    /// Record for a biometric or handwritten signature, serialized by the three-argument
    /// CrearXmlInformacion.
    /// </summary>
    [Serializable]
    public class ElectronicSignatureBiometricData
    {

        private string _tipo;
        private string _datoBiometrico;
        private DateTime _fecha;
        private ListArguments _argumentos;

        public ElectronicSignatureBiometricData()
        {
        }

        public string Type
        {
            get{ return _tipo; }
            set{ _tipo = value; }
        }
        public string BiometricData
        {
            get{ return _datoBiometrico; }
            set{ _datoBiometrico = value; }
        }

        public ListArguments ListArguments
        {
            get{ return _argumentos; }
            set{ _argumentos = value; }
        }
        public DateTime Date
        {
            get{ return _fecha; }
            set{ _fecha = value; }
        }
    }

    [Serializable]
    public class ElectronicSignatureMetaData
    {
        private string _metaDato;
        private DateTime _fecha;
        private ListArguments _argumentos;

        public ElectronicSignatureMetaData()
        {
        }

        public string MetaData
        {
            get{ return _metaDato; }
            set{ _metaDato = value; }
        }

        public ListArguments ListArguments
        {
            get{ return _argumentos; }
            set{ _argumentos = value; }
        }

        public DateTime Date
        {
            get{ return _fecha; }
            set{ _fecha = value; }
        }
    }

    [Serializable]
    public class UtilsSign
    {
        /// <summary>
        /// Method that returns byte[]
        /// </summary>
        /// <param name="tipo">
        /// Is a position or biometrical signature</param>
        /// <param name="listaArgumentos">
        /// Additional arguments</param>
        /// <param name="informacionBiometrica">
        /// Parameters biometrics obtained with the position or biometric card.</param>
        /// <returns>
        /// the XML Biometric information</returns>
        public static byte[] CrearXmlInformacion(string tipo, ListArguments listaArgumentos, string informacionBiometrica)
        {


            // Date is the local time at the moment of the call, so two calls with the same input
            // give different bytes.
            ElectronicSignatureBiometricData electronicSignature = new ElectronicSignatureBiometricData();
            electronicSignature.Type = (tipo);
            electronicSignature.Date = (System.DateTime.Now);
            electronicSignature.BiometricData = (informacionBiometrica);
            electronicSignature.ListArguments = (listaArgumentos);



            XmlSerializer serializer = new XmlSerializer(typeof(ElectronicSignatureBiometricData));
            MemoryStream memoryStream = new MemoryStream();
            // Encoding.Default depends on the platform and system settings, so the bytes produced
            // can differ between machines.
            StreamWriter writer = new StreamWriter(memoryStream, Encoding.Default);
            serializer.Serialize(writer, electronicSignature);
            // StreamWriter buffers its output, so without Flush ToArray could return an empty or
            // truncated array.
            writer.Flush();

            return memoryStream.ToArray();
        }

        /**
        * Method that returns byte[]
        * @param listaArgumentos
        *            Additional arguments
        * @param informacion
        *            Metadata to include
        * @return the XML information
        */
        public static byte[] CrearXmlInformacion(ListArguments listaArgumentos, String informacion)
        {

            // Same steps as the biometric overload, for a metadata record with no type or
            // biometric field.
            ElectronicSignatureMetaData electronicSignature = new ElectronicSignatureMetaData();
            electronicSignature.Date = (System.DateTime.Now);
            electronicSignature.MetaData = (informacion);
            electronicSignature.ListArguments = (listaArgumentos);

            XmlSerializer serializer = new XmlSerializer(typeof(ElectronicSignatureMetaData));
            MemoryStream memoryStream = new MemoryStream();
            StreamWriter writer = new StreamWriter(memoryStream, Encoding.Default);
            serializer.Serialize(writer, electronicSignature);
            writer.Flush();

            return memoryStream.ToArray();
        }

        /// <summary>
        /// This method will convert a file to a ByteArray
        /// </summary>
        /// <param name="file2signPath"></param>
        /// <param name="file2signName"></param>
        /// <returns></returns>
        public static byte[] loadData2Sign(string file2signPath, string file2signName)
        {
            try
            {
                byte[] file = null;
                // Path and name are joined with no separator, so the path must end with one:
                // "dir/" + "a.pdf" opens "dir/a.pdf".
                using (var fs = new FileStream(file2signPath + file2signName,
                                           FileMode.Open,
                                           FileAccess.Read))
                {
                    file = new byte[fs.Length];
                    fs.Read(file, 0, (int)fs.Length);
                }
                return file;
            }
            catch (Exception e)
            {
                // The configured text and the exception message are joined directly, with no
                // separator between them.
                throw new SignException(consultarMensajeRespuesta("IO100") + "" + e.Message);
            }
        }

        /// <summary>
        /// A null path returns null instead of throwing. Note the lowercase 's' that sets this
        /// overload apart from loadData2Sign.
        /// </summary>
        public static byte[] loadData2sign(string file2signPath)
        {
            byte[] file = null;

            if (file2signPath != null)
            {
                return File.ReadAllBytes(file2signPath);
            }
            return file;
        }

        /// <summary>
        /// This method will convert a ByteArray to a file
        /// </summary>
        /// <param name="signedFileNamePath"></param>
        /// <param name="signByteArray"></param>
        public static void saveSignedFile(string signedFileNamePath, byte[] signByteArray)
        {
            // A null path writes nothing and reports nothing.
            if (signedFileNamePath != null)
            {
                File.WriteAllBytes(signedFileNamePath, signByteArray);
            }
        }

        /// <summary>
        /// This method will convert a ByteArray to a file with the possibility to
        /// give path
        /// </summary>
        /// <param name="signedFilePath"></param>
        /// <param name="signedFileName"></param>
        /// <param name="signByteArray"></param>
        public static void saveSignedFile(string signedFilePath, string signedFileName, byte[] signByteArray)
        {
            if (signedFilePath != null && signedFileName != null)
            {
                // Path and name are joined as in loadData2Sign, so signedFilePath must end with a
                // separator.
                File.WriteAllBytes(signedFilePath + signedFileName, signByteArray);
            }
        }

        /// <summary>
        /// This method saves the xml file.
        /// </summary>
        /// <param name="xmlTargetPath">Path + Filename</param>
        /// <param name="document">Xml Document</param>
        /// <param name="encoding">Encoding of the new Xml file</param>
        public static void saveXMLToFile(string xmlTargetPath, XmlDocument document, Encoding encoding)
        {

            try
            {

                // The writer is opened with the given encoding, and closing it flushes the
                // document to the file.
                XmlTextWriter textWriter = new XmlTextWriter(xmlTargetPath, encoding);
                document.WriteTo(textWriter);
                textWriter.Close();
            }
            catch (ArgumentNullException ex)
            {
                // Every catch rethrows the exception it caught, so callers see the original
                // exception types.
                throw ex;
            }
            catch (ArgumentException ex)
            {
                throw ex;
            }
            catch (UnauthorizedAccessException ex)
            {
                throw ex;
            }
            catch (DirectoryNotFoundException ex)
            {
                throw ex;
            }
            catch (System.IO.IOException ex)
            {
                throw ex;
            }
            catch (System.Security.SecurityException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This method parses a xml file.
        /// </summary>
        /// <param name="xmlSourcePath">Path + Filename</param>
        /// <returns>Document Object: Xml Document</returns>
        public static XmlDocument loadXMLFromFile(string xmlSourcePath)
        {

            XmlDocument document;
            try
            {
                document = new XmlDocument();
                // Keeping whitespace leaves the loaded content as it was in the file, which XML
                // signature digests over the document depend on.
                document.PreserveWhitespace = true;
                using (XmlTextReader reader = new XmlTextReader(xmlSourcePath))
                {
                    document.Load(reader);
                }
            }
            catch (XmlException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return document;
        }

        /// <summary>
        /// This method searches a message in the application settings
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string consultarMensajeRespuesta(string key)
        {

            try
            {
                // A missing key gives null. The catch covers failures to load the configuration
                // and returns a fixed text with the exception message instead.
                return ConfigurationManager.AppSettings.Get(key);
            }
            catch (Exception ex)
            {
                return "No se puede cargar el archivo de configuraciOn de errores (NullPointerException) : " + ex.Message;
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the string.
        /// </summary>
        public static byte[] sha1Hash(string value)
        {

            // A null value makes GetBytes throw. The SHA-1 result is 20 bytes.
            byte[] hash;
            var utf8 = new UTF8Encoding();
            hash = utf8.GetBytes(value);


            SHA1 sha1 = new SHA1CryptoServiceProvider();
            hash = sha1.ComputeHash(hash);

            return hash;
        }

        /// <summary>
        /// Converts a byteArray to a string
        /// </summary>
        /// <param name="ba"></param>
        /// <returns></returns>
        public string byteArrayToString(Byte[] ba)
        {

            // Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives "0aff". Unlike the
            // other helpers this is an instance method.
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (var b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString();
        }

        /// <summary>
        /// Returns the raw 32-byte digest of the UTF-8 bytes, and the using block disposes the
        /// SHA256 instance.
        /// </summary>
        public static Byte[] sha256Hash(string value)
        {

            using (SHA256 sha256 = SHA256.Create())
            {
                UTF8Encoding utf8 = new UTF8Encoding();
                byte[] bytes = sha256.ComputeHash(utf8.GetBytes(value));

                StringBuilder builder = new StringBuilder();

                foreach (byte b in bytes)
                {
                    builder.Append(b.ToString("x2"));
                }

                return bytes;
            }

        }

        /// <summary>
        /// Any byte array is accepted; a 32-byte SHA-256 digest becomes 44 Base64 characters.
        /// </summary>
        public static string Base64Encode(Byte[] sha256Password)
        {
            return System.Convert.ToBase64String(sha256Password);
        }
    }
}
