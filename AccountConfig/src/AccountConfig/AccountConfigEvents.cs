/*
 * Event-argument classes that carry a request id and the payload for one controller flow: accounts
 * lists, cloud or custom-portal provider results, discovery refresh, and add-without-UI errors.
 * They hold data only, with no behavior.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace AccountConfig
{
    public class GetAccountsEventArgs : EventArgs
    {
        public string Id;
        public AccountConfigCallbackResponse AccountsString;
    }

    public class SwitchProviderEventArgs : EventArgs
    {
        public string Id;
    }
    
    public class AddAccountWithoutUIErrorEventArgs : EventArgs
    {
        public string StoreUrl;
    }

    public class AddNewCloudProviderEventArgs : EventArgs
    {
        public string Id;
        public IDictionary<string, string> DiscoveryEndpointsJson;
        public IDictionary<string, string> RoamingAccountsEndpointsJson;
        public string RawRoamingAccountsResponse;
        public JToken IdpClientConfig;
        public AccountConfigCallbackResponse CallbackResponse;
    }

    public class AddNewCustomPortalProviderEventArgs : EventArgs
    {
        public string Id;
        public string Url;
        public AccountConfigCallbackResponse CallbackResponse;
    }

    public class GetRefereshDiscoveryDocEventArgs : EventArgs
    {
        public string Id;
        public string DiscoveryUrl;
        /// <summary>
        /// Lets the refresh handler complete the request through the request context's response and
        /// GotResponse.
        /// </summary>
        public IAccountConfigRequestContext ReqContext;
    }
}
