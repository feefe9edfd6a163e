/*
 * Loads from a new data context the feeds due for update, up to the configured per-thread count,
 * as IFeed values. Execute creates a web request for each feed loaded.
 */
using System.Net;
using System.Linq;
using System.Collections.Generic;
using Weltavex.FeedParser;
namespace Weltavex.Agent
{
    public class AgentTask
    {
        private IEnumerable<IFeed> _Feeds;
        public AgentTask()
        {
            FeedReader.FeedDataContext context = new FeedReader.FeedDataContext();
            _Feeds = context.GetFeedsForUpdate(FeedReader.Agent.Default.FeedsPerThread).Cast<IFeed>();
        }

        public void Execute()
        {
            foreach(IFeed feed in _Feeds)
            {
                WebRequest.Create(feed.Link);
            }
        }
        
        public static void Do()
        {
        }
    }
}
