/*
 * Runs as a Windows service that keeps downloading every stored feed, adds the entries whose
 * LocalId the feed does not yet hold, and submits them through one data context held open while
 * the worker runs. OnStart and OnContinue start a worker thread on MainTask. OnPause, OnStop and
 * OnShutdown clear _Ok and block on _WaitHandle until that thread ends its current pass, disposes
 * the context and signals. A later continue builds a new handle, thread and context.
 */
using System.IO;
using System.Net;
using System.Xml;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.Collections.Generic;
using Weltavex.FeedParser;
using FeedReader;
namespace Weltavex.Agent
{
    /// <summary>
    /// Windows service that loops over every stored feed, adds new entries and submits them, until
    /// stopped by pause, stop or shutdown.
    /// </summary>
    public class AgentService : ServiceBase
    {
        private Thread _Thread;
        /// <summary>
        /// The worker checks this flag only between passes, so a pause or stop waits for a whole
        /// pass to finish.
        /// </summary>
        private bool _Ok;
        private ManualResetEvent _WaitHandle;

        public static void Main()
        {
            Run( new AgentService() );
        }

        public AgentService()
        {
            ServiceName = "Weltavex.Agent";
            CanPauseAndContinue = CanShutdown = true;
        }

        protected override void OnStart( string[] args )
        {
            OnContinue();
        }
        protected override void OnPause()
        {
            _Ok = false;
            // Blocks the service control call until MainTask has left its loop and disposed the
            // data context.
            _WaitHandle.WaitOne();
        }
        protected override void OnContinue()
        {
            // The handle is created before the thread starts because MainTask sets it on exit, and
            // the pause and stop handlers wait on it.
            _WaitHandle = new ManualResetEvent( false );
            _Thread = new Thread( MainTask );
            // Set before Start so the worker's first loop check does not end it at once.
            _Ok = true;
            _Thread.Start();
        }
        protected override void OnStop()
        {
            OnShutdown();
        }
        protected override void OnShutdown()
        {
            _Ok = false;
            _WaitHandle.WaitOne();
        }
        protected void MainTask()
        {
            using(FeedDataContext context = new FeedDataContext())
            {
                while(_Ok)
                {
                    // A pass that fails, as when the database refuses its submit, is logged and
                    // the next pass starts; its entries stay in the context for the next submit.
                    try
                    {
                        foreach(Feed feed in context.Feeds)
                        {
                            try
                            {
                                WebRequest request = WebRequest.Create( feed.Link );
                                using Stream stream = request.GetResponse().GetResponseStream();
                                XmlReader reader = XmlReader.Create( stream );

                                // Keeps only downloaded items whose LocalId is not in feed.Items.
                                // Each new entry is added before the next item is tested, so
                                // stored id a with downloaded a, b, b gives one new entry, b.
                                IEnumerable<IFeedItem> items = from curr in FeedHelper.GetFeed( reader ).Items
                                                               where (from exists in feed.Items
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
                                        Feed = feed,
                                        Link = item.Link?.ToString(),
                                        LocalId = item.LocalId,
                                        Title = item.Title
                                    };
                                    feed.Items.Add( feedItem );
                                }
                            }
                            catch(System.Exception e)
                            {
                                Trace.TraceError( "{0}: {1}", feed.Link, e );
                            }
                        }
                        // One submit covers every feed in the pass, and a feed whose download
                        // failed adds nothing to it.
                        context.SubmitChanges();
                    }
                    catch(System.Exception e)
                    {
                        Trace.TraceError( e.ToString() );
                    }
                }
            }
            // Wakes a waiting pause or stop call only after the loop has ended and the context is
            // disposed.
            _WaitHandle.Set();
        }
    }
}
