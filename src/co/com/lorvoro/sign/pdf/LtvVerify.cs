using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.commons;
using co.com.lorvoro.kronos;
using co.com.lorvoro.kronos.response;
using co.com.lorvoro.sign.exception;
using co.com.lorvoro.sign.model;
using co.com.lorvoro.verify.certificates.revocation;
using iTextSharpCert.text;
using iTextSharpCert.text.pdf;
using iTextSharpCert.text.pdf.security;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace co.com.lorvoro.sign.pdf
{
	/// <summary>
	/// Adds long-term validation to signed PDFs: a document timestamp plus certificates and
	/// revocation data for every signature, written as incremental updates.
	/// </summary>
	[Serializable]
	public class LtvVerify
	{
		#region Methods

		/// <summary>Método para agregar validación LTV a un documento PDF</summary>
		/// <param name="id">Identificador del proceso de transacción</param>
		/// <param name="bytesToLTV">Arreglo de bytes del documento a agregar LTV</param>
		/// <param name="tsaCertificates">Directorio de certificados de TSA a utilizar en Validación LTV</param>
		/// <param name="ltvTsaProperties">Configuración TSA para estampar documento</param>
		/// <param name="ltvRevocationVerify">Configuración Revocación para validar</param>
		/// <returns>
		/// Objeto ProcessResponse con el documento con LTV incrustado en el Resultado,
		/// si no se cumplió alguna validación le se agregan mensajes de validación
		/// al objeto ProcessResponse
		/// </returns>
		public static ProcessResponseSign ltv(string id, byte[] bytesToLTV, string tsaCertificates, TSAProperties ltvTsaProperties, RevocationVerify ltvRevocationVerify, ref ResponseOcspCache ocspCache, string passwordPDF, bool justStamp)
		{
			
			// Every file whose extension starts with "c" in the TSA directory is loaded as a
			// certificate; the constructor throws for a file that is not a readable certificate.
			string[] certs =  Directory.GetFiles(tsaCertificates, "*.c*");
			
			List<Org.BouncyCastle.X509.X509Certificate> bcTsaCertificates = new List<Org.BouncyCastle.X509.X509Certificate>();
			X509Certificate cer;
			foreach (string source in certs)
			{
				cer = new X509Certificate(source);
				// AddVerification takes BouncyCastle certificates, so each .NET certificate is
				// converted first.
				bcTsaCertificates.Add(Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(cer));
			}
			
			ProcessResponseSign processResponse = new ProcessResponseSign();
			processResponse.Id = id;
			
			MessageResponse message = new MessageResponse();
			
			PdfReader reader = null;
			MemoryStream os = new MemoryStream();
			PdfStamper stamper = null;

			try
			{
				// A null password opens the file without one; otherwise the password is passed as
				// ASCII bytes.
				if (passwordPDF != null)
				{
					ASCIIEncoding enc = new ASCIIEncoding();
					reader = new PdfReader(bytesToLTV, enc.GetBytes(passwordPDF));
				}
				else
				{
					reader = new PdfReader(bytesToLTV);
				}
				// Append mode (last argument true) writes an incremental update, so the bytes
				// covered by existing signatures stay unchanged.
				stamper = PdfStamper.CreateSignature(reader, os, '\x0000', null, true);
			}
			catch (DocumentException ex)
			{
				return ProcessResponseSign.getBadProcessResponse("S0700", ex);
			}
			catch (IOException ex)
			{
				return ProcessResponseSign.getBadProcessResponse("S0701", ex);
			}

			bool validate = true;
			PdfSignatureAppearance sap = stamper.SignatureAppearance;

			try
			{
				// The document timestamp goes in first so that, after the re-read below, it is
				// also one of the signatures that get revocation data.
				Timestamp(sap, ltvTsaProperties, null);
			}
			catch (Exception ex)
			{
				return ProcessResponseSign.getBadProcessResponse("S0716", ex);
			}

			byte[] document = null;
			try
			{
				document = ReadToEnd(os);
			}
			catch (IOException ex)
			{
				return ProcessResponseSign.getBadProcessResponse("S0711", ex);
			}

			MemoryStream osLTV = new MemoryStream();

			PdfReader readerLTV = null;
			// Reopened from the timestamped bytes, with the same password, again in append mode,
			// to add the validation data as a second incremental update.
			readerLTV = passwordPDF != null ? new PdfReader(document, new ASCIIEncoding().GetBytes(passwordPDF)) : new PdfReader(document);

			PdfStamper stamperLTV = null;
			stamperLTV = new PdfStamper(readerLTV, osLTV, '\x0000', true);
				
			LtvVerification v = stamperLTV.LtvVerification;
			AcroFields fields = stamperLTV.AcroFields;
			
			foreach (string name in fields.GetSignatureNames())
			{
				OcspClientBouncyCastle ocsp = null;
				CrlClientOffline offline = null;
				// CRL only gives CRL, OCSP only gives OCSP, both give OCSP_OPTIONAL_CRL; with
				// neither, both clients stay null at OCSP_OPTIONAL_CRL.
				LtvVerification.Level levelvalid = LtvVerification.Level.OCSP_OPTIONAL_CRL; //default value to not null
				
				if (ltvRevocationVerify.Crl == true)
				{
					offline = new CrlClientOffline(ltvRevocationVerify.CrlPathDirectory);
					levelvalid = LtvVerification.Level.CRL;
				}
				
				if (ltvRevocationVerify.Ocsp == true)
				{
					ocsp = new OcspClientBouncyCastle();
					levelvalid = LtvVerification.Level.OCSP;
				}
				if (ltvRevocationVerify.Ocsp == true && ltvRevocationVerify.Crl == true)
				{
					levelvalid = LtvVerification.Level.OCSP_OPTIONAL_CRL;
				}
				
				try
				{
					// ocspCache is passed by ref and shared by every signature in the loop; the
					// first signature that throws ends the method with S0715.
					validate = v.AddVerification(name, bcTsaCertificates, ocsp, offline, LtvVerification.CertificateOption.WHOLE_CHAIN, levelvalid, LtvVerification.CertificateInclusion.YES, ref ocspCache);
				}
				catch (Exception ex)
				{
					return ProcessResponseSign.getBadProcessResponse("S0715", ex);
				}
				if (!validate)
				{
					break;
				}
			}

			// A signature that got no revocation data ends the method with S0717, as in the
			// overload below.
			if (!validate)
			{
				message.setCodigo("S0717");
				message.setMensaje(SignException.getMessage("S0717"));
				processResponse.addMessage(message);
				return processResponse;
			}
					
			// Close writes the incremental update into osLTV, so it must come before the bytes are
			// taken.
			stamperLTV.Close();
			
			byte[] osLTVBytes = null;
			try
			{
				// MemoryStream.ToArray still works after the stream has been closed.
				osLTVBytes = osLTV.ToArray();
			}
            catch (IOException ex)
            {
				return ProcessResponseSign.getBadProcessResponse("S0711", ex);
			}

			processResponse.setExito(true);
            processResponse.setResultado(osLTVBytes);

			return processResponse;
		}

		/// <summary>Método para agregar validación LTV a un documento PDF</summary>
		/// <param name="id">Identificador del proceso de transacción</param>
		/// <param name="bytesToLTV">Arreglo de bytes del documento a agregar LTV</param>
		/// <param name="tsaCertificates">Directorio de certificados de TSA a utilizar en Validación LTV</param>
		/// <param name="ltvTsaProperties">Configuración TSA para estampar documento</param>
		/// <param name="ltvRevocationVerify">Configuración Revocación para validar</param>
		/// <returns>Objeto ProcessResponse con el documento con LTV incrustado en el Resultado, si no se cumplió alguna validación le se agregan mensajes de validación al objeto ProcessResponse</returns>
		public static ProcessResponseSign ltv(string id, byte[] bytesToLTV, string tsaCertificates, TSAProperties ltvTsaProperties, RevocationVerify ltvRevocationVerify, ref ResponseOcspCache ocspCache, string passwordPDF)
		{
			
			string[] certs =  Directory.GetFiles(tsaCertificates, "*.c*");

				List<Org.BouncyCastle.X509.X509Certificate> bcTsaCertificates = new List<Org.BouncyCastle.X509.X509Certificate>();
			X509Certificate cer;
			foreach (string source in certs)
			{
				cer = new X509Certificate(source);
				//Creo el certificado BouncyCastle
				bcTsaCertificates.Add(Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(cer));
			}
			
			ProcessResponseSign processResponse = new ProcessResponseSign();
			processResponse.Id = id;
			
			MessageResponse message = new MessageResponse();
			
			PdfReader reader = null;
			Stream os = new MemoryStream();
			PdfStamper stamper = null;

			try
			{
				if (passwordPDF != null)
				{
					ASCIIEncoding enc = new ASCIIEncoding();
					reader = new PdfReader(bytesToLTV, enc.GetBytes(passwordPDF));
				}
				else
				{
					reader = new PdfReader(bytesToLTV);
				}
				stamper = PdfStamper.CreateSignature(reader, os, '\x0000', null, true);
			}
			catch (DocumentException ex)
			{
				return ProcessResponseSign.getBadProcessResponse("S0700", ex);
			}
			catch (IOException ex)
			{
				return ProcessResponseSign.getBadProcessResponse("S0701", ex);
			}

			// Here the revocation data is added before the timestamp, in the same revision that
			// the timestamp then covers.
			LtvVerification v = stamper.LtvVerification;
			AcroFields fields = stamper.AcroFields;

			// The loop stops at the first signature that gets no revocation data; then, or with no
			// signatures, validate is false and the method reports S0717.
			bool validate = false;
			
			foreach (string name in fields.GetSignatureNames())
			{
				OcspClientBouncyCastle ocsp = null;
				CrlClientOffline offline = null;
				LtvVerification.Level levelvalid = LtvVerification.Level.OCSP_OPTIONAL_CRL; //default value to not null
				
				if (ltvRevocationVerify.Crl == true)
				{
					offline = new CrlClientOffline(ltvRevocationVerify.CrlPathDirectory);
					levelvalid = LtvVerification.Level.CRL;
				}
				
				if (ltvRevocationVerify.Ocsp == true)
				{
					ocsp = new OcspClientBouncyCastle();
					levelvalid = LtvVerification.Level.OCSP;
				}
				if (ltvRevocationVerify.Ocsp == true && ltvRevocationVerify.Crl == true)
				{
					levelvalid = LtvVerification.Level.OCSP_OPTIONAL_CRL;
				}
				
				try
				{
					validate = v.AddVerification(name, bcTsaCertificates, ocsp, offline, LtvVerification.CertificateOption.WHOLE_CHAIN, levelvalid, LtvVerification.CertificateInclusion.YES, ref ocspCache);
				}
				catch (Exception ex)
				{
					return ProcessResponseSign.getBadProcessResponse("S0715", ex);
				}
				if (!validate)
				{
					break;
				}
			}

			byte[] document;
			if (validate == true)
			{
				PdfSignatureAppearance sap = stamper.SignatureAppearance;

				try
				{
					Timestamp(sap, ltvTsaProperties, null);
				}
				catch (Exception ex)
				{
					return ProcessResponseSign.getBadProcessResponse("S0716", ex);
				}

				//Estampado previo para huella TSA

				document = null;
				try
				{
					document = ReadToEnd(os);
				}
				catch (IOException ex)
				{
					return ProcessResponseSign.getBadProcessResponse("S0711", ex);
				}
				
				processResponse.setExito(true);
				processResponse.setResultado(document);
			}
            else
            {
				// No document is returned in this case; only the S0717 message is added and
				// success is not set.
				message.setCodigo("S0717");
				message.setMensaje( SignException.getMessage("S0717"));

				processResponse.addMessage(message);

				return processResponse;
			}

			return processResponse;
		}

		
		/// <summary>
		/// Method for read all information of file
		/// </summary>
		/// <param name="stream">File</param>
		/// <returns>byte[] with data of file</returns>
		public static byte[] ReadToEnd(Stream stream)
		{
			// A seekable stream is read from the start and its position is restored afterwards,
			// even if reading throws.
			long originalPosition = 0;

			if(stream.CanSeek)
			{
				originalPosition = stream.Position;
				stream.Position = 0;
			}
	
			try
			{
				byte[] readBuffer = new byte[4096];
	
				int totalBytesRead = 0;
				int bytesRead;
	
				while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
				{
					totalBytesRead += bytesRead;
	
					// When the buffer is full, one byte is probed before growing. Example with
					// 5000 bytes: 4096 fill it, the probe gives byte 4097, the buffer doubles to
					// 8192, and the last 903 bytes follow.
					if (totalBytesRead == readBuffer.Length)
					{
						int nextByte = stream.ReadByte();
						if (nextByte != -1)
						{
							byte[] temp = new byte[readBuffer.Length * 2];
							Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
							Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
							readBuffer = temp;
							totalBytesRead++;
						}
					}
				}
	
				byte[] buffer = readBuffer;
				// The buffer is trimmed to the bytes read, so 5000 bytes come back as a 5000-byte
				// array.
				if (readBuffer.Length != totalBytesRead)
				{
					buffer = new byte[totalBytesRead];
					Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
				}
				return buffer;
			}
			finally
			{
				if(stream.CanSeek)
				{
					stream.Position = originalPosition;
				}
			}
		}
		
		/// <summary>
		/// Stamps the timestamp.
		/// </summary>
		/// <param name="sap">The sap.</param>
		/// <param name="tsa">The tsa.</param>
		/// <param name="signatureName">Name of the signature.</param>
		/// <exception cref="Exception">Not enough space</exception>
		public static void Timestamp(PdfSignatureAppearance sap, TSAProperties tsa, string signatureName)
		{
			// Bytes reserved for the timestamp token. /Contents stores them as hex between angle
			// brackets, so 20000 * 2 + 2 = 40002 characters are excluded from the digest.
			int contentEstimated = 20000;
			sap.AddDeveloperExtension(PdfDeveloperExtension.ESIC_1_7_EXTENSIONLEVEL5);
			// A zero-size rectangle on page 1 keeps the field invisible; a null name leaves the
			// field name to iText.
			sap.SetVisibleSignature(new Rectangle(0, 0, 0, 0), 1, signatureName);
			// ETSI.RFC3161 with type DocTimeStamp marks this as a document timestamp rather than a
			// signer's signature.
			PdfSignature dic = new PdfSignature(PdfName.ADOBE_PPKLITE, PdfName.ETSI_RFC3161);
			dic.Put(PdfName.TYPE, PdfName.DOCTIMESTAMP);
			sap.CryptoDictionary = dic;
			
			Dictionary<PdfName,int> exc = new Dictionary<PdfName, int>();
			exc[PdfName.CONTENTS] = contentEstimated * 2 + 2;
			sap.PreClose(exc);
			
			Stream s = sap.GetRangeStream();
			// The TSA stamps the digest of every byte outside /Contents; tsa.TSAAlgorithm must be
			// a name DigestUtilities recognises.
			IDigest messageDigest = DigestUtilities.GetDigest(tsa.TSAAlgorithm);
			byte[] buf = new byte[4096];
			
			int n;
			while ((n = s.Read(buf, 0, buf.Length)) > 0)
			{
				messageDigest.BlockUpdate(buf, 0, n);
			}
			
			byte[] bytesToStamp = new byte[messageDigest.GetDigestSize()];
			messageDigest.DoFinal(bytesToStamp, 0);
			
			tsa.setBytesToStamp(bytesToStamp, true);
			
			TimeStampObject timeStampObject = new TimeStampObject(tsa);
			
			ResponseTimeStamp respTSR = timeStampObject.stampObject();

			byte[] tsToken = respTSR.getResponseTSR().TSRStampToken;
			if (contentEstimated + 2 < tsToken.Length)
				throw new Exception("Not enough space");

			// The token goes into a zero-filled array of the reserved size, so the hex string
			// fills the gap reserved at PreClose.
			byte[] paddedSig = new byte[contentEstimated];

			Array.Copy(tsToken, 0, paddedSig, 0, tsToken.Length);

			PdfDictionary dic2 = new PdfDictionary();
			dic2.Put(PdfName.CONTENTS, new PdfString(paddedSig).SetHexWriting(true));

			// Close writes /Contents into the reserved gap and finishes the stamper.
			sap.Close(dic2);
		}
		#endregion
	}
}
