/*
 * Base reply for every endpoint: a success flag and any validation faults.
 */
using System.Collections.Generic;

namespace TORLAFEN.PrintClient.Api.Responses
{
    public class Response
    {
        public List<ValidationFailure> Faults { get; set; }
        public bool IsSuccess { get; set; }
    }
}
