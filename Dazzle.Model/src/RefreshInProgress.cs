/*
 * Which refresh is running; 0 is None, then Local 1 and Network 2.
 */
namespace Dazzle.Model {
    public enum RefreshInProgress {
        None = 0,
        Local = 1,
        Network = 2
    }
}
