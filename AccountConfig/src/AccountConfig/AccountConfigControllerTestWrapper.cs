/*
 * Wraps a real AccountConfigController so tests can call its asynchronous methods synchronously.
 * SetTestPremise injects fakes and the static handlers below into the controller's static state,
 * SetTaskCompletionSource registers a source for each key, and only then should the wrapper be
 * constructed. Most members forward to the controller unchanged. The background ones then wait up
 * to TimeoutForTestExecution on the source for their key and check its result string, throwing
 * when it times out or differs. The handlers record what they were called with in public static
 * fields and feed canned responses back into the controller's callbacks.
 */
using Analytics;
using CWAConfigManager;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.AppReceiverWrapper;
using Dazzle.BaseClassLibrary.Analytics;
using Dazzle.BaseClassLibrary.Win32;
using Dazzle.Browsers;
using Dazzle.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Settings;
using AccountMigration;

namespace AccountConfig {
	/// <summary>
	/// Visible to COM like the class it wraps, but without a generated class interface.
	/// </summary>
	[ComVisible(true)]
	public class AccountConfigControllerTestWrapper : IAccountConfigController {
		/// <summary>
		/// Milliseconds given to every Task.Wait below.
		/// </summary>
		private const int TimeoutForTestExecution = 2000;
		/// <summary>
		/// Canned account list with a single "All Accounts" entry that getAllProviders returns.
		/// </summary>
		public static AccountConfigCallbackResponse accounts = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload(new List<AccountDetails>() {
				new AccountDetails() {
					storeName = "All Accounts",
					storeID = "all",
					storeURL = string.Empty,
					ctxAccountId = "all",
					enabled = true,
					allAccounts = true
				}
		});
		/// <summary>
		/// Static so the static handlers can call back into the controller; the last wrapper
		/// constructed replaces it.
		/// </summary>
		private static IAccountConfigController parentInstance;
		/// <summary>
		/// Read by the add-account handlers to choose between a failure response (CLOUD_FLOW_ERROR
		/// or CUSTOM_PORTAL_FLOW_ERROR) and a success response.
		/// </summary>
		public static bool FailureTestCase = false;
		/// <summary>
		/// Set by the handlers and never reset in this class, so a test must reset them between
		/// cases.
		/// </summary>
		public static bool getAllProvidersCalled = false;
		public static string idReceived;
		public static bool addNewCloudProviderCalled = false;
		public static bool addNewCustomPortalProviderCalled = false;
		public static AddNewCloudProviderEventArgs argsToAddCloudProvider;
		public static AddNewCustomPortalProviderEventArgs argsToAddCustomPortalProvider;
		public static bool switchProviderCalled = false;
		public static string providerId;
		public static bool switchToUIForCloudCalled = false;
		public static bool showAccountsCalled = false;
		public static bool createDummyProviderCalled = false;
		/// <summary>
		/// Set by HandleConfigCRResponse to whether the controller cleared certCommonName.
		/// </summary>
		public static bool isEmptyCertificateCommonName = false;
		/// <summary>
		/// Account info passed to ProcessAccountInfoFromReceiver by StartLegacyStoreFlow when the
		/// simulated status is SUCCESS.
		/// </summary>
		public static string accListFromReceiver = null;
		/// <summary>
		/// Status that StartLegacyStoreFlow simulates as the Receiver's reply.
		/// </summary>
		public static AccountConfigController.ErrorStatus configCRTestReturnValue = AccountConfigController.ErrorStatus.SUCCESS;

		public ICtxWebBrowser AccountConfigView {
			get { return parentInstance.AccountConfigView; }
			set { parentInstance.AccountConfigView = value; }
		}

		public List<string> PreservedRequestId {
			get { return parentInstance.PreservedRequestId; }
			set { parentInstance.PreservedRequestId = value; }
		}

		public string SelectedAccount {
			get { return parentInstance.SelectedAccount; }
		}

		/// <summary>
		/// Uses Add, so it throws if the key is already present and requires the dictionary that
		/// SetTestPremise creates.
		/// </summary>
		public static void SetTaskCompletionSource(AccountConfigController.TaskCompletionSourceKeys key, TaskCompletionSource<string> tcs) {
			AccountConfigController.taskCompletionSources.Add(key, tcs);
		}

