using co.com.lorvoro.certitoken;
using iTextSharpCert.text.pdf;
using co.com.lorvoro.sign.model;
using co.com.lorvoro.sign.exception;
using System.Collections.Generic;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.sign.certificate;
using System;
using System.IO;


namespace co.com.lorvoro.sign
{
    /// <summary>
    /// Abstract base for signature parameters. The document comes either as bytes or as a pair of
    /// file streams; nothing is checked when values are set, only when validate runs.
    /// </summary>
    [Serializable]
    public abstract class SignatureParameters
    {

        /// <summary>
        /// Bytes del archivo que se quiere firmar
        /// </summary>
        protected internal byte[] bytesToSign;

        /// <summary>
        /// Bytes que se quieren firmar
        /// </summary>
        protected internal byte[] bytesToSign1;

        /// <summary>
        /// File Stream del archivo que se quiere firmar
        /// </summary>
        /// @since 2.1.7
        protected internal FileStream fileStreamToSign;

        /// <summary>
        /// File Stream del archivo firmado
        /// </summary>
        /// @since 2.1.7
        protected internal FileStream fileStreamSigned;

        /// <summary>
        /// Objeto que contiene la configuración para la revocación
        /// </summary>
        protected internal RevocationVerify revocationVerify;

        /// <summary>
        /// Configuración del certificado
        /// </summary>
        protected internal CertificateConfiguration certificateConf;

        /// <summary>
        /// Configuración CertiToken
        /// </summary>
        protected internal CertiTokenConfiguration certiTokenConf;

        /// <summary>
        /// Bytes firmados para el CertiToken
        /// </summary>
        protected internal Response hahsSigned;

        /// <summary>
        /// Indica si es necesario validar la firma o no
        /// </summary>
        protected internal bool verifyDocument = true;

        /// <summary>
        /// Indica si se firma con CertToken o no
        /// </summary>
        protected internal bool certiToken = false;

        /// <summary>
        /// Identificador del proceso de firma
        /// </summary>
        private string id;

        /// <summary>
        /// Nombre del archivo
        /// </summary>
        /// @since 2.1.7
        private string fileName;

        /// <summary>
        /// Metadatos asociados a la Petición de Certitoken
        /// </summary>
        protected List<MetadataCertiToken> metadataCertiToken;
        /// <summary>
        /// Byte-array form. No argument is checked here; nulls show up later in validateData.
        /// </summary>
        public SignatureParameters(byte[] bytesToSign, RevocationVerify revocationVerify, CertificateConfiguration certificateConf, CertiTokenConfiguration certiTokenConf)
        {
            this.bytesToSign = bytesToSign;
            this.revocationVerify = revocationVerify;
            this.certificateConf = certificateConf;
            this.certiTokenConf = certiTokenConf;
        }
        /// <summary>Constructor para FirmaXadesXML 2.1.7</summary>
        /// <param name="fileStreamToSign">FileStream del archivo que se quiere firmar</param>
        /// <param name="fileStreamSigned">FileStream del archivo firmado</param>
        /// <param name="revocationVerify">Configuración para validar la revocación</param>
        /// @since 2.1.7
        public SignatureParameters(FileStream fileStreamToSign, FileStream fileStreamSigned, RevocationVerify revocationVerify, CertificateConfiguration certificateConf, CertiTokenConfiguration certiTokenConf)
        {
            // Stream form. The streams are stored as given; this class never opens, positions or
            // closes them.
            this.fileStreamToSign = fileStreamToSign;
            this.fileStreamSigned = fileStreamSigned;
            this.revocationVerify = revocationVerify;
            this.certificateConf = certificateConf;
            this.certiTokenConf = certiTokenConf;
        }

        /// <summary>
        /// validateData checks neither Id nor FileName, so both may stay null.
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// Valida que los parámetros obligatorios no sean nulos
        /// </summary>
        public abstract void validate();


        /// <summary>
        /// Método que valida los datos por defecto
        /// </summary>
        /// <param name="messageCode"> Id del mensaje de excepción</param>
        protected void validateData(string messageCode)
        {
            // At least one input is required, bytesToSign or fileStreamToSign. bytesToSign1 and
            // fileStreamSigned are not checked.
            if (bytesToSign == null && fileStreamToSign == null)
            {
                // Each message starts with the text looked up for the given exception id, then
                // names the field; the first failing rule is the one thrown.
                throw new SignatureParametersException(SignatureParametersException.getMessage(messageCode) + " Los bytes o el File Stream del documento a firmar no pueden ser nulos.");
            }
            // verifyDocument defaults to true, so revocationVerify is required unless verification
            // is switched off with setVerifyDocument(false).
            if (verifyDocument && revocationVerify == null)
            {
                throw new SignatureParametersException(SignatureParametersException.getMessage(messageCode) + " La configuración para validar revocación no puede ser nula");
            }
            // certiToken defaults to false, so certiTokenConf may stay null unless token signing
            // is enabled.
            if (certiToken && certiTokenConf == null)
            {
                throw new SignatureParametersException(SignatureParametersException.getMessage(messageCode) + " La configuración para CertiToken no puede ser nula");
            }
        }

        /// <summary>
        /// Obtiene el objeto con los bytes del documento que se quieren firmar
        /// </summary>
        /// <returns> the bytesToSign </returns>
        public byte[] getBytesToSign()
        {
            // Returns the stored array itself, not a copy; changes made by the caller show up
            // here.
            return bytesToSign;
        }

