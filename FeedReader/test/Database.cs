/*
 * Empties the tables with raw DELETE statements, then inserts through LINQ to SQL in two submits.
 * The ids are fixed for the run, so every test can look the rows up.
 */
using System;
using Weltavex;

namespace FeedReader
{
    /// <summary>
    /// Test data: an empty Feed database with one user, one folder and one feed with one entry.
    /// </summary>
    internal static class Database
    {
        /// <summary>
        /// NewGuid runs once, when the class is first used, so every Reset call reuses the same
        /// three ids.
        /// </summary>
        public static readonly Guid UserId = Guid.NewGuid(), FolderId = Guid.NewGuid(), FeedId = Guid.NewGuid();

        public static void Reset()
        {
            using (var context = new FeedDataContext())
            {
                // Rates, reads, entries and folder links, which refer to other rows, are deleted
                // before folders, feeds and users.
                foreach (var table in new[] { "FeedItemRate", "FeedItemRead", "FeedItem", "FolderFeed", "Folder", "Feed", "User" })
                    context.ExecuteCommand("DELETE FROM [dbo].[" + table + "]");
                context.Users.InsertOnSubmit(new User { Id = UserId, Name = "reader" });
                // The user is submitted on its own because Folder declares no association to User,
                // so a single submit would not order the folder after it.
                context.SubmitChanges();
                context.Folders.InsertOnSubmit(new Folder { Id = FolderId, UserId = UserId, Name = "News" });
                var feed = new Feed { Id = FeedId, Title = "Liftoff News", Link = "http://127.0.0.1/rss" };
                // The 5000 characters check that long text survives. The feed link carries no
                // port, so the agent tests' listener never serves it.
                feed.Items.Add(new FeedItem { Feed = feed, Title = "Star City", Description = new string('x', 5000), Date = new DateTime(2003, 6, 3, 9, 39, 21), LocalId = "item573".GetGuidByString() });
                context.Feeds.InsertOnSubmit(feed);
                context.SubmitChanges();
            }
        }
    }
}
