using System.Runtime.InteropServices;
using ReceiverLib;

namespace Dazzle.BaseClassLibrary.AppReceiverWrapper
{
    /// <summary>
    /// What the app asks of the Receiver program.
    /// </summary>
    public interface IAppReceiverWrapper
    {
        /// <summary>
        /// Starts configuring the store at url; Receiver answers later with the request id.
        /// </summary>
        void ConfigureCR(string url, int flags, int windowHandle, string requestId);

        void CancelConfigureCR();

        void TrustAccount(string ctxAccountId, bool trust);

        /// <summary>
        /// Lets the Receiver process bring its windows to the foreground.
        /// </summary>
        bool AllowSetForegroundWindow(int processId);

        void SendNotificationToClients();
    }

    public class AppReceiverWrapper : IAppReceiverWrapper
    {
        [DllImport("user32.dll", EntryPoint = "AllowSetForegroundWindow", SetLastError = true)]
        private static extern bool NativeAllowSetForegroundWindow(int processId);

        private readonly IReceiverApplication receiver = new ReceiverApplication();

        public void ConfigureCR(string url, int flags, int windowHandle, string requestId) => receiver.ConfigureCR(url, flags, windowHandle, requestId);

        public void CancelConfigureCR() => receiver.CancelConfigureCR();

        public void TrustAccount(string ctxAccountId, bool trust) => receiver.TrustAccount(ctxAccountId, trust);

        public bool AllowSetForegroundWindow(int processId) => NativeAllowSetForegroundWindow(processId);

        public void SendNotificationToClients() => receiver.SendNotificationToClients();
    }
}
