namespace MFEPGrpcServices;

/// <summary>
/// error_code values of the elevation provider's answers.
/// </summary>
public static class ErrorCode
{
    public const int NoError = 0;
}
