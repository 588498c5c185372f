/*
 * Defines the store details used to fill the account configuration view. It also reads, from a
 * current-user registry key, a map from each account id to the domain subkey it sits under. The
 * expected registry layout is domain subkeys, each holding one subkey per account id.
 */
using System;
using System.Collections.Generic;
using Dazzle.Logger;
using Microsoft.Win32;

namespace AccountConfig
{
    /// <summary>
    /// Interface describing the details of a Store needed to populate the Account Config view.
    /// </summary>
    public interface IAccountDetails
    {
        string storeName { get; set; }
        string storeID { get; set; }
        string storeURL { get; set; }
        string ctxAccountId { get; set; }
    }

    /// <summary>
    /// Implementation of IAccountDetails.
    /// </summary>
    public class AccountDetails : IAccountDetails
    {
        public string storeName { get; set; }
        public string storeID { get; set; }
        public string storeURL { get; set; }
        public string ctxAccountId { get; set; }
        /// <summary>
        /// These three flags belong only to the class and are not part of IAccountDetails.
        /// </summary>
        public bool enabled { get; set; }
        public bool allAccounts { get; set; }
        public bool isCurrentStore { get; set; }
        /// <summary>
        /// Example: domain subkeys a, holding x and y, and b, holding z, give { x: a, y: a, z: b }.
        /// An id found under two domains keeps whichever domain is enumerated last. A missing root
        /// key yields an empty map. After an exception the entries gathered so far are still
        /// returned.
        /// </summary>
        public static IDictionary<string, string> GetCtxAccountIds()
        {
            const string ctx_account_key_path = @"Software\Obrotro\Receiver\CtxAccount";
            Dictionary<string, string> ctxAccIds = new Dictionary<string, string>();

            try
            {
                using (RegistryKey ctxAccountsKey = Registry.CurrentUser.OpenSubKey(ctx_account_key_path))
                {
                    if (ctxAccountsKey != null)
                    {
                        string[] domainkeys = ctxAccountsKey.GetSubKeyNames();

                        foreach (string domain in domainkeys)
                        {
                            RegistryKey subkey = ctxAccountsKey.OpenSubKey(domain);
                            if (subkey != null)
                            {
                                string[] ctxids = subkey.GetSubKeyNames();

                                foreach (string ctxid in ctxids)
                                {
                                    ctxAccIds[ctxid] = domain;
                                }

                                subkey.Close();
                            }
                        }
                        ctxAccountsKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.AccountConfig.Trace("GetCtxAccountIds failed with exception " + e.Message);
            }

            return ctxAccIds;
        }
    }
}
