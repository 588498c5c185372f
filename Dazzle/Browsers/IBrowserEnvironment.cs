namespace Browsers
{
    /// <summary>
    /// The environment the host makes browser views in; handed to the browser factory.
    /// </summary>
    public interface IBrowserEnvironment
    {
    }
}
