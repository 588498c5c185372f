/*
 * Bridges the host and the AML script side in both directions. Calls coming from script
 * (responses, log-off and logged-on results, readiness, refresh, traces, encryption) are parsed
 * where needed and handed to the injected controller. Host requests become named script calls
 * through SendtoAuthmanLite, which holds them on the controller's ready event until the script
 * side reports ready. Every outgoing call ends in InvokeScriptOnAML, which logs failures instead
 * of throwing. Encryption and decryption build their entropy from a store URL and one fixed GUID
 * shared by all instances.
 */
using Dazzle;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Browsers;
using Dazzle.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ICryptography = Dazzle.BaseClassLibrary.ICryptography;

namespace AuthmanLite
{
    /// <summary>
    /// Exposed to COM with an automatically generated dual class interface, so COM clients can call
    /// the public members by name or through a vtable.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AuthmanliteMainBridge : IAuthmanliteMainBridge
    {
        protected ICallsToJavascript callsToJs;
        private IAuthmanLiteController parent = null;
        /// <summary>
        /// Fixed GUID shared by all instances; its string form is the second input to every entropy
        /// derivation below, so changing it changes the entropy used for every token.
        /// </summary>
        private static Guid guid = new Guid("{A40567CE-15E0-4000-85B7-89E22158F19C}");
        private ICryptography cryptography;

        public AuthmanliteMainBridge(IAuthmanLiteController parent, ICallsToJavascript callsToJavascript, ICryptography cryptography)
        {
            this.callsToJs = callsToJavascript;
            this.parent = parent;
            this.cryptography = cryptography;
            // Copies the configured dialog description into a static on ProxyAuthManager, so each
            // new bridge overwrites the shared value.
            ProxyAuthManager.AuthDialogDescription = Config.AuthDialogDescription;
        }

        /// <summary>
        /// Awaits the HTTP fetch described by inputJSON, serializes the resulting dictionary and
        /// calls the script's fetchComplete with callBackId so the reply can be matched to its
        /// request; it goes straight to InvokeScriptOnAML, skipping the readiness check.
        /// </summary>
        public async void fetchWithCallback(string callBackId, string inputJSON)
        {
            Dictionary<string, object> result = await HTTPFetch.Fetch(inputJSON);
            InvokeScriptOnAML("fetchComplete", callBackId, JsonConvert.SerializeObject(result));
        }

        public void openChildTab(string url, string refUri, string webViewType = "", string cookies = "")
        {
            parent.ShowLoginWindow(url, refUri, webViewType);
        }

        public void SetResponse(string amlResponseReceived)
        {
            // Stays empty if the JSON has no readable id; ParseResponseFromAML fills it through
            // ref.
            string requestId = string.Empty;
            AMLResponse amlResponseObj = ParseResponseFromAML(amlResponseReceived, ref requestId);
            parent.SetResponse(requestId, amlResponseObj);
        }

        public void SetResponseWithToken(string amlResponseReceived)
        {
            string requestId = string.Empty;
            // Also reads the token field; if it is missing the parse stops there, leaving Token
            // and the error fields unset.
            AMLResponse amlResponseObj = ParseResponseFromAML(amlResponseReceived, ref requestId, true);
            parent.SetResponse(requestId, amlResponseObj);
        }

        public void SetLoggedOffComplete(string id)
        {
            parent.SetLoggedOffComplete(id);
        }

        public void WriteAMLTrace(string traceKind, string message)
        {
            try
            {
                // If traceKind names no TraceKind member, TryParse leaves the default value, so
                // the message is still written with that kind.
                Enum.TryParse(traceKind, out TraceKind parsedTraceKind);

                Tracer.AMLJS.Trace(parsedTraceKind, message);
            }
            catch (Exception e)
            {
                Tracer.AMLJS.Trace($"Error writing AML trace for request with length : {message.Length} ; Error : {e.Message}");
            }
        }

        public string Encrypt(string storeConfigUrl, string token)
        {
            // Decrypt builds the entropy the same way, so decryption needs the same storeConfigUrl
            // that was passed here.
            return cryptography.Encrypt(token, cryptography.GenerateEntropy(storeConfigUrl, guid.ToString()));
        }

        public string Decrypt(string storeConfigUrl, string token)
        {
            return cryptography.Decrypt(token, cryptography.GenerateEntropy(storeConfigUrl, guid.ToString()));
        }

        public string DecryptV2(string param)
        {
            DecryptV2Params decryptV2Params = JsonConvert.DeserializeObject<DecryptV2Params>(param);
            string storeConfigUrl = decryptV2Params.referenceUri;
            string token = decryptV2Params.token;
            string protectionMode = decryptV2Params.protectionMode;
            // The mode is compared by enum name ignoring case, so "dpapi" selects the DPAPI
            // branch; an empty, null or unknown mode falls through to the injected cryptography.
            if (!string.IsNullOrEmpty(protectionMode) && protectionMode.Equals(Enum.GetName(typeof(ProtectionMode), ProtectionMode.DPAPI), StringComparison.OrdinalIgnoreCase))
            {
                ICryptography tempCryptography = new Cryptography(ProtectionMode.DPAPI);
                // A fresh Cryptography with the requested mode does the decryption, but the
                // entropy still comes from the injected instance, built exactly as in Encrypt and
                // Decrypt.
                return tempCryptography.Decrypt(token, cryptography.GenerateEntropy(storeConfigUrl, guid.ToString()));
            }
            else if (!string.IsNullOrEmpty(protectionMode) && protectionMode.Equals(Enum.GetName(typeof(ProtectionMode), ProtectionMode.NoProtection), StringComparison.OrdinalIgnoreCase))
            {
                ICryptography tempCryptography = new Cryptography(ProtectionMode.NoProtection);
                return tempCryptography.Decrypt(token, cryptography.GenerateEntropy(storeConfigUrl, guid.ToString()));
            }

            return cryptography.Decrypt(token, cryptography.GenerateEntropy(storeConfigUrl, guid.ToString()));
        }

        public void SetLoggedOnState(string id, string response)
        {
            parent.SetLoggedOnState(id, response);
        }

        public void AuthmanLiteReady()
        {
            parent.AuthmanLiteReady();
        }

        public void RefreshTokenFlowTriggered(string referenceUri, string id)
        {
            parent.RefreshTokenFlowTriggered(referenceUri, id);
        }

        public void SendReceive(string requestParams, string body, string headers, string id)
        {
            // The host's SendReceive maps to the script function authStart.
            SendtoAuthmanLite("authStart", requestParams, body, headers, id);
        }

        public void SendReceiveWithToken(string requestParams, string body, string headers, string id)
        {
            SendtoAuthmanLite("SendReceiveWithToken", requestParams, body, headers, id);
        }

        public void IsLoggedOnToAuthService(string tokenServiceUrl, string id)
        {
            // The script receives id first and the token service URL second, the reverse of this
            // method's parameters.
            SendtoAuthmanLite("isLoggedOnToAMLService", id, tokenServiceUrl);
        }

        public void InformAMLAboutExit(string stateContext, string referenceUri, string webViewType)
        {
            SendtoAuthmanLite("ctxs_exit_webview", stateContext, referenceUri, webViewType);
        }

        public void ClearStorage(string id)
        {
            SendtoAuthmanLite("clearStorage", id);
        }

        public void LogOff(string id, string referenceUri)
        {
            SendtoAuthmanLite("handleLogOffForStore", id, referenceUri);
        }

        public void SetStoreConfiguration(string accountInfo)
        {
            SendtoAuthmanLite("setStoreConfiguration", accountInfo);
        }

        /// <summary>
        /// Reads id, URLResponse and the optional fields from the script's JSON. Any failure is
        /// traced and the partly filled response returned: for {"id":"7","URLResponse":"ok"} with
        /// includeToken true, the missing token throws after id is "7" and Response is "ok", so
        /// those are kept and Token stays unset.
        /// </summary>
        private static AMLResponse ParseResponseFromAML(string amlResponseReceived, ref string id, bool includeToken = false)
        {
            AMLResponse amlResponse = new AMLResponse();
            try
            {
                var jsonObject = JObject.Parse(amlResponseReceived);
                id = jsonObject["id"].ToString();
                amlResponse.Response = jsonObject["URLResponse"].ToString();
                if (includeToken)
                {
                    amlResponse.Token = jsonObject["token"].ToString();
                }
                // errorCode and errorMessage are optional and copied only when present.
                if (jsonObject["errorCode"] != null)
                {
                    amlResponse.ErrorCode = jsonObject["errorCode"].ToString();
                }
                if (jsonObject["errorMessage"] != null)
                {
                    amlResponse.ErrorMsg = jsonObject["errorMessage"].ToString();
                }
            }
            catch (Exception ex)
            {
                Tracer.AML.Trace("Exception occurred while parsing the JSON from AML: " + ex.ToString() + " ");
            }
            return amlResponse;
        }

        /// <summary>
        /// Calls the script at once if the controller reports readiness; otherwise subscribes a
        /// handler that makes the same call with the captured name and args when
        /// AuthmanLiteReadyEvent is raised.
        /// </summary>
        private void SendtoAuthmanLite(string name, params string[] args)
        {
            if (parent.IsAuthmanLiteReady)
            {
                InvokeScriptOnAML(name, args);
            }
            else
            {
                parent.AuthmanLiteReadyEvent += (sender1, e1) => InvokeScriptOnAML(name, args);
            }
        }

        /// <summary>
        /// Errors thrown by the script call are logged with the script name and not passed on to
        /// the caller.
        /// </summary>
        private void InvokeScriptOnAML(string name, params string[] args)
        {
            try
            {
                callsToJs.invokeScriptAsync(name, args);
            }
            catch (Exception e)
            {
                Tracer.Web.Error(e, $"Error calling web script Script Name: {name}");
            }
        }
    }

    /// <summary>
    /// Shape of the JSON string DecryptV2 deserializes; referenceUri serves as the store URL for
    /// the entropy.
    /// </summary>
    public class DecryptV2Params
    {
        public string referenceUri;
        public string token;
        public string protectionMode;
    }
}
