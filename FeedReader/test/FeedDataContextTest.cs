/*
 * Checks the data layer against the rows Database.Reset rebuilds before each test. It covers
 * entries read back with generated ids, all-or-nothing SubmitChanges, the order in which
 * GetFeedsForUpdate hands out feeds, and the procedures for subscribing, rating and marking
 * entries read. The procedures return 0 on success and a non-zero value for an unknown user name.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using NUnit.Framework;

namespace FeedReader
{
    /// <summary>
    /// The data layer's jobs, through new FeedDataContext() as the agent makes it.
    /// </summary>
    public class FeedDataContextTest
    {
        [SetUp]
        public void SetUp()
        {
            Database.Reset();
        }

        [Test]
        public void FeedsAndEntriesAreReadBack()
        {
            using (var context = new FeedDataContext())
            {
                var item = context.Feeds.Single(f => f.Id == Database.FeedId).Items.Single();
                // Id was never set on insert, so a non-empty value shows the database generated
                // it.
                Assert.AreNotEqual(Guid.Empty, item.Id);
                Assert.AreEqual("Star City", item.Title);
                Assert.AreEqual(new string('x', 5000), item.Description);
                Assert.AreEqual(new DateTime(2003, 6, 3, 9, 39, 21), item.Date);
                // Reset sets no entry link, and it comes back as null rather than as an empty
                // string.
                Assert.IsNull(item.Link);
            }
        }

        [Test]
        public void SubmitChangesStoresNothingWhenAStatementFails()
        {
            using (var context = new FeedDataContext())
            {
                context.Feeds.InsertOnSubmit(new Feed { Id = Guid.NewGuid(), Link = "http://127.0.0.1/atom" });
                // Reuses the existing feed's Id, so this insert breaks the primary key. The first
                // insert is then not stored either, which leaves only Reset's feed.
                context.Feeds.InsertOnSubmit(new Feed { Id = Database.FeedId, Link = "http://127.0.0.1/other" });
                Assert.Throws<SqlException>(() => context.SubmitChanges());
            }
            using (var context = new FeedDataContext())
                Assert.AreEqual(1, context.Feeds.Count());
        }

        [Test]
        public void GetFeedsForUpdateHandsOutTheFeedsUpdatedLongestAgo()
        {
            using (var context = new FeedDataContext())
            {
                context.Feeds.InsertOnSubmit(new Feed { Id = Guid.NewGuid(), Link = "http://127.0.0.1/atom" });
                context.Feeds.InsertOnSubmit(new Feed { Id = Guid.NewGuid(), Link = "http://127.0.0.1/dead" });
                context.SubmitChanges();
                // Reset's feed and these two make three. The first call hands out two, and the
                // second call must include the third, which no call has handed out yet.
                var first = context.GetFeedsForUpdate(2).Select(f => f.Link).ToList();
                var second = context.GetFeedsForUpdate(2).Select(f => f.Link).ToList();
                Assert.AreEqual(2, first.Count);
                CollectionAssert.Contains(second, context.Feeds.Select(f => f.Link).ToList().Except(first).Single());
                // A null count hands out every feed: three here.
                Assert.AreEqual(3, context.GetFeedsForUpdate(null).Count());
            }
        }

        [Test]
        public void SubscribePutsAFeedIntoTheFolderOnce()
        {
            using (var context = new FeedDataContext())
            {
                // Reset already stored this link, so no new feed is made. The repeated atom link
                // adds one feed and one folder entry, not two.
                Assert.AreEqual(0, context.Subscribe(Database.FolderId, "http://127.0.0.1/rss"));
                Assert.AreEqual(0, context.Subscribe(Database.FolderId, "http://127.0.0.1/atom"));
                Assert.AreEqual(0, context.Subscribe(Database.FolderId, "http://127.0.0.1/atom"));
                Assert.AreEqual(2, context.Feeds.Count());
                // Both feeds end up in the folder, each exactly once.
                CollectionAssert.AreEquivalent(context.Feeds.Select(f => f.Id), context.FolderFeeds.Where(f => f.FolderId == Database.FolderId).Select(f => f.FeedId));
            }
        }

        [Test]
        public void RatesOfUsersAreSummedAndReplaced()
        {
            using (var context = new FeedDataContext())
            {
                var itemId = context.FeedItems.Single().Id;
                context.Users.InsertOnSubmit(new User { Id = Guid.NewGuid(), Name = "writer" });
                context.SubmitChanges();
                Assert.AreEqual(0, context.SetFeedItemRate("reader", itemId, 3));
                Assert.AreEqual(0, context.SetFeedItemRate("writer", itemId, 2));
                // Rates of different users add up: 3 + 2 = 5.
                Assert.AreEqual(5, context.GetFeedItemRate(itemId));
                // Replaces the reader's 3 instead of adding a row, so the sum becomes -1 + 2 = 1.
                context.SetFeedItemRate("reader", itemId, -1);
                Assert.AreEqual(1, context.GetFeedItemRate(itemId));
            }
        }

        [Test]
        public void MarkFeedItemReadIsSeenByIsFeedRead()
        {
            using (var context = new FeedDataContext())
            {
                var itemId = context.FeedItems.Single().Id;
                // IsFeedRead takes the user's id, while MarkFeedItemRead takes the user's name.
                Assert.AreEqual(false, context.IsFeedRead(Database.UserId, itemId));
                Assert.AreEqual(0, context.MarkFeedItemRead("reader", itemId));
                // Marking the same entry a second time still returns 0.
                Assert.AreEqual(0, context.MarkFeedItemRead("reader", itemId));
                Assert.AreEqual(true, context.IsFeedRead(Database.UserId, itemId));
            }
        }

        [Test]
        public void AnUnknownUserChangesNothing()
        {
            using (var context = new FeedDataContext())
            {
                var itemId = context.FeedItems.Single().Id;
                Assert.AreNotEqual(0, context.SetFeedItemRate("nobody", itemId, 5));
                Assert.AreNotEqual(0, context.MarkFeedItemRead("nobody", itemId));
                // With no rate stored the sum is null, not 0.
                Assert.IsNull(context.GetFeedItemRate(itemId));
                Assert.AreEqual(0, context.FeedItemReads.Count());
            }
        }
    }
}
