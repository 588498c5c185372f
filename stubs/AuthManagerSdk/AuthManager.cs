// Stand-in for the sign-in client SDK (an outside library that isn't served): only the types
// that the model's authentication interfaces name, with nothing of the SDK's behaviour.
using System;

namespace Obrotro.DeliveryServices.Clients.AuthManager {
    [Flags]
    public enum AuthenticationFlags {
        None = 0
    }

    public enum AuthenticationResult {
        Success
    }

    public enum HttpFailureReason {
        None
    }

    public interface IAMHttpRequest {
    }

    public delegate void UIStatusChangeDelegate();
}
