/*
 * Reconnect outcome with implicit values 0 to 4, so member order sets each number.
 */
namespace Dazzle.Model {
    public enum ReconnectStatus {
        Success, 
        SilentFailure,
        InteractiveError,
        Cancel,
        Success_AppFound
    }
}
