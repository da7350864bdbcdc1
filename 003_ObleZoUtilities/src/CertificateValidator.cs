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
        var (_, stdOut, _) = processHelper.ExecCommand($"pkgutil --check-signature {ShellQuote(filePath)}");

        if (string.IsNullOrEmpty(stdOut))
            return false;

        // Passes whenever the expected name appears anywhere in the output, in any letter case.
        return stdOut.Contains(ExpectedCertName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Each embedded quote becomes '\'' so the value stays one single-quoted shell word; null
    /// becomes ''.
    /// </summary>
    private static string ShellQuote(string value) => "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
}
