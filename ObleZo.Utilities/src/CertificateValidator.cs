using ObleZo.Utilities.Abstract;
using Quanero.Sharable.Common.Interface;

namespace ObleZo.Utilities;

public class CertificateValidator(IQuaneroProcessHelper processHelper) : ICertificateValidator
{
    private const string ExpectedCertName = "vallania";

    public bool ValidateCertificate(string filePath)
    {
        // The path is single-quoted so spaces and shell metacharacters reach pkgutil as one
        // argument.
        var (exitCode, stdOut, _) = processHelper.ExecCommand($"pkgutil --check-signature {ShellQuote(filePath)}");

        if (exitCode != 0 || string.IsNullOrEmpty(stdOut))
            return false;

        // Passes when the certificate chain, not the package line that echoes the path, names the
        // expected signer, in any letter case.
        var chainStart = stdOut.IndexOf("Certificate Chain:", StringComparison.Ordinal);
        return chainStart >= 0 && stdOut[chainStart..].Contains(ExpectedCertName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Each embedded quote becomes '\'' so the value stays one single-quoted shell word; null
    /// becomes ''.
    /// </summary>
    private static string ShellQuote(string value) => "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
}
