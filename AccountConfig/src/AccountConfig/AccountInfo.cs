/*
 * Parses a semicolon-separated list of colon-separated account entries into a list of accounts.
 * When exactly one account is present it becomes the selection, and it is handed out once.
 */
using System.Collections.Generic;

namespace AccountConfig
{
    public class Account
    {
        public string storeName;
        public string description;
        public string ctxAccountId;

        public Account()
        {
            ctxAccountId = "";
            storeName = "";
            description = "";
        }
    }

    public class AccountInfo
    {
        private List<Account> discoveredAccounts;
        private Account selectedAccount;

        public AccountInfo()
        {
            discoveredAccounts = new List<Account>();
            selectedAccount = null;
        }

        /// <summary>
        /// Example: "id1:Store A:desc;" parses to one account, so it is selected. Two entries, or
        /// none, clear the selection. Counts include accounts kept from earlier calls, because
        /// parsing appends to the list.
        /// </summary>
        public void HandleAccountInfo(string param)
        {
            ParseAccountInfo(param);
            if (discoveredAccounts.Count == 1)
            {
                selectedAccount = discoveredAccounts[0];
            }
            else
            {
                selectedAccount = null;
            }
        }

        /// <summary>
        /// Each entry needs at least three colon-separated parts, or indexing parts[2] throws;
        /// parts beyond the third are ignored. Empty entries such as a trailing semicolon are
        /// skipped. Description text containing a colon is cut at that colon.
        /// </summary>
        private void ParseAccountInfo(string param)
        {
            string[] list = param.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string li in list)
            {
                var parts = li.Split(new char[] { ':' });
                var acc = new Account();

                acc.ctxAccountId = parts[0];
                acc.storeName = parts[1];
                acc.description = parts[2];
                discoveredAccounts.Add(acc);
            }
        }

        /// <summary>
        /// Returns the selected id once and then clears the selection, so a second call returns an
        /// empty string.
        /// </summary>
        public string GetSelectedAccountId()
        {
            string selectedid = System.String.Empty;
            if (selectedAccount != null)
            {
                selectedid = selectedAccount.ctxAccountId;
                selectedAccount = null;
            }
            return selectedid;
        }

        public List<Account> GetDiscoveredAccountList()
        {
            // Returns the live list rather than a copy, so ClearAccountInfo empties what callers
            // already hold.
            return discoveredAccounts;
        }

        // Clear the discovered account list.
        public void ClearAccountInfo()
        {
            discoveredAccounts.Clear();
        }
    }
}
