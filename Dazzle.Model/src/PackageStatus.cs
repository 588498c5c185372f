/*
 * Local package status; the default value 0 is NotApplicable, and Error is 4.
 */
namespace Dazzle.Model {
    public enum PackageStatus {
        NotApplicable = 0,
        NoLocalPackage = 1,
        GotLocalPackage = 2,
        Pending = 3,
        Error = 4
    }
}
