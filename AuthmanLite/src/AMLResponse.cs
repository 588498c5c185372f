/*
 * Settable reply record of response text, token, error code and error message, all strings.
 */
using System;

namespace AuthmanLite
{
    public class AMLResponse : IAMLResponse
    {
        public string Response { get; set; }
        public string Token { get; set; }
        public String ErrorCode { get; set; }
        public String ErrorMsg { get; set; }
    }
}
