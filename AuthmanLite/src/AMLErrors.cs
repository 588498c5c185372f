/*
 * Numeric error codes; the controller reports an aborted request by putting the member name, not
 * its number, into ErrorCode.
 */
namespace AuthmanLite
{
    public class AMLErrors
    {
        public enum AuthmanliteErrorCodes
        {
            AML_REQUEST_ABORTED = -1,
            AM_AUTH_RESULT_INTERACTION_NOT_ALLOWED = 6,
            AM_AUTH_RESULT_CANCELLED_BY_USER = 8,
            AML_START_URL_REQUEST_EXCEPTION = 40,
            AML_REQUEST_TOKEN_RESPONSE_PARSE_ERROR= 41,
            AML_SECONDARY_TOKEN_FETCH_FAIL= 42,
            AML_PRIMARY_TOKEN_FETCH_FAIL = 43,
            AML_INVALID_INPUT = 44,
            AML_INSUFFICIENT_STORAGE_SPACE = 45,
            AML_POSSIBLE_AUTH_DOMAIN_CHANGE = 46,
            AML_SILENT_LOGIN_FAILURE = 49
        }       
    }
}
