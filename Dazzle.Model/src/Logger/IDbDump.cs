namespace Dazzle.Logger {
    /// <summary>
    /// An object that can be written to the trace database dump.
    /// </summary>
    public interface IDbDump {
    }
}
