/*
 * Callbacks for stages of a signing run: before authentication, its success or failure, and when
 * signing and timestamping finish.
 */
namespace co.com.lorvoro.sign.interoperabilidad
{
    public interface SignProcessListener
    {
        void OnBeforeRequestAuthentication();

        void OnAuthenticationSuccess();

        void OnAuthenticationFailed();

        void OnSignFinished(SignatureParameters signatureParameters);

        void OnTimestampFinished(SignatureParameters signatureParameters);
    }
}
