/*
 * List display state; Loading is 0, so a default value means Loading.
 */
namespace Dazzle.Model {
    public enum ListState {
        Loading = 0, 
        Error = 1,
        Empty = 2,
        Full = 3
    }
}
