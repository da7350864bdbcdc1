namespace Quanero.Sharable.Common.Enums;

/// <summary>
/// The platforms the product runs on. Every system other than Windows counts as MAC.
/// </summary>
public enum PLATFORM
{
    MAC,
    WIN
}

public enum CPU_ARCH
{
    X64,
    ARM64
}

public enum InstanceScope
{
    USER
}

/// <summary>
/// The environment a build is made for; it picks the embedded configuration file.
/// </summary>
public enum BUILD_ENVIRONMENT
{
    PRODUCTION
}
