/*
 * Read-only view of a provider's options for shortcut placement and naming, install and uninstall
 * behaviour, launch timing and store display. Only IsMandatory, HideStore and
 * StoreConfigurationStatus have setters. ReInit takes a key string to re-initialise from.
 */
using System;

namespace Dazzle.Model {
    public interface IProviderSettings {

        bool UseCategoryAsStartMenuPath { get; }

        bool UseCategoryAsDesktopPath { get; }

        bool UseDifferentPathsforStartmenuAndDesktop { get; }

        bool UseLegacyIconForFTA { get; }

        string StartMenuRootUnderPrograms { get; }

        string DesktopRoot { get; }

        bool PutShortcutsInStartMenu { get; }

        /// <summary>
        /// Nullable, so callers must handle a third, unset state besides true and false.
        /// </summary>
        bool? PutShortcutsOnDesktop { get; }

        string DesktopNameFormatString { get; }

        string StartMenuNameFormatString { get; }

        bool SilentlyUninstallRemovedResources { get; }

        bool AutoInstallSubscribedApps { get; }

        bool DontWarnOfRemovedResources { get; }

        bool DontCreateAddRemoveEntry { get; }

        bool AutoReinstallModifiedApps { get; }

        bool AutoRemoveUnsubscribedApps { get; }

        bool TreatAsMandatory { get; }

        bool UnsubscribeOnUninstall { get; }

        bool UseLegacyStore { get; }

        /// <summary>
        /// One of the three members callers can change through this interface.
        /// </summary>
        bool IsMandatory { get; set; }

        bool EnableStartMenuFolder { get; }

        TimeSpan LaunchTimeout { get; }

        bool ConnectionLeasingEnabled { get; }

        bool IsLoaded { get; }

        bool HideStore { get; set; }

        StoreConfigurationStatus StoreConfigurationStatus
        { get; set; }
        void ReInit(string regkey);
    }
}
