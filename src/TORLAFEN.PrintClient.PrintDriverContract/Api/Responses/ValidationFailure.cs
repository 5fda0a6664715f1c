/*
 * Describes one entry in a response's Faults list, filled from its JSON fields. ToString yields
 * only ErrorMessage. Severity is kept there as a string, separate from the Severity enum declared
 * beside it, whose values run 0 to 2.
 */
using System.Collections.Generic;

namespace TORLAFEN.PrintClient.Api.Responses
{
    public class ValidationFailure
    {
        public string PropertyName { get; set; }
        public string ErrorMessage { get; set; }
        public object AttemptedValue { get; set; }
        public object CustomState { get; set; }
        public string Severity { get; set; }
        public string ErrorCode { get; set; }
        public Dictionary<string, object> FormattedMessagePlaceholderValues { get; set; }

        public override string ToString()
        {
            return ErrorMessage;
        }
    }

    public enum Severity
    {
        Error,

        Warning,

        Info
    }
}
