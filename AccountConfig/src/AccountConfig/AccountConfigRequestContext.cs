/*
 * Pairs a response string with one completion signal. A blocking context gets only a
 * ManualResetEventSlim, and a non-blocking one gets only a TaskCompletionSource. Set Response
 * first, then call GotResponse. WaitForResponse blocks only in blocking mode.
 */
using System.Threading;
using System.Threading.Tasks;

namespace AccountConfig
{
    public interface IAccountConfigRequestContext
    {
        string Response { get; set; }
        TaskCompletionSource<string> responseCompletion { get; }
        void WaitForResponse();
        void GotResponse();
    }

    public class AccountConfigRequestContext : IAccountConfigRequestContext
    {
        /// <summary>
        /// In non-blocking mode this stays null, so WaitForResponse returns immediately.
        /// </summary>
        private ManualResetEventSlim ev; // if this is non null it means to wait on the wait event as well
        public string Response { get; set; }
        public TaskCompletionSource<string> responseCompletion { get; private set; }

        public AccountConfigRequestContext(bool blocking)
        {
            if (blocking)
            {
                ev = new ManualResetEventSlim(false);
            }
            else
            {
                responseCompletion = new TaskCompletionSource<string>();
            }
        }

        public void GotResponse()
        {
            ev?.Set();

            // In non-blocking mode a second call throws, because TaskCompletionSource.SetResult
            // rejects an already completed task.
            responseCompletion?.SetResult(Response);
        }

        public void WaitForResponse()
        {
            ev?.Wait();
        }
    }
}
