using System;
using System.Windows.Threading;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// Runs work on the UI thread.
    /// </summary>
    public interface IDispatcher
    {
        void Invoke(Action action);
    }

    /// <summary>
    /// The dispatcher of the thread that first asks for the instance (the UI thread).
    /// </summary>
    public class CurrentDispatcherWrapper : IDispatcher
    {
        private static CurrentDispatcherWrapper instance;

        private readonly Dispatcher dispatcher;

        private CurrentDispatcherWrapper(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public static CurrentDispatcherWrapper Instance => instance ?? (instance = new CurrentDispatcherWrapper(Dispatcher.CurrentDispatcher));

        public void Invoke(Action action)
        {
            dispatcher.Invoke(action);
        }
    }
}
