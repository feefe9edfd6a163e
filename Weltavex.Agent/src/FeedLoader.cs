/*
 * Holds a thread count and a FeedLoaded handler list. The add and remove accessors are
 * Synchronized and lock the instance, so concurrent subscribers cannot lose each other's changes.
 */
using System;
using System.Runtime.CompilerServices;

namespace Weltavex.Agent
{
    public sealed class FeedLoader
    {
        public delegate void FeedLoadedDelegate( object sender, EventHandler<FeedLoadedEventArg> args );

        private readonly int _ThreadCount;
        private FeedLoadedDelegate _FeedLoaded;

        public FeedLoader( int threadCount )
        {
            _ThreadCount = threadCount;
        }

        public event FeedLoadedDelegate FeedLoaded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _FeedLoaded += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _FeedLoaded -= value;
            }
        }
    }
}
