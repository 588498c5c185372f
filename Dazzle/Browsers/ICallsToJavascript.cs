namespace Dazzle.Browsers
{
    /// <summary>
    /// Calls from native code into a page's script.
    /// </summary>
    public interface ICallsToJavascript
    {
        void invokeScriptAsync(string functionName, params object[] args);
    }
}
