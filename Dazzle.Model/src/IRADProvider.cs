namespace Dazzle.Model {
    /// <summary>
    /// Interface for anything that can spit out RAD files
    /// </summary>
    public interface IRADProvider {
        /// <summary>
        /// Get the contents of a RAD file given this provider and the Private Id of a resource
        /// </summary>
        string GetRadFile(string privateid, bool allowCredUi);

        /// <summary>
        /// Get the contents of a RAD file given this provider and resource
        /// </summary>
        string GetRadFile(IResource r, bool allowCredUi);

    }
}
