// Stand-in for the app's analytics client, whose service is a server that isn't here: events are
// kept in memory and sent nowhere.
using System.Collections.Generic;

namespace Analytics
{
    public interface ICtxAnalytics
    {
        void SendEvent(string category, string action, string label);
    }

    public class CtxAnalytics : ICtxAnalytics
    {
        private static readonly CtxAnalytics instance = new CtxAnalytics();

        public List<string[]> SentEvents { get; } = new List<string[]>();

        public static ICtxAnalytics GetAnalytics() => instance;

        public void SendEvent(string category, string action, string label)
        {
            lock (SentEvents)
                SentEvents.Add(new[] { category, action, label });
        }
    }
}
