namespace Dazzle.Model {
    /// <summary>
    /// Prompt mode a resource may carry; IResource.ObrotroOnlinePromptMode is null when none was given.
    /// </summary>
    public enum ObrotroOnlinePromptMode {
    }
}
