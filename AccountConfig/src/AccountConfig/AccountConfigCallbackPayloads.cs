/*
 * Defines the data passed back to the account configuration page. AccountConfigCallbackResponse
 * pairs a Success or Failure status with a payload object, and its two static factories build both
 * kinds. A failure payload holds an error code from FailureCodes, a description and a dictionary
 * keyed "commonName". The other classes are plain field holders for the payloads of specific
 * callbacks and for stores discovered by email.
 */
using System.Collections.Generic;

public class EmailDiscoveredStore
{
	public string storeUrl;
	public bool isSelected;
}

/// <summary>
/// Each discovered store URL carries its own isSelected flag, so one email can list several stores
/// with some of them picked.
/// </summary>
public class DiscoveredStoreWithEmail
{
	public List<EmailDiscoveredStore> storeUrls;
	public string email;

}

public class AddAccountWithoutUIParams {
	public string storeUrl;
	public bool isDiscoveredByEmail;
	public string email;
}

namespace AccountConfig {
	public class AccountConfigCallbackResponse {
		public ResponseStatusEnum status { get; set; }

		public object payload { get; set; }

		/// <summary>
		/// commonName defaults to "", so the payload dictionary always holds a "commonName" entry,
		/// even when no name is given.
		/// </summary>
		public static AccountConfigCallbackResponse GenerateFailureCallbackPayload(int errorCode, string errorDescription, string commonName = "") {
			return new AccountConfigCallbackResponse {
				status = ResponseStatusEnum.Failure,

				payload = new CallbackFailurePayload {
					errorCode = errorCode,
					errorDescription = errorDescription,
					payload = new Dictionary<string, object>() {
						{"commonName", commonName }
					}
				}
			};
		}
		/// <summary>
		/// A null payload becomes an empty anonymous object, so payload is never null;
		/// GenerateSuccessCallbackPayload() gives Success with {}.
		/// </summary>
		public static AccountConfigCallbackResponse GenerateSuccessCallbackPayload(object payload = null) {
			return new AccountConfigCallbackResponse {
				payload = payload ?? new { },
				status = ResponseStatusEnum.Success
			};
		}
	}

	/// <summary>
	/// These codes travel inside failure payloads, so renumbering one changes what the page
	/// receives.
	/// </summary>
	public sealed class FailureCodes {
		public const int CLOUD_FLOW_ERROR = 102;

		public const int GET_ACCOUNTS_ERROR = 103;

		public const int NO_TRUSTABLE_ACCOUNT = 104;

		public const int CUSTOM_PORTAL_FLOW_ERROR = 105;

		public const int REFRESH_FLOW_ERROR = 106;
	}


	public class CallbackFailurePayload {
		public int errorCode;
		public string errorDescription { get; set; }
		public Dictionary<string, object> payload;
	}


	public class GetAccountsCallbackPayload {
		public List<AccountDetails> accounts;
	}

	public class LegacyStoreCallbackPayload {
		public List<Account> accounts;
	}

	public class ValidateConfigSettingsCallbackPayload {
		public string selectedStoreUrl;
	}

	public class ValidatePublicCertChainCallbackPayload {
		public string validateResult;
	}
}
