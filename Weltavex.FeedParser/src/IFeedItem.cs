/*
 * Read-only view of one feed entry, with a Guid LocalId alongside the feed-supplied fields.
 */
using System;

namespace Weltavex.FeedParser
{
    public interface IFeedItem
    {
        string Title { get; }
        Uri Link { get; }
        string Description { get; }
        string Author { get; }
        DateTime PublicationDate { get; }

        Guid LocalId { get; }
    }
}
