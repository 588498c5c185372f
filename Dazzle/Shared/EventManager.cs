/*
 * Broadcasts named app events through one static event, passing the sender and an EventArgs
 * subclass that records when the event happened. Publishers call SendEvent with a name and one of
 * the TimedEventArgs types. Listeners subscribe to EventSent and tell events apart by name or by
 * argument type. The handler list is static, so a subscription lasts until it is removed or the
 * process ends.
 */
using System;

namespace Shared
{
    /// <summary>
    /// The app's named events; listeners subscribe to EventSent.
    /// </summary>
    public static class EventManager
    {
        public static event Action<string, object, EventArgs> EventSent;

        public static void SendEvent(string eventName, object sender, EventArgs args)
        {
            // With no subscribers the null-conditional makes this do nothing. Handlers run one
            // after another on the caller's thread, and an exception from one reaches the caller
            // and stops the handlers after it.
            EventSent?.Invoke(eventName, sender, args);
        }
    }

    /// <summary>
    /// An event that happened at Timestamp.
    /// </summary>
    public abstract class TimedEventArgs : EventArgs
    {
        /// <summary>
        /// The time comes from the caller, not the clock, so it is whatever moment the publisher
        /// chooses to pass.
        /// </summary>
        protected TimedEventArgs(DateTime timestamp)
        {
            Timestamp = timestamp;
        }

        public DateTime Timestamp { get; }
    }

    public class AddAccountWindowDisplayedEventArgs : TimedEventArgs
    {
        public AddAccountWindowDisplayedEventArgs(DateTime timestamp) : base(timestamp) { }
    }

    public class AddAccountFlowStartedEventArgs : TimedEventArgs
    {
        public AddAccountFlowStartedEventArgs(DateTime timestamp) : base(timestamp) { }
    }

    public class AddAccountFlowFinishedEventArgs : TimedEventArgs
    {
        public AddAccountFlowFinishedEventArgs(DateTime timestamp) : base(timestamp) { }
    }

    public class LoginPageLoadedEventArgs : TimedEventArgs
    {
        public LoginPageLoadedEventArgs(DateTime timestamp) : base(timestamp) { }
    }

    public class LoginStartedEventArgs : TimedEventArgs
    {
        public LoginStartedEventArgs(DateTime timestamp, string referenceUri) : base(timestamp)
        {
            ReferenceUri = referenceUri;
        }

        public string ReferenceUri { get; }
    }

    public class LoginFinishedEventArgs : TimedEventArgs
    {
        public LoginFinishedEventArgs(DateTime timestamp) : base(timestamp) { }
    }

    public class LoginFailedEventArgs : TimedEventArgs
    {
        public LoginFailedEventArgs(DateTime timestamp) : base(timestamp) { }
    }

    public class WorkspaceLoadStartedEventArgs : TimedEventArgs
    {
        public WorkspaceLoadStartedEventArgs(DateTime timestamp) : base(timestamp) { }
    }

    public class RefreshTokenFlowFinishedEventArgs : TimedEventArgs
    {
        public RefreshTokenFlowFinishedEventArgs(string referenceUri, DateTime timestamp) : base(timestamp)
        {
            ReferenceUri = referenceUri;
        }

        public string ReferenceUri { get; }
    }
}
