/*
 * Repeatedly downloads each stored feed, parses it with FeedHelper, adds entries not yet stored to
 * that feed's Items, and prints progress and errors to the console. A single data context serves
 * every pass, so entries added during a pass whose submit fails stay pending and are sent with the
 * next submit.
 */
using System.IO;
using System.Net;
using System.Xml;
using System.Linq;
using Weltavex.FeedParser;
using FeedReader;
namespace Weltavex.Agent
{
    public static class Registrator
    {
        /// <summary>
        /// Console entry point that runs the same update loop as the service, but never ends on its
        /// own and prints progress.
        /// </summary>
        public static void Main(string[] args)
        {
            // The while(true) loop has no exit of its own, so this context stays open for as long
            // as the process runs.
            using(FeedDataContext context = new FeedDataContext())
            {
                while(true)
                {
                    try
                    {
                        // Enumerating context.Feeds runs a query on each pass, so feeds added to
                        // the database between passes are included.
                        foreach(Feed feed in context.Feeds)
                        {
                            System.Console.WriteLine("Рассматривается фид: {0}", feed.Title);
                            // An error in one feed prints only its message, and the loop moves on
                            // to the next feed; any entries added from this feed before the error
                            // stay in the context.
                            try
                            {
                                WebRequest request = WebRequest.Create(feed.Link);
                                using Stream stream = request.GetResponse().GetResponseStream();
                                XmlReader reader = XmlReader.Create(stream);

                                // The duplicate check below reads feed.Items, which already holds
                                // the entries added earlier in this loop, so a LocalId repeated
                                // within one download is added once.
                                foreach(IFeedItem feedItem in FeedHelper.GetFeed(reader).Items)
                                {
                                    // Any stored item with the same LocalId counts as a duplicate, so
                                    // the entry is skipped.
                                    int exists = feed.Items.Where(curr => curr.LocalId == feedItem.LocalId).Count();
                                    if(exists > 0) continue;

                                    // Unlike AgentService and FeedReaderTask, this code gives each
                                    // new entry an Id of its own from a fresh Guid.
                                    FeedItem item = new FeedItem
                                    {
                                        Id = System.Guid.NewGuid(),
                                        Author = feedItem.Author,
                                        Date = feedItem.PublicationDate,
                                        Description = feedItem.Description,
                                        Feed = feed,
                                        Link = feedItem.Link?.ToString(),
                                        LocalId = feedItem.LocalId,
                                        Title = feedItem.Title
                                    };
                                    feed.Items.Add(item);

                                    System.Console.WriteLine("Добавлена запись: {0}", feedItem.Title);
                                }
                            }
                            catch(System.Exception e)
                            {
                                System.Console.WriteLine("Ошибка: {0}", e.Message);
                            }
                        }
                        // Submits once per pass over all feeds, then the next pass starts at once with
                        // no pause.
                        context.SubmitChanges();
                    }
                    catch(System.Exception e)
                    {
                        System.Console.WriteLine("Ошибка: {0}", e.Message);
                    }
                }
            }
        }
    }
}
