namespace Dazzle.Model {
    /// <summary>
    /// This bit of the Resource is specifically for the View Model
    /// </summary>
    public interface IResourceViewModel {
        /// <summary>
        /// View-only state the UI uses to pick a style; not part of what the store sends.
        /// </summary>
        bool ShowBorder {
            get;
            set;
        }

        IMarker Marker {
            get;
            set;
        }
    }
}
