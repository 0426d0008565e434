using System;
using System.Threading;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// A cancellation source that can be made ready again: Cancel cancels the token handed out so
    /// far, Reset makes Token hand out a fresh, uncancelled one.
    /// </summary>
    public class ManualResetCancellationTokenSource : IDisposable
    {
        private readonly object sync = new object();
        private CancellationTokenSource source = new CancellationTokenSource();

        public CancellationToken Token
        {
            get
            {
                lock (sync)
                {
                    return source.Token;
                }
            }
        }

        public void Cancel()
        {
            lock (sync)
            {
                source.Cancel();
            }
        }

        /// <summary>
        /// The cancelled source is not disposed, as work may still hold its token.
        /// </summary>
        public void Reset()
        {
            lock (sync)
            {
                if (source.IsCancellationRequested)
                {
                    source = new CancellationTokenSource();
                }
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                source.Dispose();
            }
        }
    }
}
