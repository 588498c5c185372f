using AccountConfig;
using Analytics;
using CWAConfigManager;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Analytics;
using Dazzle.Logger;
using Dazzle.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AccountMigration {

	public class AccountDeleteEventArgs : EventArgs {
		public IProvider providerToDelete;
		public IProvider providerToSwitch;
	}

	public class AddAccountStatus : EventArgs {
		public string requestId;
		public bool isSuccess;
	}

	public class AccountReady : EventArgs {
		public IProvider provider;
	}

	public class AccountMigrationController : IAccountMigrationController {
		IHostIndexControls hostIndexControl;
		ICtxAccountMigrationSetting _ctxAccountMigrationSetting;
		IAccountConfigController controller;
		ICtxAnalytics analytics;
		public static EventHandler onSFValidityExpired;
		public static EventHandler onAddAccountWithoutUiComplete;

		private string newWSUrl;
		private string addAccountRequestId;
		private IProvider sfAccount;
		private bool isInAllAcountsView;

		public AccountMigrationController(IAccountConfigController controller, IHostIndexControls hostIndex, ICtxAccountMigrationSetting ctxAccountMigrationSetting, ICtxAnalytics ctxAnalytics) {
			this.controller = controller;
			this._ctxAccountMigrationSetting = ctxAccountMigrationSetting;
			this.hostIndexControl = hostIndex;
			this.analytics = ctxAnalytics;
		}

		/// <summary>
		/// Checks whether the host of the account matches the given URL and WS Migration has not been started yet.
		/// </summary>
		/// <param name="p">Account Provider</param>
		/// <param name="url">Host to compare with</param>
		/// <returns></returns>
		public bool IsWSMigrationRequired(IProvider p, string url) {
			// Host comparison ignores case. new Uri throws when ConfigURL is not an absolute URI.
			if (string.Compare(new Uri(p.ConfigURL).Host, url, true) == 0 && p.WSMigrationStatus == WSMigrationState.None) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Checks whether WS Migration required for the account. If present, returns URL for creating the new store. Empty otherwise
		/// </summary>
		/// <param name="p">Account Provider</param>
		/// <returns>Returns corresponding WS URL in case of WS Migration required, empty string otherwise</returns>
		public string CheckAndReturnNewWorkspaceUrl(IProvider p) {
			// Only non-cloud accounts can be migrated. The host passed in comes from the account's
			// own URL, so the host match always holds and only the migration status decides.
			if (p.IsCloudAccount() == false) {
				string configUrl = p.ConfigURL;
				var currentUrl = new Uri(configUrl).Host;
				if (IsWSMigrationRequired(p, currentUrl)) {
					string wsMigratedUrl = _ctxAccountMigrationSetting.GetWSMigrationURL(p.ServiceRecordId);
					if (string.IsNullOrWhiteSpace(wsMigratedUrl) == false) {
						Tracer.AccountMigration.Trace("Account Migration setting is found store " + configUrl);
						return wsMigratedUrl;
					}
				}
			}
			return string.Empty;
		}


		/// <summary>
		/// Checks Whether the SF Account is valid
		/// </summary>
		/// <param name="p">Account Provider</param>
		/// <param name="noOfDaysValid">(OUT) Number of days the store is valid</param>
		/// <returns>Returns true if the SF store is valid</returns>
		public bool IsStoreValid(IProvider p, ref double noOfDaysValid) {
			// Reset first so callers see 0 when no valid-to date is configured; in that case the
			// store counts as valid.
			noOfDaysValid = 0;
			DateTime sfValidToDate;
			if (_ctxAccountMigrationSetting.GetSFValidToDate(p.ServiceRecordId, out sfValidToDate)) {
				// Measured from today's midnight: a valid-to date of today gives 0 days, which
				// counts as expired.
				noOfDaysValid = (sfValidToDate - DateTime.Today).TotalDays;
				if (noOfDaysValid <= 0) {
					Tracer.AccountMigration.Trace("SF Account has expired");
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Gets Provider to switch from the list along with Migrated URL
		/// </summary>
		/// <param name="providers">List of Providers</param>
		/// <param name="newWSUrl">Migration URL</param>
		/// <returns>Returns the matched provider object</returns>
		public IProvider GetProviderToSwitch(IList<IProvider> providers, string newWSUrl) {
			Uri url = new Uri(newWSUrl);
			string hostName = url.Host;
			// Returns the first provider whose host matches, ignoring case and ignoring path and
			// port, or null when none matches.
			return providers.FirstOrDefault(p => new Uri(p.ConfigURL).Host.Equals(hostName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Checks the validity of current store and deletes the store if needed
		/// </summary>
		/// <param name="providerList">List of providers</param>
		/// <param name="currentProvider">Current Active Provider. For All Account view, this will be null</param>
		/// <param name="providerToDelete">Provider which needs to be deleted</param>
		/// <returns></returns>
		public bool CheckValidityAndDeleteOldStore(IList<IProvider> providerList, IProvider currentProvider, IProvider providerToDelete) {
			double noOfDaysValid = -1;

			// Only stores whose migration has at least started are candidates for removal, and
			// only once their validity has run out.
			if (providerToDelete.WSMigrationStatus >= WSMigrationState.InProgress && IsStoreValid(providerToDelete, ref noOfDaysValid) == false) {
				IProvider providerToSwitch = null;
				Tracer.AccountMigration.Trace("The store needs to be deleted as per admin settings");
				string newWSUrl = providerToDelete.WSMigrationUrl;

				// A replacement store is searched for only when the deleted store is the active
				// one; in the All Accounts view currentProvider is null, so providerToSwitch stays
				// null.
				if (providerToDelete.ConfigURL == currentProvider?.ConfigURL && string.IsNullOrWhiteSpace(newWSUrl) == false) {
					Tracer.AccountMigration.Trace("The store that needs to be deleted is current active store. Switching store needs to be done");
					providerToSwitch = GetProviderToSwitch(providerList, newWSUrl);
				}

				GAEvents.SendAccountMigrationStoreRemovalInfo(analytics, providerToDelete.ConfigURL);
				// Raises the event with no null check, so a subscriber must be attached before
				// this runs.
				onSFValidityExpired(this, new AccountDeleteEventArgs() { providerToDelete = providerToDelete, providerToSwitch = providerToSwitch });
				return true;
			}
			return false;
		}

		/// <summary>
		/// Starts converting the SF Store to WS store
		/// </summary>
		/// <param name="p">SF Account Provider</param>
		/// <returns></returns>
		public bool StartSFToWSMigration(IProvider p) {
			string wsAccountUrl = CheckAndReturnNewWorkspaceUrl(p);
			if (string.IsNullOrWhiteSpace(wsAccountUrl) == false) {
				Tracer.AccountMigration.Trace("Found a migration WS URL - " + wsAccountUrl);
				newWSUrl = wsAccountUrl;
				sfAccount = p;
				ShowAccountMigrationPage();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Main function for Account migration process.
		/// Checks if WS migration is needed and checks Account Migration setting for Migrated store URL and start WS migration process.
		/// Else all the Store Deletion if required on SF Store list.
		/// </summary>
		/// <param name="providers">All Account provider list</param>
		/// <param name="currentProvider">Current Active Account provider. Null if on All Account view.</param>
		public void StartAccountMigrationWorkFlow(IList<IProvider> providers, IProvider currentProvider) {
			// In the All Accounts view the first store that starts a migration ends the pass, and
			// expired stores are not checked in that run.
			if (currentProvider == null) {
				Tracer.AccountMigration.Trace("In All Account View, checking the Account Migration settings for all the stores");
				isInAllAcountsView = true;
				foreach (IProvider p in providers) {
					if (StartSFToWSMigration(p)) {
						return;
					}
				}
			} else if (currentProvider.StoreType == StoreType.Store_SF && StartSFToWSMigration(currentProvider)) {
				return;
			}

			foreach (IProvider p in providers) {
				if (CheckValidityAndDeleteOldStore(providers, currentProvider, p)) {
					// At most one store is removed per call.
					break;
				}
			}
		}


		/// <summary>
		/// Sends request to add WS Store using Migrated URL from admin settings
		/// </summary>
		public void AddNewWSAccount() {
			Tracer.AccountMigration.Trace(string.Format("Adding the account using configURL - {0}", newWSUrl));
			// The handler is attached before the request is sent, so a completion raised straight
			// away is not lost. It removes itself on the completion of this request.
			onAddAccountWithoutUiComplete += AddAccountWithoutUiComplete;
			addAccountRequestId = controller.AddAccountWithoutUI(newWSUrl);

			// Marked in progress before the result arrives. AddAccountWithoutUiComplete puts it
			// back to None (not started) if the add fails.
			sfAccount.WSMigrationStatus = WSMigrationState.InProgress;
			sfAccount.WSMigrationUrl = newWSUrl;
			hostIndexControl.CurrentView = View.AccountConfig;
			GAEvents.SendAccountMigrationPageAction(analytics, true, sfAccount.ConfigURL);
		}

		/// <summary>
		/// Processes the callback of Add Account.
		/// Updates WS Migration status for the account based on add account status
		/// </summary>
		/// <param name="sender">source of event</param>
		/// <param name="e">Has request Id and status of Add Account operation</param>
		private void AddAccountWithoutUiComplete(object sender, EventArgs e) {
			Tracer.AccountMigration.Trace("Status of Add account received");
			AddAccountStatus status = (AddAccountStatus)e;
			// A completion with another request id is ignored, and the handler stays for the
			// matching completion, on which it removes itself.
			if (status.requestId == addAccountRequestId) {
				onAddAccountWithoutUiComplete -= AddAccountWithoutUiComplete;
				if (status.isSuccess) {
					Tracer.AccountMigration.Trace("New WS Addition was successful");
				} else {
					Tracer.AccountMigration.Trace("New WS Addition was NOT successful");
					sfAccount.WSMigrationStatus = WSMigrationState.None;
					sfAccount.WSMigrationUrl = string.Empty;
				}
				GAEvents.SendAccountMigrationStatus(analytics, status.isSuccess, sfAccount.ConfigURL);
			}
		}

		/// <summary>
		/// Counts the WSMigration as skipped once more,
		/// Shows the all account view back on click of skip button
		/// </summary>
		public void SkipWSMigration() {
			Tracer.AccountMigration.Trace("Skipping the WS Migration as per user selection");
			sfAccount.MigrationSkipCount++;
			hostIndexControl.BringGridToFront(Grids.MainGrid);
			GAEvents.SendAccountMigrationPageAction(analytics, false, sfAccount.ConfigURL);
		}

		/// <summary>
		/// Updates the account migration setting whenever new admin settings has been received
		/// </summary>
		/// <param name="ctxAccountMigrationSetting">instance of the CTXAccountMigrationSetting wrapper</param>
		public void SetAccountMigrationSetting(ICtxAccountMigrationSetting ctxAccountMigrationSetting) {
			_ctxAccountMigrationSetting = ctxAccountMigrationSetting;
		}

		/// <summary>
		/// Shows the Account Migration page with the number of skips left
		/// </summary>
		private void ShowAccountMigrationPage() {
			Tracer.AccountMigration.Trace("Switching to Account Migration page");
			// Remaining skips out of a fixed 3, worked in unsigned arithmetic: 1 skip used gives
			// "2". A skip count above 3 wraps round to a very large number.
			string remainingSkipCount = (3u - sfAccount.MigrationSkipCount).ToString();
			controller.StartAccountMigrationFlow(remainingSkipCount);
			hostIndexControl.BringGridToFront(Grids.AccountMigrationGrid);
		}

		/// <summary>
		/// Add WS Account needs to happen only once during account migration. 
		/// When a WS account is created as part of Migration process, add account calls getAccount from the receiver.
		/// Additional Store Onboarding screen will be shown only for that case and once shown, Migration status of the sourceSF accunt will be Updated
		/// </summary>
		/// <param name="currentProvider">current active provider</param>
		/// <param name="providers">list of providers</param>
		/// <returns>return true for scenario when migration status of a source store is InProgress and we encountered with Add account with same destination URL</returns>
		public bool IsMigrationOnboardingScreenRequired(IProvider currentProvider, IList<IProvider> providers) {
			if (currentProvider != null && currentProvider.IsCloudAccount() == true) {
				// Takes only the first in-progress source store; any others are not checked
				// against the current account.
				IProvider sfProvider = providers.FirstOrDefault(p => p.WSMigrationStatus == WSMigrationState.InProgress && !string.IsNullOrWhiteSpace(p.WSMigrationUrl));
				if (sfProvider != null) {
					string wsMigrationUrl = sfProvider.WSMigrationUrl;
					if (new Uri(currentProvider.ConfigURL).Host == new Uri(wsMigrationUrl).Host) {
						Tracer.AccountMigration.Trace("Additional Onboading screen is required.");
						// Moving the status to ClearCache stops this screen from showing again for
						// the same store, since only InProgress stores are looked up.
						sfProvider.WSMigrationStatus = WSMigrationState.ClearCache;
						return true;
					}
				}
			}
			return false;
		}

		public void SendGAEventForSwitchStore(string configUrl) {
			Tracer.AccountMigration.Trace("Switching back to StoreFront store");
			GAEvents.SendAccountMigrationSwitchStoreInfo(analytics, configUrl);
		}
	}
}
