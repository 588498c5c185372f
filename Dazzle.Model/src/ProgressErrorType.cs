/*
 * Progress error severity in steps of ten; the default 0 means None.
 */
namespace Dazzle.Model {
    public enum ProgressErrorType {
        None = 0,
        Temporary = 10,
        Permanent = 20
    }
}