		public static IDictionary<AccountConfigController.TaskCompletionSourceKeys, TaskCompletionSource<string>> taskCompletionSources {
			get { return AccountConfigController.taskCompletionSources; }
		}
		/// <summary>
		/// Registered as GetAccountsHandler. It returns the canned accounts by calling
		/// AccountsPopulated, which completes GETACCOUNTS with "AccountsPopulated".
		/// </summary>
		internal static void getAllProviders(object sender, EventArgs e) {
			getAllProvidersCalled = true;
			idReceived = ((GetAccountsEventArgs)e).Id;
			((GetAccountsEventArgs)e).AccountsString = accounts;
			parentInstance.AccountsPopulated(sender, e);
		}
		/// <summary>
		/// Registered as AddNewCloudProviderHandler. It sets a failure or success response, sends
		/// it through StartCloudStoreFlowCallback, then completes CLOUDFLOW first. The controller's
		/// own TrySetResult afterwards returns false, and SetResult throws if the source was
		/// already completed, so each call needs a fresh source.
		/// </summary>
		internal static void addNewCloudProvider(object sender, EventArgs e) {
			addNewCloudProviderCalled = true;
			argsToAddCloudProvider = (AddNewCloudProviderEventArgs)e;
			if (FailureTestCase) {
				argsToAddCloudProvider.CallbackResponse = AccountConfigCallbackResponse.GenerateFailureCallbackPayload(FailureCodes.CLOUD_FLOW_ERROR, "Exception while Adding Cloud Account : exception", "");
			} else {
				argsToAddCloudProvider.CallbackResponse = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload();
			}
			parentInstance.StartCloudStoreFlowCallback(sender, e);
			taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.CLOUDFLOW].SetResult("StartCloudStoreFlow");
		}

