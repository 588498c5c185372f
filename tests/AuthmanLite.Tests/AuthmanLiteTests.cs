/*
 * Tests the auth bridges against a mocked controller and a ScriptPage that records script calls.
 * The main bridge parses the script's JSON answers for the controller and holds its script calls
 * until the ready event. It also protects tokens per store through Cryptography in a given mode.
 * The login bridge keeps the device id in a file, and fetchWithCallback is answered by a loopback
 * listener. Each test gets a fresh mock and page. The static constructor points the XDG folders at
 * a temporary root, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Tests;
using Moq;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AuthmanLite.Tests
{
    /// <summary>
    /// The user's folders (device id, DPAPI keys) lie under a temporary XDG_DATA_HOME and
    /// XDG_CONFIG_HOME, set before anything reads them, and are removed at the end.
    /// </summary>
    public class AuthmanLiteTests : IDisposable
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "authmanlite-tests-" + Guid.NewGuid());

        /// <summary>
        /// Runs before the first instance, so the device id and key files land under the temporary
        /// root.
        /// </summary>
        static AuthmanLiteTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        }

        /// <summary>
        /// xUnit makes a new instance per test, so calls and setups never carry over between tests.
        /// </summary>
        private readonly Mock<IAuthmanLiteController> controller = new Mock<IAuthmanLiteController>();
        private readonly ScriptPage page = new ScriptPage();

        public void Dispose()
        {
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }

        private AuthmanliteMainBridge MainBridge(ProtectionMode mode = ProtectionMode.Enabled)
        {
            // SetupProperty makes IsAuthmanLiteReady a settable property that starts true, so the
            // bridge's calls reach the page at once.
            controller.SetupProperty(c => c.IsAuthmanLiteReady, true);
            return new AuthmanliteMainBridge(controller.Object, page, new Cryptography(mode));
        }

        [Fact]
        public void ScriptAnswersAreParsedAndHandedToTheController()
        {
            var bridge = MainBridge();
            var answers = new List<(string Id, IAMLResponse Response)>();
            // Records every id and response the bridge hands to SetResponse, in order.
            controller.Setup(c => c.SetResponse(It.IsAny<string>(), It.IsAny<IAMLResponse>())).Callback<string, IAMLResponse>((id, r) => answers.Add((id, r)));

            bridge.SetResponse("{\"id\":\"1\",\"URLResponse\":\"<html/>\",\"errorCode\":\"43\",\"errorMessage\":\"no token\"}");
            bridge.SetResponseWithToken("{\"id\":\"2\",\"URLResponse\":\"ok\",\"token\":\"t0k\"}");
            // Text that isn't JSON still reaches the controller, with an empty id and a null
            // response.
            bridge.SetResponse("not json");
            bridge.SetResponseWithToken("{\"id\":\"3\",\"URLResponse\":\"no token\"}");

            // errorCode stays the string "43", and a missing token is null.
            Assert.Equal(("1", "<html/>", null, "43", "no token"), (answers[0].Id, answers[0].Response.Response, answers[0].Response.Token, answers[0].Response.ErrorCode, answers[0].Response.ErrorMsg));
            Assert.Equal(("2", "ok", "t0k", null), (answers[1].Id, answers[1].Response.Response, answers[1].Response.Token, answers[1].Response.ErrorCode));
            Assert.Equal(("", null), (answers[2].Id, answers[2].Response.Response));
            Assert.Equal(("3", "no token", null), (answers[3].Id, answers[3].Response.Response, answers[3].Response.Token));

            bridge.SetLoggedOnState("4", "True");
            bridge.RefreshTokenFlowTriggered("https://store.example", "5");
            controller.Verify(c => c.SetLoggedOnState("4", "True"));
            controller.Verify(c => c.RefreshTokenFlowTriggered("https://store.example", "5"));
        }

        [Fact]
        public void SendsAreQueuedUntilReadyAndCallTheirScriptFunctions()
        {
            // Not ready, with protection disabled, so the first three calls are held.
            controller.SetupProperty(c => c.IsAuthmanLiteReady, false);
            var bridge = new AuthmanliteMainBridge(controller.Object, page, new Cryptography(ProtectionMode.Disabled));

            bridge.SendReceive("params", "body", "headers", "1");
            bridge.SendReceiveWithToken("params", "body", "headers", "2");
            bridge.IsLoggedOnToAuthService("https://token.example", "3");
            Assert.Empty(page.Calls);
            // Raising the event flushes the held calls in order even though the property is still
            // false. It is set true afterwards so the later calls go straight through.
            controller.Raise(c => c.AuthmanLiteReadyEvent += null, EventArgs.Empty);

            controller.Object.IsAuthmanLiteReady = true;
            bridge.InformAMLAboutExit("state", "https://store.example", "login");
            bridge.ClearStorage("4");
            bridge.LogOff("5", "https://store.example");
            bridge.SetStoreConfiguration("{}");

            // Names and argument order are the script's: SendReceive becomes authStart, and
            // isLoggedOnToAMLService takes the id before the URL.
            Assert.Equal(new[]
            {
                "authStart(params|body|headers|1)",
                "SendReceiveWithToken(params|body|headers|2)",
                "isLoggedOnToAMLService(3|https://token.example)",
                "ctxs_exit_webview(state|https://store.example|login)",
                "clearStorage(4)",
                "handleLogOffForStore(5|https://store.example)",
                "setStoreConfiguration({})",
            }, page.Calls);
        }

        [Fact]
        public void TokensAreProtectedPerStoreAndDecryptedByTheNamedMode()
        {
            var bridge = MainBridge(ProtectionMode.Enabled);
            // The store URI is part of the protection, so decrypting with another store's URI
            // throws.
            string cipher = bridge.Encrypt("https://store.example", "secret");
            Assert.NotEqual("secret", cipher);
            Assert.Equal("secret", bridge.Decrypt("https://store.example", cipher));
            Assert.Throws<CryptographicException>(() => bridge.Decrypt("https://other.example", cipher));

            string V2(string token, string mode) => new JObject { ["referenceUri"] = "https://store.example", ["token"] = token, ["protectionMode"] = mode }.ToString();
            // The V2 form names its mode. "dpapi" and an empty mode both decrypt, and
            // "NoProtection" returns the token unchanged.
            Assert.Equal("secret", bridge.DecryptV2(V2(cipher, "dpapi")));
            Assert.Equal("secret", bridge.DecryptV2(V2(cipher, "")));
            Assert.Equal("plain", bridge.DecryptV2(V2("plain", "NoProtection")));

            var unprotected = MainBridge(ProtectionMode.Disabled);
            // With protection disabled, Encrypt returns the plain text. DecryptV2 still decrypts
            // when the mode is "DPAPI" in any case, and returns the token as given for an unknown
            // mode.
            Assert.Equal("secret", unprotected.Encrypt("https://store.example", "secret"));
            Assert.Equal("secret", unprotected.DecryptV2(V2(cipher, "DPAPI")));
            Assert.Equal(cipher, unprotected.DecryptV2(V2(cipher, "unknown")));
        }

        [Fact]
        public void RequestContextWaitsOrCompletesItsTask()
        {
            var blocking = new AMLRequestContext(true);
            // A blocking context has no completion task, so this returns null.
            Assert.Null(blocking.WaitForResponseCompletion());
            var answer = new AMLResponse { Response = "done" };
            Task.Run(() => { Thread.Sleep(100); blocking.Response = answer; blocking.GotResponse(); });
            blocking.WaitForResponse();
            Assert.Same(answer, blocking.Response);

            // Non-blocking: WaitForResponse returns at once, GotResponse completes the task with
            // the same object, and a second GotResponse throws.
            var task = new AMLRequestContext(false) { Response = answer };
            task.WaitForResponse();
            task.GotResponse();
            Assert.Same(answer, task.WaitForResponseCompletion().Result);
            Assert.Throws<InvalidOperationException>(() => task.GotResponse());
        }

        [Fact]
        public void LoginBridgeKeepsTheDeviceIdAndExitsAsLoggedIn()
        {
            var bridge = new AuthmanliteLoginBridge(controller.Object, page, new DeviceIdHelper());
            // Before anything is saved, the answer is empty. After saving, it is the saved JSON,
            // and the file lies under the temporary data folder.
            bridge.getDeviceId(1);
            bridge.saveDeviceId(2, "{\"deviceId\":\"d-1\"}");
            bridge.getDeviceId(3);
            Assert.Equal(new[] { "ctxs_getDeviceId_complete(1|)", "ctxs_getDeviceId_complete(3|{\"deviceId\":\"d-1\"})" }, page.Calls);
            Assert.True(File.Exists(Path.Combine(Root, "data", "Obrotro", "Dazzle", "DeviceId.json")));

            // Exiting the webview tells the controller the login page ended as LoggedIn.
            bridge.obrotroExitWebview("state");
            controller.Verify(c => c.ExitLoginPage("state", LoginPageAction.LoggedIn));
        }

        [Fact]
        public void FetchWithCallbackAnswersTheScript()
        {
            var bridge = MainBridge();
            int port = ScriptPage.FreeLoopbackPort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // Replies 204 to one request and echoes its method in X-Answer.
                Task.Run(() =>
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = 204;
                    context.Response.Headers["X-Answer"] = context.Request.HttpMethod;
                    context.Response.Close();
                });
                bridge.fetchWithCallback("cb1", $"{{\"url\":\"http://127.0.0.1:{port}/token\",\"method\":\"PUT\"}}");
                // The answer arrives on another thread; this waits up to about 10 s for the first
                // page call.
                for (int i = 0; i < 100 && page.Calls.Count == 0; i++) Thread.Sleep(100);
            }

            string call = page.Calls.Single();
            Assert.StartsWith("fetchComplete(cb1|", call);
            // The JSON ends in '}', so TrimEnd removes only the call's closing parenthesis.
            JObject result = JObject.Parse(call.Substring("fetchComplete(cb1|".Length).TrimEnd(')'));
            Assert.Equal(204, (int)result["status"]);
            Assert.Equal("PUT", (string)result["headers"]["X-Answer"]);
        }
    }
}
