// Stand-in for XNA 4.0's Xbox services: the result of an operation that the stand-ins finish at
// once (no Guide pane, no device selector).
using System;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// An IAsyncResult that is complete from the start; its wait handle is already set.
    /// </summary>
    internal sealed class CompletedAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent waitHandle = new ManualResetEvent(true);

        public CompletedAsyncResult(object state, object result, AsyncCallback callback)
        {
            AsyncState = state;
            Result = result;
            if (callback != null)
                callback(this);
        }

        public object Result { get; private set; }
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return waitHandle; } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }
}
