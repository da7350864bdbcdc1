/*
 * Instance scope, per user or system-wide; USER is the zero default.
 */
namespace ObleZo.Utilities.Enums;

public enum InstanceScope
{
    USER,
    SYSTEM
}
