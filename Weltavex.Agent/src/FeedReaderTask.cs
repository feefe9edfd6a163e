/*
 * Downloads one feed asynchronously and adds to it the entries whose LocalId it lacks. The
 * constructor starts the request at once, so the callback can run on a pool thread before the
 * caller has gone on. New entries are only added to the feed's Items collection, and nothing here
 * saves them.
 */
using System.IO;
using System.Net;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using Weltavex.FeedParser;
using FeedReader;
namespace Weltavex.Agent
{
    public class FeedReaderTask
    {
        private readonly Feed _Feed;
        private readonly WebRequest _Request;

        public FeedReaderTask( Feed feed )
        {
            if(feed == null) throw new System.ArgumentNullException("feed");

            _Feed = feed;
            _Request = WebRequest.Create( feed.Link );
            // No state object is passed because the callback reaches the request and the feed
            // through the instance fields.
            _Request.BeginGetResponse( OnProcess, null );
        }

        private void OnProcess( System.IAsyncResult result )
        {
            if(!result.IsCompleted) return;

            // A failed download or parse is logged; an exception left to reach the thread pool
            // would end the process.
            try
            {
                using Stream stream = _Request.EndGetResponse( result ).GetResponseStream();
                XmlReader reader = XmlReader.Create( stream );
                // With stored id x and downloaded x, y, y, only one new entry y results. Each
                // entry is added before the next item is tested, so an id repeated within one
                // download is added once.
                IEnumerable<IFeedItem> items = from curr in FeedHelper.GetFeed( reader ).Items
                                               where (from exists in _Feed.Items
                                                      where exists.LocalId == curr.LocalId
                                                      select exists).FirstOrDefault() == null
                                               select curr;
                foreach(IFeedItem item in items)
                {
                    FeedItem feedItem = new FeedItem
                    {
                        Author = item.Author,
                        Date = item.PublicationDate,
                        Description = item.Description,
                        Feed = _Feed,
                        Link = item.Link?.ToString(),
                        LocalId = item.LocalId,
                        Title = item.Title
                    };
                    _Feed.Items.Add( feedItem );
                }
            }
            catch(System.Exception e)
            {
                System.Diagnostics.Trace.TraceError( "{0}: {1}", _Feed.Link, e );
            }
        }
    }
}
