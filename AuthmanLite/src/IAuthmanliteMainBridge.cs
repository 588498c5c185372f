/*
 * Contract for the main bridge's script-facing and host-facing members. SetResponse,
 * SetLoggedOnState, AuthmanLiteReady and similar receive results from script. Encrypt, Decrypt and
 * DecryptV2 return their values directly. SendReceive, LogOff, ClearStorage and the other requests
 * take an id and return nothing, so a later response can be matched to its request by that id.
 * DecryptV2 takes a single JSON string instead of separate arguments.
 */
namespace AuthmanLite
{
    public interface IAuthmanliteMainBridge
    {
        void fetchWithCallback(string callBackId, string inputJSON);

        void openChildTab(string url, string refUri, string webViewType = "", string cookies = "");

        void SetResponse(string amlResponseReceived);

        void SetResponseWithToken(string amlResponseReceived);

        void SetLoggedOffComplete(string id);

        void WriteAMLTrace(string traceKind, string message);

        string Encrypt(string storeConfigUrl, string token);

        string Decrypt(string storeConfigUrl, string token);

        string DecryptV2(string jsonParams);

        void SetLoggedOnState(string id, string response);

        void AuthmanLiteReady();

        void RefreshTokenFlowTriggered(string referenceUri, string id);

        void IsLoggedOnToAuthService(string tokenServiceUrl, string id);

        void InformAMLAboutExit(string stateContext, string referenceUri, string webViewType);

        void ClearStorage(string id);

        void LogOff(string id, string referenceUri);

        void SendReceiveWithToken(string requestParams, string body, string headers, string id);

        void SendReceive(string requestParams, string body, string headers, string id);

        void SetStoreConfiguration(string accountInfo);
    }
}