        /// <summary>
        /// Ingresa los bytes que se quieren firmar
        /// </summary>
        /// <param name="bytesToSign"> the bytesToSign to set </param>
        public void setBytesToSign(byte[] bytesToSign)
        {
            // Stores the reference. A null here fails validateData unless fileStreamToSign is set.
            this.bytesToSign = bytesToSign;
        }

        /// <summary>
        /// Obtiene el objeto con los bytes que se quieren firmar
        /// </summary>
        /// <returns> the bytesToSign1 </returns>
        public byte[] getBytesToSign1()
        {
            return bytesToSign1;
        }

        /// <summary>
        /// Ingresa los bytes que se quieren firmar
        /// </summary>
        /// <param name="bytesToSign1"> the bytesToSign1 to set </param>
        public void setBytesToSign1(byte[] bytesToSign1)
        {
            this.bytesToSign1 = bytesToSign1;
        }
        /// @since 2.1.7
        public FileStream getFileStreamToSign()
        {
            // Returns the stream as stored, at whatever position it was left in.
            return fileStreamToSign;
        }
        /// @since 2.1.7
        public void setFileStreamToSign(FileStream fileStreamToSign)
        {
            // Replacing the stream does not close the previous one.
            this.fileStreamToSign = fileStreamToSign;
        }
        /// @since 2.1.7
        public FileStream getFileStreamSigned()
        {
            return fileStreamSigned;
        }
        /// @since 2.1.7
        public void setFileStreamSigned(FileStream fileStreamSigned)
        {
            this.fileStreamSigned = fileStreamSigned;
        }
        /// <summary>
        /// Obtiene el objeto con la configuración para la revocación
        /// </summary>
        /// <returns> revocationVerify </returns>
        public RevocationVerify getRevocationVerify()
        {
            return revocationVerify;
        }

        /// <summary>
        /// Establece el objeto con la configuración para la revocación
        /// </summary>
        /// <param name="revocationVerify"> the revocationVerify to set </param>
        /// @since 2.1.6
        public void setRevocationVerify(RevocationVerify revocationVerify)
        {
            this.revocationVerify = revocationVerify;
        }

        /// <summary>
        /// Indica si es necesario validar la firma o no
        /// </summary>
        /// <returns> the verifyResult </returns>
        public bool isVerifyDocument()
        {
            return verifyDocument;
        }

        /// <summary>
        /// Establece si es necesario validar la firma o no
        /// </summary>
        /// <param name="verifyDocument"> the verifyResult to set </param>
        public void setVerifyDocument(bool verifyDocument)
        {
            // Setting false removes the revocationVerify requirement in validateData.
            this.verifyDocument = verifyDocument;
        }


        /// <summary>
        ///  Obtiene el objeto de conf del certificado
        /// </summary>
        /// <returns> the #CertificateConfiguration </returns>
        public CertificateConfiguration getCertificateConf()
        {
            return certificateConf;
        }

        /// <summary>
        /// Establece el objeto de conf del certificado
        /// </summary>
        /// <param name="certificateConf"> the CertificateConfiguration to set </param>
        public void setCertificateConf(CertificateConfiguration certificateConf)
        {
            this.certificateConf = certificateConf;
        }


        /// <summary>
        /// Indica si la firma será realizada con token o no
        /// </summary>
        /// <returns> the certiToken </returns>
        public bool isCertiToken()
        {
            return certiToken;
        }

        /// <summary>
        /// Establece si la firma será realizada con token o no
        /// </summary>
        /// <param name="certiToken"> the certiToken to set </param>
        public void setCertiToken(bool certiToken)
        {
            // Setting true makes certiTokenConf required in validateData.
            this.certiToken = certiToken;
        }

        /// <summary>
        ///  Obtiene los metadatos asociados a la Petición de Certitoken
        /// </summary>
        /// <returns> the metadataCertiToken </returns>
        public List<MetadataCertiToken> getMetadataCertiToken()
        {
            return metadataCertiToken;
        }

        /// <summary>
        /// Establece los metadatos asociados a la Petición de Certitoken
        /// </summary>
        /// <param name="metadataCertiToken"> the metadataCertiToken to set </param>
        public void setMetadataCertiToken(List<MetadataCertiToken> metadataCertiToken)
        {
            // Stores the list reference; nothing here checks it for null or empty.
            this.metadataCertiToken = metadataCertiToken;
        }

        /// <summary>
        /// Obtiene el objeto con la configuración del Cetiticket
        /// </summary>
        /// <returns> the #CertiTokenConfiguration </returns>
        public CertiTokenConfiguration getCertiTokenConf()
        {
            return certiTokenConf;
        }

        /// <summary>
        /// Establece el objeto con la configuración del Cetiticket
        /// </summary>
        /// <param name="certiTokenConf"> the certiTokenConf to set </param>
        public void setCertiTokenConf(CertiTokenConfiguration certiTokenConf)
        {
            this.certiTokenConf = certiTokenConf;
        }

        public Response getHahsSigned()
        {
            return hahsSigned;
        }

        public void setHahsSigned(Response hahsSigned)
        {
            this.hahsSigned = hahsSigned;
        }
    }
}
