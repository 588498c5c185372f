/*
 * Refresh source choice with explicit values 0 to 5; the default 0 is LocalOnly.
 */
namespace Dazzle.Model {
    public enum RefreshMode {
        LocalOnly = 0,
        CachedOnly = 1,
        CachedOrNetwork = 2,
        Network = 3,
        NetworkIfNeverDone = 4,
        PeriodicNetwork = 5
    }
}
