using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Dazzle.Browsers;

namespace Dazzle.Tests
{
    /// <summary>
    /// The page side of a script channel: records each call as name(arg|arg).
    /// </summary>
    public class ScriptPage : ICallsToJavascript
    {
        public readonly List<string> Calls = new List<string>();

        public void invokeScriptAsync(string functionName, params object[] args)
        {
            lock (Calls) Calls.Add(functionName + "(" + string.Join("|", args) + ")");
        }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int FreeLoopbackPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
