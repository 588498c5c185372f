/*
 * Pairs one pending request with its reply. The controller stores the context under a request id,
 * and a reply handler fills Response or LoggedOnState and then calls GotResponse, after which the
 * waiting caller reads them. A blocking context holds the caller on an event, while a non-blocking
 * one completes a task instead.
 */
using System.Threading.Tasks;

namespace AuthmanLite
{
    public class AMLRequestContext : IAMLRequestContext
    {
        public IAMLResponse Response { get; set; }
        public string Token { get; set; }

        public TaskCompletionSource<IAMLResponse> responseCompletion { get; private set; }

        public bool LoggedOnState { get; set; }

        private System.Threading.ManualResetEventSlim ev;

        /// <summary>
        /// Only one of ev and responseCompletion is created, so WaitForResponse does nothing for a
        /// non-blocking context, and WaitForResponseCompletion returns null for a blocking one.
        /// </summary>
        public AMLRequestContext(bool blocking)
        {
            if (blocking)
                this.ev = new System.Threading.ManualResetEventSlim(false);
            else
                this.responseCompletion = new System.Threading.Tasks.TaskCompletionSource<IAMLResponse>();
        }

        /// <summary>
        /// Assign Response first, because SetResult reads it here. The event is never reset, so a
        /// context serves one request, and a second SetResult on the same context throws
        /// InvalidOperationException.
        /// </summary>
        public void GotResponse()
        {
            if (ev != null)
                ev.Set();
            if (responseCompletion != null)
                responseCompletion.SetResult(Response);
        }

        public void WaitForResponse()
        {
            if (ev != null)
                ev.Wait();
        }
        public Task<IAMLResponse> WaitForResponseCompletion()
        {
            if (responseCompletion != null)
                return responseCompletion.Task;
            return null;
        }
    }
}
