/*
 * Carries the store reference URI and the request id that RefreshTokenFlowTriggered passes to
 * RefreshFlowTriggeredEvent subscribers.
 */
using System;

namespace AuthmanLite
{
    public class RefreshFlowTriggeredEventArgs : EventArgs
    {
        public string ReferenceUri { get; set; }
        public string Id { get; set; }

        public RefreshFlowTriggeredEventArgs(string referenceUri, string id)
        {
            this.ReferenceUri = referenceUri;
            this.Id = id;
        }
    }
}
