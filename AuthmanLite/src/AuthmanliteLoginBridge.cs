/*
 * Answers calls from login-page script, where the controller exposes this object as external. One
 * call ends the login page as a successful login. The device id calls read or store a JSON string
 * through the device id helper, and reads are returned to the page asynchronously.
 */
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Browsers;
using Dazzle.Logger;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;

namespace AuthmanLite
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AuthmanliteLoginBridge: IAuthmanLiteLoginBridge
    {
        IAuthmanLiteController _parent;
        ICallsToJavascript _authmanliteView_comms;
        private IDeviceIdHelper _deviceIdHelper;

        public AuthmanliteLoginBridge(IAuthmanLiteController parent, ICallsToJavascript authmanliteView_comms, IDeviceIdHelper deviceIdHelper)
        {
            this._parent = parent;
            this._authmanliteView_comms = authmanliteView_comms;
            this._deviceIdHelper = deviceIdHelper;
        }
        public void obrotroExitWebview(string stateContext)
        {
            _parent.ExitLoginPage(stateContext, LoginPageAction.LoggedIn);
        }
        /// <summary>
        /// The page's callbackId travels back with the JSON so ctxs_getDeviceId_complete can match
        /// the reply to its call.
        /// </summary>
        public void getDeviceId(UInt64 callbackId)
        {
            var deviceId = this._deviceIdHelper.FetchDeviceIdJson();
            this._authmanliteView_comms.invokeScriptAsync("ctxs_getDeviceId_complete", new object[] { callbackId, deviceId});
        }
        public void saveDeviceId(UInt64 callbackId, string deviceId)
        {
            this._deviceIdHelper.StoreDeviceIdJson(deviceId);
        }
    }
}
