/*
 * Contract for moving accounts from an old store to a new workspace. It covers checking whether
 * migration is needed, picking the provider to switch to, and removing the old store. It also
 * handles the user's continue-or-skip choice, which arrives through AddNewWSAccount and
 * SkipWSMigration.
 */
using CWAConfigManager;
using Dazzle.Model;
using System.Collections.Generic;

namespace AccountMigration
{
    public interface IAccountMigrationController
    {
        bool IsWSMigrationRequired(IProvider p, string url);

        string CheckAndReturnNewWorkspaceUrl(IProvider p);

        /// <summary>
        /// Reports validity as its result and the number of days through the ref argument.
        /// </summary>
        bool IsStoreValid(IProvider p, ref double noOfDaysValid);

        IProvider GetProviderToSwitch(IList<IProvider> providers, string newWSUrl);

        bool CheckValidityAndDeleteOldStore(IList<IProvider> providerList, IProvider currentProvider, IProvider providerToDelete);

        bool StartSFToWSMigration(IProvider p);

        void StartAccountMigrationWorkFlow(IList<IProvider> providers, IProvider currentProvider);

        void AddNewWSAccount();

        void SkipWSMigration();

        void SetAccountMigrationSetting(ICtxAccountMigrationSetting ctxAccountMigrationSetting);

        bool IsMigrationOnboardingScreenRequired(IProvider currentProvider, IList<IProvider> providers);

        void SendGAEventForSwitchStore(string configUrl);
    }
}
