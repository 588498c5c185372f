namespace Dazzle.Model {
    /// <summary>
    /// Progress of a resource's job; its change keys are in pIProgressInfo.
    /// </summary>
    public interface IProgressInfo {
    }
}
