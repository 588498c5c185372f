/*
 * Migration progress with explicit values 0 to 3; the default 0 is None.
 */
namespace Dazzle.Model {
    public enum WSMigrationState {
        None = 0,
        InProgress = 1,
        Complete =2,
        ClearCache = 3
    }
}
