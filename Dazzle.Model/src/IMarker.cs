namespace Dazzle.Model {
    /// <summary>
    /// Marker the view model sets on a resource.
    /// </summary>
    public interface IMarker {
    }
}
