// Stand-in for the Receiver program's interface, a host program that isn't here: it records what
// it is asked and never calls back, as Receiver would when a configure request finishes.
using System.Collections.Generic;

namespace ReceiverLib
{
    public interface IReceiverApplication
    {
        void ConfigureCR(string url, int flags, int windowHandle, string requestId);

        void CancelConfigureCR();

        void TrustAccount(string ctxAccountId, bool trust);

        void SendNotificationToClients();
    }

    public class ReceiverApplication : IReceiverApplication
    {
        public List<string> PendingRequests { get; } = new List<string>();

        public HashSet<string> TrustedAccounts { get; } = new HashSet<string>();

        public int NotificationsSent { get; private set; }

        public void ConfigureCR(string url, int flags, int windowHandle, string requestId) => PendingRequests.Add(requestId);

        public void CancelConfigureCR() => PendingRequests.Clear();

        public void TrustAccount(string ctxAccountId, bool trust)
        {
            if (trust)
                TrustedAccounts.Add(ctxAccountId);
            else
                TrustedAccounts.Remove(ctxAccountId);
        }

        public void SendNotificationToClients() => NotificationsSent++;
    }
}
