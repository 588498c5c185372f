/*
 * Recommendation level, rising from None 0 to Recommended 1 to Required 2.
 */
namespace Dazzle.Model {
    public enum RecommendedMode {
        None = 0,
        Recommended = 1,
        Required = 2
    }
}
