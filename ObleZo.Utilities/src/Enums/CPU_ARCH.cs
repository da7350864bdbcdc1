/*
 * Four CPU architectures: INTEL and ARM, each with a 64-bit variant.
 */
namespace ObleZo.Utilities.Enums;

public enum CPU_ARCH
{
    INTEL,
    INTEL64,
    ARM,
    ARM64
}