		/// <summary>
		/// Same pattern as addNewCloudProvider, for the custom portal flow and the CUSTOMPORTAL
		/// key.
		/// </summary>
		internal static void addNewCustomPortalProvider(object sender, EventArgs e) {
			addNewCustomPortalProviderCalled = true;
			argsToAddCustomPortalProvider = (AddNewCustomPortalProviderEventArgs)e;
			if (FailureTestCase) {
				argsToAddCustomPortalProvider.CallbackResponse = AccountConfigCallbackResponse.GenerateFailureCallbackPayload(FailureCodes.CUSTOM_PORTAL_FLOW_ERROR, "Exception while adding Custom Portal: exception", "");
			} else {
				argsToAddCustomPortalProvider.CallbackResponse = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload();
			}
			parentInstance.StartCustomPortalFlowCallback(sender, e);
			taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.CUSTOMPORTAL].SetResult("StartCustomPortalFlow");
		}

		/// <summary>
		/// Records only the store id; a switch by config URL leaves providerId null.
		/// </summary>
		internal static void switchProvider(string switchUsingStoreId, string switchUsingConfigUrl) {
			switchProviderCalled = true;
			providerId = switchUsingStoreId;
		}

		internal static void switchToUIForCloud() {
			switchToUIForCloudCalled = true;
		}

		internal static void showAccounts() {
			showAccountsCalled = true;
		}

		internal static void createDummyProviderHandler(string storeUrlSent, string email) {
			createDummyProviderCalled = true;
		}

		/// <summary>
		/// Builds the controller's test state with this class's handlers. ftuProcessorStub and
		/// settingsStub are accepted but not passed on.
		/// </summary>
		public static void SetTestPremise(ICTXBrowserFactory factory, IDispatcher dispatcher, IAccountConfigBridge accountConfigBridge,
			ConcurrentDictionary<string, IAccountConfigRequestContext> map, IAppReceiverWrapper receiver, INativeMethodsWrapper nmw,
			ICtxFTUProcessorStub ftuProcessorStub, IAccountMigrationController migrationController, ICtxAnalytics analytics, ICtxSettingsStub settingsStub) {
			AccountConfigController.SetTestPremise(factory, dispatcher, accountConfigBridge, new EventHandler(getAllProviders), new EventHandler(addNewCloudProvider),
				new EventHandler(addNewCustomPortalProvider), switchProvider, createDummyProviderHandler, switchToUIForCloud, showAccounts, map, receiver, nmw, migrationController, analytics);
		}

		/// <summary>
		/// Must follow SetTestPremise, or the controller builds real dependencies.
		/// </summary>
		public AccountConfigControllerTestWrapper(Dazzle.BaseClassLibrary.IHostIndexControls wpfRoot, Dazzle.Browsers.ICtxWebBrowser mainView,
			Dazzle.Browsers.ICallsToJavascript mainView_comms) {
			parentInstance = new AccountConfigController(wpfRoot, mainView, mainView_comms);
		}

		public void AccountConfigReady() {
			parentInstance.AccountConfigReady();
		}
		public Dictionary<string, string> GetAccountConfigInitData() {
			return parentInstance.GetAccountConfigInitData();
		}
		public void StartAddAccountFlow() {
			parentInstance.StartAddAccountFlow();
		}
		public void SwitchView(string viewName) {
			parentInstance.SwitchView(viewName);
		}
		public void AccountsPopulated(object sender, EventArgs e) {
			parentInstance.AccountsPopulated(sender, e);
		}
		public void StartCloudStoreFlowCallback(object sender, EventArgs e) {
			parentInstance.StartCloudStoreFlowCallback(sender, e);
		}
		public void StartCustomPortalFlowCallback(object sender, EventArgs e) {
			parentInstance.StartCustomPortalFlowCallback(sender, e);
		}
		public void SendAction(string id) {
			parentInstance.SendAction(id);
		}
		public void PerformanceMeasure(string eventName, string perfTimeStamp) {
			parentInstance.PerformanceMeasure(eventName, perfTimeStamp);
		}
		public void ShowAccounts() {
			parentInstance.ShowAccounts();
		}
		public void DoTryAgain() {
			parentInstance.DoTryAgain();
		}
		public void CleanExit() {
			parentInstance.CleanExit();
		}
		public string StartDiscoveryRefresh(object sender, EventArgs e) {
			return parentInstance.StartDiscoveryRefresh(sender, e);
		}
		public void OnDiscoveryRefreshComplete(string id, string response) {
			parentInstance.OnDiscoveryRefreshComplete(id, response);
		}
		public void SetResponse(string id, string response) {
			parentInstance.SetResponse(id, response);
		}
		public void ProcessAccountInfoFromReceiver(string accInfo) {
			parentInstance.ProcessAccountInfoFromReceiver(accInfo);
		}

		public void CloseAddAccountView() {
			parentInstance.CloseAddAccountView();
		}
		public string AddAccountWithoutUI(string configUrl, bool isDiscoveredByEmail = false, string email = "") {
			return parentInstance.AddAccountWithoutUI(configUrl, isDiscoveredByEmail, email);
		}
		public void SetEmailDiscoveredStoreUrls(string storeUrlWithEmail) {
			parentInstance.SetEmailDiscoveredStoreUrls(storeUrlWithEmail);
		}
		public void OnAddAccountWithoutUIComplete(string id, string response) {
			parentInstance.OnAddAccountWithoutUIComplete(id, response);
		}
		public IAccountMigrationController GetAccountMigrationInstance() {
			return parentInstance.GetAccountMigrationInstance();
		}
		public void AddNewWSAccount() {
			parentInstance.AddNewWSAccount();
		}
		public void SkipWSMigration() {
			parentInstance.SkipWSMigration();
		}
		public void StartAccountMigrationFlow(string skipCount) {
			parentInstance.StartAccountMigrationFlow(skipCount);
		}
		/// <summary>
		/// Task.Wait returns false on timeout, but throws AggregateException if the task faulted.
		/// Result is read only after the wait succeeds, so it does not block.
		/// </summary>
		public void GetAccounts(string id) {
			parentInstance.GetAccounts(id);
			if (taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.GETACCOUNTS].Task.Wait(TimeoutForTestExecution)
				&& taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.GETACCOUNTS].Task.Result == "AccountsPopulated") {
				return;
			} else {
				throw new Exception("GetAccounts took too much time, hence aborted");
			}
		}
		/// <summary>
		/// The handler sets the result before the controller does, so the value seen here comes
		/// from addNewCloudProvider.
		/// </summary>
		public void StartCloudStoreFlow(string id, string paramsJson) {
			parentInstance.StartCloudStoreFlow(id, paramsJson);
			if (taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.CLOUDFLOW].Task.Wait(TimeoutForTestExecution)
				&& taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.CLOUDFLOW].Task.Result == "StartCloudStoreFlow") {
				return;
			} else {
				throw new Exception("StartCloudStoreFlow took too much time, hence aborted");
			}
		}
		public void StartCustomPortalFlow(string id, string paramsJson) {
			parentInstance.StartCustomPortalFlow(id, paramsJson);
			if (taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.CUSTOMPORTAL].Task.Wait(TimeoutForTestExecution)
				&& taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.CUSTOMPORTAL].Task.Result == "StartCustomPortalFlow") {
				return;
			} else {
				throw new Exception("StartCustomPortalFlow took too much time, hence aborted");
			}
		}
		/// <summary>
		/// Runs in two phases on LEGACYFLOW. It waits for "StartLegacyFlow", installs a new source
		/// because a completed one cannot complete again, loads account info on simulated success,
		/// and replays the Receiver's reply with the same id. It then waits for
		/// "LegacyFlowComplete"; a blank id yields "requestIdMissing", which fails here.
		/// </summary>
		public void StartLegacyStoreFlow(string id, string paramsJson) {
			parentInstance.StartLegacyStoreFlow(id, paramsJson);
			if (taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW].Task.Wait(TimeoutForTestExecution)
				&& taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW].Task.Result == "StartLegacyFlow") {
				// Replaced in the shared dictionary, so the controller's next completion goes to
				// this new source.
				taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW] = new TaskCompletionSource<string>();
				if (configCRTestReturnValue == AccountConfigController.ErrorStatus.SUCCESS) {
					parentInstance.ProcessAccountInfoFromReceiver(accListFromReceiver);
				}
				parentInstance.HandleConfigCRResponse((int)configCRTestReturnValue, id);
				if (taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW].Task.Wait(TimeoutForTestExecution)
				&& taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW].Task.Result == "LegacyFlowComplete") {
					return;
				} else {
					throw new Exception("LegacyFlowComplete took too much time, hence aborted");
				}
			} else {
				throw new Exception("StartLegacyStoreFlow took too much time, hence aborted");
			}
		}
		/// <summary>
		/// Needs a LEGACYFLOW source that is not yet completed; one left over from an earlier step
		/// holds another string and fails the check.
		/// </summary>
		public void AddSelectedAccount(string requestId, string ctxAccountId) {
			parentInstance.AddSelectedAccount(requestId, ctxAccountId);
			if (taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW].Task.Wait(TimeoutForTestExecution)
				&& taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW].Task.Result == "AddSelectedAccount") {
				return;
			} else {
				throw new Exception("AddSelectedAccount took too much time, hence aborted");
			}
		}
		/// <summary>
		/// Accepts either "LegacyFlowComplete" or "requestIdMissing" as the outcome. Only the first
		/// records whether certCommonName was cleared.
		/// </summary>
		public void HandleConfigCRResponse(int errorStatus, string requestID) {
			parentInstance.HandleConfigCRResponse(errorStatus, requestID);
			bool successCaseTaskCompleted = taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW].Task.Wait(TimeoutForTestExecution);
			if (successCaseTaskCompleted
				&& taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW].Task.Result == "LegacyFlowComplete") {
				AccountConfigControllerTestWrapper.isEmptyCertificateCommonName = AccountConfigController.certCommonName == string.Empty;
				return;
			} else if (successCaseTaskCompleted
				&& taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.LEGACYFLOW].Task.Result == "requestIdMissing") {
				//No Exception thrown in case Request ID Is missing
				return;
			} else {
				throw new Exception("HandleConfigCRResponse took too much time, hence aborted");
			}
		}
		public void ValidateConfigSettings(string reqId, string jsonParams) {
			parentInstance.ValidateConfigSettings(reqId, jsonParams);
			if (taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.VALIDATESETTINGS].Task.Wait(TimeoutForTestExecution)
				&& taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.VALIDATESETTINGS].Task.Result == "ValidateConfigSettings") {
				return;
			} else {
				throw new Exception("ValidateConfigSettings took too much time, hence aborted");
			}
		}
		public void ValidatePublicCertChain(string reqId, string certificate) {
			parentInstance.ValidatePublicCertChain(reqId, certificate);
			if (taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.VALIDATEPUBLICCERT].Task.Wait(TimeoutForTestExecution)
				&& taskCompletionSources[AccountConfigController.TaskCompletionSourceKeys.VALIDATEPUBLICCERT].Task.Result == "ValidatePublicCertChain") {
				return;
			} else {
				throw new Exception("ValidatePublicCertChain took too much time, hence aborted");
			}
		}
		/// <summary>
		/// Disposing clears the controller's static state, including the parentInstance
		/// controller's _instance.
		/// </summary>
		public void Dispose() {
			parentInstance.Dispose();
		}
	}
}
