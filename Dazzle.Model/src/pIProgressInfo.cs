/*
 * Constant property-name strings for progress info, so name-keyed code shares one spelling of
 * each.
 */
namespace Dazzle.Model {
    public static class pIProgressInfo {
        public const string Job = "Job";
        public const string Percentage = "Percentage";
        public const string ErrorType = "ErrorType";
        public const string HasError = "HasError";
        public const string InProgress = "InProgress";
    }
}
