/*
 * Tests the account-configuration side from the page bridge down to its helpers. The bridge
 * forwards the page's calls to a mocked controller and queues its own script calls until the
 * module is ready. Its fetch is answered by a loopback HttpListener. Account info, registry
 * account ids, request contexts, callback payloads, migration checks read from an admin settings
 * file, certificate chains and config-store choice are checked directly. The tests share the
 * static ready flag and event, the registry and the environment, so parallel runs are turned off.
 * Dispose puts the static state back to not ready with no handlers and removes what the test made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AccountMigration;
using Analytics;
using Dazzle;
using Dazzle.Logger;
using Dazzle.Tests;
using Dazzle.Model;
using Microsoft.Win32;
using Moq;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AccountConfig.Tests
{
    /// <summary>
    /// The user's folders lie under a temporary XDG_DATA_HOME, set before anything reads them; the
    /// registry keys made here are removed at the end.
    /// </summary>
    public class AccountConfigTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per run keeps this folder apart from any other run's. It is static so the
        /// static constructor can point XDG_DATA_HOME at it.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "accountconfig-tests-" + Guid.NewGuid());
        /// <summary>
        /// A base64 certificate that the system bundle does not chain to;
        /// CertificateChainIsTrustedOnlyUpToAKnownRoot expects CHAIN_NOT_TRUSTED for it.
        /// </summary>
        private const string UntrustedCertificate = "MIICEDCCAXmgAwIBAgIUN1/F4l3mVTkN8IDPJ8pCFNEVd+gwDQYJKoZIhvcNAQELBQAwGTEXMBUGA1UEAwwOdW50cnVzdGVkLnRlc3QwIBcNMjYxMjE0MDEwODUyWhgPMjEyNjExMjAwMTA4NTJaMBkxFzAVBgNVBAMMDnVudHJ1c3RlZC50ZXN0MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDJT4Pnz+O3dtmGnytFFNuDmYvc7NpR7TmlWCrQwXsfFCCLHZY7XurJamB1ByGDdXUh49n5FqlVzpWeYkqEqnYUPjAf4lvksbTfddJvwEpoDtWwwwwxBGAbUXVeIIZpUnk10UmNwq6PKU0Zrmw+SpWTPUMsPflApXaJLc/7X1Q90QIDAQABo1MwUTAdBgNVHQ4EFgQUybI+iSxU6oguNR8/CUEluFUmPJwwHwYDVR0jBBgwFoAUybI+iSxU6oguNR8/CUEluFUmPJwwDwYDVR0TAQH/BAUwAwEB/zANBgkqhkiG9w0BAQsFAAOBgQDCIDbVSU3MeCW/aDCBukJ/1nSnuGB/myViTk5WD76CgJz2Gfy0+gCdbrPuXMgWT9ylPhl5FpBGInimH3QYHYblmyD7iKL/LuV4Lg0ZzwaxMMJqWWGstUy5ZB6TOReP0DyoWdFWaTU2kOVq/9Iow4gE0WpSf+Z1OR1ikYnBPd8n8Q==";

        /// <summary>
        /// Runs once, before the first instance is made, so every test already sees the temporary
        /// data folder.
        /// </summary>
        static AccountConfigTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so this records per test whether the key was
        /// there before. Dispose then deletes it only when the test itself created it.
        /// </summary>
        private readonly bool hadUserKey = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro") != null;

        public void Dispose()
        {
            if (!hadUserKey)
            {
                // Passing false makes the delete a no-op when the key is absent instead of
                // throwing.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro", false);
                // Removes the Software parent as well, but only when nothing else is left under
                // it.
                if (Registry.CurrentUser.OpenSubKey("Software")?.SubKeyCount == 0) Registry.CurrentUser.DeleteSubKey("Software", false);
            }
            // Later tests start with the module not ready, which
            // BridgeQueuesScriptCallsUntilTheModuleIsReady needs so that its first calls are held.
            AccountConfigController.IsAccountConfigReady = false;
            // An event can't be cleared from outside its class, so the private static field
            // holding the handlers is set to null through reflection. This drops the bridges that
            // earlier tests subscribed.
            typeof(AccountConfigController).GetField("AccountConfigReadyEvent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }

        /// <summary>
        /// What AccountConfigController.AccountConfigReady raises once the page's module is ready.
        /// </summary>
        private static void RaiseAccountConfigReady()
        {
            // Reads the handler delegate from that same private field and invokes it. When no
            // bridge has subscribed the field is null and nothing runs.
            var ready = (EventHandler)typeof(AccountConfigController).GetField("AccountConfigReadyEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ready?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// SetupAllProperties makes settable properties keep what is assigned, so the
        /// WSMigrationStatus and WSMigrationUrl set in the migration test stick. It is called
        /// before the specific setups, which fix the config URL, the service record id and the
        /// cloud flag.
        /// </summary>
        private static Mock<IProvider> Provider(string configUrl, string serviceRecordId, bool cloud = false)
        {
            var provider = new Mock<IProvider>();
            provider.SetupAllProperties();
            provider.SetupGet(p => p.ConfigURL).Returns(configUrl);
            provider.SetupGet(p => p.ServiceRecordId).Returns(serviceRecordId);
            provider.Setup(p => p.IsCloudAccount()).Returns(cloud);
            return provider;
        }

        [Fact]
        public void BridgeHandsThePageCallsToTheController()
        {
            var controller = new Mock<IAccountConfigController>();
            // The bridge gets the mocked controller and a ScriptPage that records script calls;
            // the third argument isn't used here.
            var bridge = new AccountConfigBridge(controller.Object, new ScriptPage(), null);

            bridge.accountConfigReady();
            bridge.getAccounts("1");
            bridge.startLegacyStoreFlow("2", "{\"url\":\"https://store.example\"}");
            bridge.addSelectedAccount("3", "account");
            bridge.onRefreshComplete("4", "response");
            bridge.validateConfigSettings("5", "{}");
            // The page passes one JSON string, and the bridge splits its EventName and
            // PerfTimeStamp into the two controller arguments verified below.
            bridge.performanceMeasure("{\"EventName\":\"AddAccountFlow_Started\",\"PerfTimeStamp\":\"1000\"}");
            bridge.continueMigration();
            bridge.skipMigration();

            // Some page names differ from the controller's: onRefreshComplete goes to
            // OnDiscoveryRefreshComplete, continueMigration to AddNewWSAccount and skipMigration
            // to SkipWSMigration.
            controller.Verify(c => c.AccountConfigReady());
            controller.Verify(c => c.GetAccounts("1"));
            controller.Verify(c => c.StartLegacyStoreFlow("2", "{\"url\":\"https://store.example\"}"));
            controller.Verify(c => c.AddSelectedAccount("3", "account"));
            controller.Verify(c => c.OnDiscoveryRefreshComplete("4", "response"));
            controller.Verify(c => c.ValidateConfigSettings("5", "{}"));
            controller.Verify(c => c.PerformanceMeasure("AddAccountFlow_Started", "1000"));
            controller.Verify(c => c.AddNewWSAccount());
            controller.Verify(c => c.SkipWSMigration());
        }

        [Fact]
        public void PageTraceWithoutALevelIsLoggedAtInfo()
        {
            var bridge = new AccountConfigBridge(new Mock<IAccountConfigController>().Object, new ScriptPage(), null);
            // The JSON has no level field, so the expected trace line falls back to Info.
            bridge.writeTrace("{\"message\":\"no level\"}");
            Assert.Contains("[AccountConfigJS] Info: no level", File.ReadAllText(Tracer.TraceFile));
        }

        [Fact]
        public void BridgeQueuesScriptCallsUntilTheModuleIsReady()
        {
            var page = new ScriptPage();
            var bridge = new AccountConfigBridge(null, page, null);

            // Dispose left IsAccountConfigReady false, so these two calls are held and the page
            // receives nothing yet. startDiscoveryRefresh reaches the page as startRefreshFlow.
            bridge.switchView("accounts");
            bridge.startDiscoveryRefresh("7", "https://discovery.example");
            Assert.Empty(page.Calls);

            // The flag is set first and then the stored handler is raised. The queued calls are
            // sent in their original order, and the call made afterwards goes straight through
            // behind them.
            AccountConfigController.IsAccountConfigReady = true;
            RaiseAccountConfigReady();
            bridge.AddAccountWithoutUI("8", "{}");
            Assert.Equal(new[] { "switchView(accounts)", "startRefreshFlow(7|https://discovery.example)", "addAccountWithoutUI(8|{})" }, page.Calls);
        }

        [Fact]
        public void FetchAnswersThePageWithTheResponseOrAnError()
        {
            // Set before the bridge is made so the fetch answers go to the page instead of being
            // queued.
            AccountConfigController.IsAccountConfigReady = true;
            var page = new ScriptPage();
            var bridge = new AccountConfigBridge(null, page, null);
            int port = ScriptPage.FreeLoopbackPort();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // Serves exactly one request and returns "method header body" for the check. It
                // replies 201 with the body "created".
                var served = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    string seen = context.Request.HttpMethod + " " + context.Request.Headers["X-Request"] + " " + new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.StatusCode = 201;
                    byte[] body = Encoding.UTF8.GetBytes("created");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    return seen;
                });

                // The request JSON carries the url, method, headers and a body, which here is the
                // string {}.
                bridge.fetch("9", $"{{\"url\":\"http://127.0.0.1:{port}/items\",\"method\":\"POST\",\"headers\":{{\"X-Request\":\"r1\",\"Content-Type\":\"application/json\"}},\"body\":\"{{}}\"}}");
                // Result blocks until the listener has read the request.
                Assert.Equal("POST r1 {}", served.Result);
                // The answer comes back on another thread as the page call
                // onFetchComplete(9|json), so the test polls for it.
                JObject answer = WaitForAnswer(page, "onFetchComplete(9|");
                // The outer status 0 marks success; payload.status is the HTTP status the server
                // sent.
                Assert.Equal(0, (int)answer["status"]);
                Assert.Equal(201, (int)answer["payload"]["status"]);
                Assert.Equal("created", (string)answer["payload"]["body"]);
            }

            // The listener was disposed when the using block ended, so nothing answers on that
            // port. The answer has outer status 1 and a payload with an errorCode.
            bridge.fetch("10", $"{{\"url\":\"http://127.0.0.1:{port}/items\"}}");
            JObject failure = WaitForAnswer(page, "onFetchComplete(10|");
            Assert.Equal(1, (int)failure["status"]);
            Assert.NotNull(failure["payload"]["errorCode"]);
        }

        /// <summary>
        /// Polls up to 100 times, 100 ms apart (about 10 s), and locks the list while searching
        /// because the answer is added from another thread. It cuts off the prefix and the closing
        /// parenthesis. For "onFetchComplete(9|{…})" the substring starts after
        /// "onFetchComplete(9|" and stops one character before the end.
        /// </summary>
        private static JObject WaitForAnswer(ScriptPage page, string prefix)
        {
            for (int i = 0; i < 100; i++)
            {
                string call;
                lock (page.Calls) call = page.Calls.FirstOrDefault(c => c.StartsWith(prefix));
                if (call != null) return JObject.Parse(call.Substring(prefix.Length, call.Length - prefix.Length - 1));
                Thread.Sleep(100);
            }
            throw new TimeoutException(prefix);
        }

        [Fact]
        public void AccountInfoParsesEntriesAndSelectsALoneAccountOnce()
        {
            var info = new AccountInfo();
            // An entry is "id:name:description" and entries are separated by ';'. With only one
            // account, its id is handed out once as the selection, and the next call returns
            // empty.
            info.HandleAccountInfo("id1:Store One:First store;");
            Assert.Equal("Store One", info.GetDiscoveredAccountList().Single().storeName);
            Assert.Equal("id1", info.GetSelectedAccountId());
            Assert.Equal(string.Empty, info.GetSelectedAccountId());

            // A second entry, here without a trailing ';', is added to the first. With two
            // accounts nothing is selected.
            info.HandleAccountInfo("id2:Store Two:Second store");
            Assert.Equal(2, info.GetDiscoveredAccountList().Count);
            Assert.Equal(string.Empty, info.GetSelectedAccountId());

            info.ClearAccountInfo();
            Assert.Empty(info.GetDiscoveredAccountList());
            // After clearing, an entry with no ':' fields throws IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => info.HandleAccountInfo("id3"));
        }

        [Fact]
        public void AccountIdsAreReadWithTheirDomainsFromTheRegistry()
        {
            Assert.Empty(AccountDetails.GetCtxAccountIds());
            // Each account is a subkey "domain\id" under CtxAccount. The result maps id to domain,
            // so id1 and id2 share eu.example.
            foreach (string key in new[] { @"eu.example\id1", @"eu.example\id2", @"us.example\id3" })
                Registry.CurrentUser.CreateSubKey(@"Software\Obrotro\Receiver\CtxAccount\" + key).Close();

            var ids = AccountDetails.GetCtxAccountIds();
            Assert.Equal(new Dictionary<string, string> { { "id1", "eu.example" }, { "id2", "eu.example" }, { "id3", "us.example" } }, ids);
        }

        [Fact]
        public void RequestContextWaitsOrCompletesItsTask()
        {
            // A blocking context has no completion source, and WaitForResponse returns only after
            // GotResponse is called on another thread, here after 100 ms.
            var blocking = new AccountConfigRequestContext(true);
            Assert.Null(blocking.responseCompletion);
            Task.Run(() => { Thread.Sleep(100); blocking.Response = "done"; blocking.GotResponse(); });
            blocking.WaitForResponse();
            Assert.Equal("done", blocking.Response);

            // A non-blocking context returns from WaitForResponse at once. GotResponse completes
            // its task with Response, and a second GotResponse throws because a task completes
            // only once.
            var task = new AccountConfigRequestContext(false) { Response = "later" };
            task.WaitForResponse();
            task.GotResponse();
            Assert.Equal("later", task.responseCompletion.Task.Result);
            Assert.Throws<InvalidOperationException>(() => task.GotResponse());
        }

        [Fact]
        public void CallbackPayloadsCarryTheirStatusAndContent()
        {
            // A failure carries status 1 and the numeric code, 104 for NO_TRUSTABLE_ACCOUNT. It
            // also carries a nested payload whose commonName is empty.
            JObject failure = JObject.FromObject(AccountConfigCallbackResponse.GenerateFailureCallbackPayload(FailureCodes.NO_TRUSTABLE_ACCOUNT, "none"));
            Assert.Equal(1, (int)failure["status"]);
            Assert.Equal(104, (int)failure["payload"]["errorCode"]);
            Assert.Equal("none", (string)failure["payload"]["errorDescription"]);
            Assert.Equal("", (string)failure["payload"]["payload"]["commonName"]);

            // Without a payload, success serializes an empty object. With a
            // LegacyStoreCallbackPayload, its accounts appear under payload.
            JObject success = JObject.FromObject(AccountConfigCallbackResponse.GenerateSuccessCallbackPayload());
            Assert.Equal(0, (int)success["status"]);
            Assert.Empty((JObject)success["payload"]);
            var accounts = new LegacyStoreCallbackPayload { accounts = new List<Account> { new Account { ctxAccountId = "id1" } } };
            Assert.Equal("id1", (string)JObject.FromObject(AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(accounts))["payload"]["accounts"][0]["ctxAccountId"]);
        }

        [Fact]
        public void MigrationChecksFollowTheAdminSettings()
        {
            // The admin settings file under the temporary data folder is keyed by service record
            // id. sr1 has a migration URL and is valid for 10 more days; sr2 expired yesterday.
            string settings = Path.Combine(Root, "Obrotro", "ConfigManagement", "SharedStore", "AdminSettings.json");
            Directory.CreateDirectory(Path.GetDirectoryName(settings));
            File.WriteAllText(settings, new JObject
            {
                ["sr1"] = new JObject { ["wsMigrationUrl"] = "https://ws.example.com/", ["sfValidToDate"] = DateTime.Today.AddDays(10).ToString("yyyy-MM-dd") },
                ["sr2"] = new JObject { ["sfValidToDate"] = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") },
            }.ToString());
            var migration = new AccountMigrationController(null, null, ConfigUtils.GetAccountMigrationSettingStub(), CtxAnalytics.GetAnalytics());
            var store = Provider("https://sf.example.com/store/discovery", "sr1");
            var expired = Provider("https://old.example.com/store/discovery", "sr2");
            var workspace = Provider("https://ws.example.com/", "ws", cloud: true);
            var providers = new List<IProvider> { store.Object, expired.Object, workspace.Object };

            // The domain is matched ignoring case, so "SF.example.com" matches sr1's config URL.
            Assert.True(migration.IsWSMigrationRequired(store.Object, "SF.example.com"));
            // Only sr1 has a migration URL. The expired store has none and the cloud workspace
            // gets none, so both return empty.
            Assert.Equal("https://ws.example.com/", migration.CheckAndReturnNewWorkspaceUrl(store.Object));
            Assert.Equal(string.Empty, migration.CheckAndReturnNewWorkspaceUrl(expired.Object));
            Assert.Equal(string.Empty, migration.CheckAndReturnNewWorkspaceUrl(workspace.Object));

            // The ref value is overwritten with the days left until sfValidToDate: 10 for sr1 and
            // -1 for sr2. The cloud account counts as valid with 0, and the starting -5 shows each
            // call replaces it.
            double days = -5;
            Assert.True(migration.IsStoreValid(store.Object, ref days));
            Assert.Equal(10, days);
            Assert.False(migration.IsStoreValid(expired.Object, ref days));
            Assert.Equal(-1, days);
            Assert.True(migration.IsStoreValid(workspace.Object, ref days));
            Assert.Equal(0, days);

            // The URL's host is matched ignoring case against each provider's config URL, so the
            // workspace is chosen. An unknown host gives null.
            Assert.Same(workspace.Object, migration.GetProviderToSwitch(providers, "https://WS.example.com/other"));
            Assert.Null(migration.GetProviderToSwitch(providers, "https://elsewhere.example.com/"));

            // The handler captures the event arguments. It is detached in finally so the static
            // event doesn't call it during later tests.
            AccountDeleteEventArgs deleted = null;
            EventHandler onExpired = (s, e) => deleted = (AccountDeleteEventArgs)e;
            AccountMigrationController.onSFValidityExpired += onExpired;
            try
            {
                // The expired store is not deleted while it has no migration in progress.
                Assert.False(migration.CheckValidityAndDeleteOldStore(providers, expired.Object, expired.Object));
                expired.Object.WSMigrationStatus = WSMigrationState.InProgress;
                expired.Object.WSMigrationUrl = "https://ws.example.com/";
                // With a migration in progress and a URL, the store is deleted. The event names
                // the expired provider to delete and the workspace whose host matches that URL to
                // switch to.
                Assert.True(migration.CheckValidityAndDeleteOldStore(providers, expired.Object, expired.Object));
                Assert.Same(expired.Object, deleted.providerToDelete);
                Assert.Same(workspace.Object, deleted.providerToSwitch);
                // With null as the second argument, the event still fires but names no provider to
                // switch to.
                Assert.True(migration.CheckValidityAndDeleteOldStore(providers, null, expired.Object));
                Assert.Null(deleted.providerToSwitch);
            }
            finally
            {
                AccountMigrationController.onSFValidityExpired -= onExpired;
            }

            store.Object.WSMigrationStatus = WSMigrationState.InProgress;
            // A store whose migration is already in progress no longer needs one.
            Assert.False(migration.IsWSMigrationRequired(store.Object, "sf.example.com"));
            store.Object.WSMigrationUrl = "https://ws.example.com/";
            expired.Object.WSMigrationStatus = WSMigrationState.Complete;
            // With one store in progress and another complete, the onboarding screen is required
            // once, and sr1 is moved to ClearCache. So the second call returns false.
            Assert.True(migration.IsMigrationOnboardingScreenRequired(workspace.Object, providers));
            Assert.Equal(WSMigrationState.ClearCache, store.Object.WSMigrationStatus);
            Assert.False(migration.IsMigrationOnboardingScreenRequired(workspace.Object, providers));
        }

        [Fact]
        public void CertificateChainIsTrustedOnlyUpToAKnownRoot()
        {
            // Takes the first certificate from the system CA bundle; 25 is the length of the END
            // marker, so the PEM block ends cleanly. The check accepts this PEM block and also the
            // bare base64 constant.
            string bundle = File.ReadAllText("/etc/ssl/certs/ca-certificates.crt");
            string root = bundle.Substring(0, bundle.IndexOf("-----END CERTIFICATE-----") + 25);
            Assert.Equal(PubCertValidationResultType.SUCCESSFUL, ConfigUtils.VerifyCertificateChain(root));
            Assert.Equal(PubCertValidationResultType.CHAIN_NOT_TRUSTED, ConfigUtils.VerifyCertificateChain(UntrustedCertificate));
            // Text that isn't a certificate and the empty string are both reported as
            // INVALID_CERTIFICATE rather than throwing.
            Assert.Equal(PubCertValidationResultType.INVALID_CERTIFICATE, ConfigUtils.VerifyCertificateChain("not a certificate"));
            Assert.Equal(PubCertValidationResultType.INVALID_CERTIFICATE, ConfigUtils.VerifyCertificateChain(""));
        }

        [Fact]
        public void ConfigSettingsNeedASingleConfigStore()
        {
            var one = new List<string> { "https://one.example.com/store" };
            var several = new List<string> { "https://one.example.com/store", "https://two.example.com/store" };
            // For an email, a single config store is chosen and several give no choice. When the
            // last argument is true, the first argument is matched as a URL against the store
            // hosts, ignoring case.
            Assert.Equal((true, "https://one.example.com/store"), ConfigUtils.FetchAppConfigSettings("user@example.com", one, false));
            Assert.Equal((false, string.Empty), ConfigUtils.FetchAppConfigSettings("user@example.com", several, false));
            Assert.Equal((true, "https://two.example.com/store"), ConfigUtils.FetchAppConfigSettings("https://TWO.example.com", several, true));
        }
    }
}
