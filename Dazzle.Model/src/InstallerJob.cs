namespace Dazzle.Model {
    /// <summary>
    /// An install job; Status is what IResource.Install returns.
    /// </summary>
    public class InstallerJob {
        public enum Status {
            NotStarted,
            InProgress,
            Succeeded,
            Failed
        }
    }
}
