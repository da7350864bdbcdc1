/*
 * An immutable pair of a type and a message. Both are set only by the constructor and may be null.
 */
using System;

namespace ObleZo.Utilities.Model
{
    public class AuditReport
    {
        public string? Type { get; }
        public string? Message { get; }

        public AuditReport(string? type, string? message)
        {
            Type = type;
            Message = message;
        }
    }
}
