/*
 * Event data for a browser view's loading state; IsLoading true while loading.
 */
using System;

namespace Dazzle.Browsers
{
    public class CtxLoadingStateChangedEventArgs : EventArgs
    {
        public bool IsLoading { get; set; }
    }
}
