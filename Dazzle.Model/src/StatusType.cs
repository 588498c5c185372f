/*
 * Status kinds with implicit values 0 to 3, so member order fixes the numbers.
 */
namespace Dazzle.Model {
    public enum StatusType {
        Text,
        DownloadProgress,
        RefreshProgress,
        ContextMessage
    }
}
