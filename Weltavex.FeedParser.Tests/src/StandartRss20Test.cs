/*
 * Checks that the sample RSS 2.0 document parses into an RssFeed whose channel fields stay raw
 * strings and whose items, read as IFeedItem, match four expected records. The constructor parses
 * once and both tests share the read-only _Feed. Item comparison builds anonymous objects on both
 * sides so that whole records are compared at once, regardless of order.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Weltavex.FeedParser.Rss;
using NUnit.Framework;

namespace Weltavex.FeedParser
{
    /// <summary>
    /// Тестирует работу парсера на примере ленты RSS 2.0
    /// </summary>
    public class StandartRss20Test
    {

        private readonly RssFeed _Feed;

        /// <summary>
        /// Загружает ленту для анализа
        /// </summary>
        public StandartRss20Test()
        {
            var xml = XmlReader.Create(new StringReader(Resources.rss2sample));
            // The cast throws InvalidCastException if format detection returns any other feed
            // type.
            _Feed = (RssFeed) FeedHelper.GetFeed(xml);
        }

        /// <summary>
        /// Тестирует информацию о ленте
        /// </summary>
        [TestCase]
        public void TestFeedData()
        {
            Assert.AreEqual(_Feed.Channel.Title, "Liftoff News");
            Assert.AreEqual(_Feed.Channel.Link, "http://liftoff.msfc.nasa.gov/");
            Assert.AreEqual(_Feed.Channel.Description, "Liftoff to Space Exploration.");
            // LastBuildDate is compared as the raw date text, so the channel keeps it unparsed,
            // unlike item PublicationDate, which is a DateTime.
            Assert.AreEqual(_Feed.Channel.LastBuildDate, "Tue, 10 Jun 2003 09:41:01 GMT");
        }

        /// <summary>
        /// Проверяет элементы ленты
        /// </summary>
        [TestCase]
        public void ItemsTest()
        {
            // Each record has the same property names, types and order as the projection below, so
            // the compiler gives both the same anonymous type, and its Equals compares every
            // property by value.
            var restored = new[]{
                                    new
                                        {
                                            // The second record expects string.Empty for Title and
                                            // null for Link, so the parser must yield those for
                                            // that item rather than throw; the (Uri) cast on null
                                            // is what gives Link its Uri type.
                                            Title = "Star City",
                                            Link = new Uri("http://liftoff.msfc.nasa.gov/news/2003/news-starcity.asp"),
                                            Description = "How do Americans get ready to work with Russians aboard the International Space Station? They take a crash course in culture, language and protocol at Russia's <a href=\"http://howe.iki.rssi.ru/GCTC/gctc_e.htm\">Star City</a>.",
                                            PublicationDate = DateTime.Parse("Tue, 03 Jun 2003 09:39:21 GMT"),
                                            LocalId = StringHelper.GetGuidByString("http://liftoff.msfc.nasa.gov/2003/06/03.html#item573")
                                        },
                                    new
                                        {
                                            Title = string.Empty,
                                            Link = (Uri) null,
                                            Description = "Sky watchers in Europe, Asia, and parts of Alaska and Canada will experience a <a href=\"http://science.nasa.gov/headlines/y2003/30may_solareclipse.htm\">partial eclipse of the Sun</a> on Saturday, May 31st.",
                                            PublicationDate = DateTime.Parse("Fri, 30 May 2003 11:06:42 GMT"),
                                            LocalId = StringHelper.GetGuidByString("http://liftoff.msfc.nasa.gov/2003/05/30.html#item572")
                                        },
                                    new
                                        {
                                            Title = "The Engine That Does More",
                                            Link = new Uri("http://liftoff.msfc.nasa.gov/news/2003/news-VASIMR.asp"),
                                            Description = "Before man travels to Mars, NASA hopes to design new engines that will let us fly through the Solar System more quickly.  The proposed VASIMR engine would do that.",
                                            PublicationDate = DateTime.Parse("Tue, 27 May 2003 08:37:32 GMT"),
                                            LocalId = StringHelper.GetGuidByString("http://liftoff.msfc.nasa.gov/2003/05/27.html#item571")
                                        },
                                    new
                                        {
                                            Title = "Astronauts' Dirty Laundry",
                                            Link = new Uri("http://liftoff.msfc.nasa.gov/news/2003/news-laundry.asp"),
                                            Description = "Compared to earlier spacecraft, the International Space Station has many luxuries, but laundry facilities are not one of them.  Instead, astronauts have other options.",
                                            PublicationDate = DateTime.Parse("Tue, 20 May 2003 08:56:02 GMT"),
                                            LocalId = StringHelper.GetGuidByString("http://liftoff.msfc.nasa.gov/2003/05/20.html#item570")
                                        }
                                };
            // Cast<IFeedItem> reads items only through the common interface and throws
            // InvalidCastException if an item does not implement it.
            var current = from curr in _Feed.Channel.Items.Cast<IFeedItem>()
                          select new {
                                         // Property names are inferred from the member accesses;
                                         // if any type differed from the expected records, for
                                         // example Link not being a Uri, the anonymous types would
                                         // differ and no element would compare equal.
                                         curr.Title,
                                         curr.Link,
                                         curr.Description,
                                         curr.PublicationDate,
                                         curr.LocalId
                                     };
            // AreEquivalent ignores order but needs equal counts with each element matched once.
            // DateTime equality compares ticks only, so PublicationDate must match what
            // DateTime.Parse gives for the GMT strings, which is converted to local time.
            CollectionAssert.AreEquivalent(restored, current);
        }
    }
}
