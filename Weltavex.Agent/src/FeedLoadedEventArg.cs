/*
 * Event data that carries the stream of a loaded feed; the constructor rejects null, so handlers
 * can read Stream without checking.
 */
using System.IO;
namespace Weltavex.Agent
{
    public sealed class FeedLoadedEventArg : System.EventArgs
    {
        private readonly Stream _Stream;
        public FeedLoadedEventArg( Stream stream )
        {
            if(stream == null) throw new System.ArgumentNullException("stream");

            _Stream = stream;
        }

        public Stream Stream
        {
            get
            {
                return _Stream;
            }
        }

    }
}
