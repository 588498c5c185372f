/*
 * A single resource kind, not flags; the default 0 is None.
 */
namespace Dazzle.Model {
    public enum ResourceType {
        None = 0,
        Application = 1,
        Desktop = 2,
        Document = 3
    }
}
