/*
 * Tracks one pending request: its response, logged-on flag, and a completion source that lets
 * callers wait synchronously or asynchronously.
 */
using System.Threading.Tasks;

namespace AuthmanLite
{
    public interface IAMLRequestContext
    {
        IAMLResponse Response { get; set; }

        TaskCompletionSource<IAMLResponse> responseCompletion { get; }

        bool LoggedOnState { get; set; }

        void GotResponse();

        void WaitForResponse();

        Task<IAMLResponse> WaitForResponseCompletion();
    }
}
