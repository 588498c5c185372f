using System.Windows;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// The app's main WPF window, as the web modules drive it.
    /// </summary>
    public interface IHostIndexControls
    {
        View CurrentView { get; set; }

        WindowVisibilityState WindowVisibilityState { get; set; }

        /// <summary>
        /// Remembers the current view, so closing the add-account view can go back to it.
        /// </summary>
        void PreserveViewBeforeAddAccount();

        void HandleCloseOnAddAccount();

        void RestoreWindowToAppropriateState(bool restoreWithoutForegrounding);

        void BringGridToFront(Grids grid);

        void InitialiseViewProperties(UIElement element, Visibility visibility);

        void AddElementToGrid(UIElement element, Grids grid);

        void RemoveElementFromGrid(Grids grid);

        void StartTryOfflineBannerTimer();

        void UpdateStoreNameAndUrl(string referenceUri);
    }

    /// <summary>
    /// The views of the main window.
    /// </summary>
    public enum View
    {
        Index,
        Store,
        WebUI,
        AddAccount,
        AccountConfig,
        CustomPortal,
        LoginPage,
        Error
    }

    /// <summary>
    /// The grids (layers) of the main window.
    /// </summary>
    public enum Grids
    {
        Home,
        MainGrid,
        LoginPage,
        AccountMigrationGrid
    }

    public class WindowVisibilityState
    {
        public bool IsOnScreen { get; set; }
    }

    /// <summary>
    /// How the login page was left.
    /// </summary>
    public enum LoginPageAction
    {
        Back,
        LoggedIn,
        LoggedOut
    }
}
