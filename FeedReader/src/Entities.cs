/*
 * Maps the Feed database's tables to LINQ to SQL entity classes: folders, users, feeds, their
 * entries, folder-to-feed links, and per-user read marks and rates. Feed and FeedItem point at
 * each other through FeedId. They also implement the parser's IFeed and IFeedItem, so code written
 * against those interfaces reads stored and downloaded feeds alike. The link, read and rate tables
 * have two-column primary keys, so each pair of ids can occur at most once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Weltavex.FeedParser;

namespace FeedReader
{
    [Table(Name = "dbo.Folder")]
    public class Folder
    {
        [Column(IsPrimaryKey = true)]
        public Guid Id { get; set; }

        [Column]
        public Guid UserId { get; set; }

        [Column(CanBeNull = false)]
        public string Name { get; set; }
    }

    /// <summary>
    /// A stored feed; as IFeed it is the same view that the parser gives of a downloaded one.
    /// </summary>
    [Table(Name = "dbo.Feed")]
    public class Feed : IFeed
    {
        /// <summary>
        /// Backing store named by the association's Storage; it is created here, so Items is never
        /// null on a new Feed.
        /// </summary>
        private EntitySet<FeedItem> _Items = new EntitySet<FeedItem>();

        [Column(IsPrimaryKey = true)]
        public Guid Id { get; set; }

        [Column]
        public string Title { get; set; }

        [Column(CanBeNull = false)]
        public string Link { get; set; }

        [Column]
        public string Description { get; set; }

        [Column]
        public string ImageUrl { get; set; }

        [Column]
        public DateTime? PublicationDate { get; set; }

        /// <summary>
        /// With OtherKey FeedId, the entries are the FeedItem rows whose FeedId equals this Id. The
        /// setter copies the given entries into the existing set through Assign instead of
        /// replacing it.
        /// </summary>
        [Association(Storage = "_Items", OtherKey = "FeedId")]
        public EntitySet<FeedItem> Items
        {
            get { return _Items; }
            set { _Items.Assign(value); }
        }

        /// <summary>
        /// A stored link that is not an absolute URI makes this throw.
        /// </summary>
        Uri IFeed.Link { get { return new Uri(Link); } }
        /// <summary>
        /// A null date becomes DateTime.MinValue.
        /// </summary>
        DateTime IFeed.PublicationDate { get { return PublicationDate.GetValueOrDefault(); } }
        Uri IFeed.ImageUrl { get { return ImageUrl == null ? null : new Uri(ImageUrl); } }
        IEnumerable<IFeedItem> IFeed.Items { get { return Items.Cast<IFeedItem>(); } }
    }

    [Table(Name = "dbo.FolderFeed")]
    public class FolderFeed
    {
        [Column(IsPrimaryKey = true)]
        public Guid FolderId { get; set; }

        [Column(IsPrimaryKey = true)]
        public Guid FeedId { get; set; }
    }

    [Table(Name = "dbo.User")]
    public class User
    {
        [Column(IsPrimaryKey = true)]
        public Guid Id { get; set; }

        [Column(CanBeNull = false)]
        public string Name { get; set; }
    }

    [Table(Name = "dbo.FeedItemRead")]
    public class FeedItemRead
    {
        [Column(IsPrimaryKey = true)]
        public Guid UserId { get; set; }

        [Column(IsPrimaryKey = true)]
        public Guid FeedItemId { get; set; }
    }

    /// <summary>
    /// An entry of a stored feed; its Id is made by the database.
    /// </summary>
    [Table(Name = "dbo.FeedItem")]
    public class FeedItem : IFeedItem
    {
        private EntityRef<Feed> _Feed;

        /// <summary>
        /// The database fills this in on insert, so new entries are added with Id left empty;
        /// FeedDataContextTest checks that it comes back non-empty.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public Guid Id { get; set; }

        [Column]
        public Guid FeedId { get; set; }

        [Column]
        public string Title { get; set; }

        [Column]
        public string Link { get; set; }

        [Column]
        public string Description { get; set; }

        [Column]
        public string Author { get; set; }

        [Column]
        public DateTime Date { get; set; }

        /// <summary>
        /// Derived from the entry's own id text by GetGuidByString; the agent tests show that an
        /// entry whose LocalId is already held is not added again.
        /// </summary>
        [Column]
        public Guid LocalId { get; set; }

        /// <summary>
        /// IsForeignKey with ThisKey FeedId: this entry's FeedId refers to the owning Feed's Id.
        /// </summary>
        [Association(Storage = "_Feed", ThisKey = "FeedId", IsForeignKey = true)]
        public Feed Feed
        {
            get { return _Feed.Entity; }
            set { _Feed.Entity = value; }
        }

        /// <summary>
        /// A null Link gives a null Uri, so entries without a link pass through.
        /// </summary>
        Uri IFeedItem.Link { get { return Link == null ? null : new Uri(Link); } }
        DateTime IFeedItem.PublicationDate { get { return Date; } }
    }

    [Table(Name = "dbo.FeedItemRate")]
    public class FeedItemRate
    {
        [Column(IsPrimaryKey = true)]
        public Guid UserId { get; set; }

        [Column(IsPrimaryKey = true)]
        public Guid FeedItemId { get; set; }

        [Column]
        public short Rate { get; set; }
    }
}
