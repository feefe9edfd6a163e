/*
 * Read-only view of a parsed feed, returned by FeedHelper.GetFeed for both RSS and Atom documents.
 */
using System;
using System.Collections.Generic;

namespace Weltavex.FeedParser
{
    public interface IFeed
    {
        string Title { get; }
        Uri Link { get; }
        string Description { get; }
        DateTime PublicationDate { get; }
        Uri ImageUrl { get; }
        IEnumerable<IFeedItem> Items { get; }
    }
}
