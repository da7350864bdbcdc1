/*
 * Contract that reports whether the certificate at a file path passes validation.
 */
namespace ObleZo.Utilities.Abstract
{
    public interface ICertificateValidator
    {
        bool ValidateCertificate(string filePath);
    }
}
