/*
 * Login view operations: leaving it, and reading or saving a device id by numeric callback id.
 */
namespace AuthmanLite
{
    public interface IAuthmanLiteLoginBridge
    {
        void obrotroExitWebview(string stateContext);

        void getDeviceId(ulong callbackId);

        void saveDeviceId(ulong callbackId, string deviceId);
    }
}
