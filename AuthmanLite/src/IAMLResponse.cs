/*
 * Result of a script-side request: body, token and error details.
 */
namespace AuthmanLite
{
    public interface IAMLResponse
    {
        string Response { get; set; }

        string Token { get; set; }

        string ErrorCode { get; set; }

        string ErrorMsg { get; set; }
    }
}
