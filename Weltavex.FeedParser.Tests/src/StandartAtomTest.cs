/*
 * Checks that a sample Atom document from the test resources, parsed through FeedHelper.GetFeed,
 * yields the expected feed-level fields and exactly one entry. The constructor parses once and
 * stores the result in _Feed, which both tests only read. Entries are read through the IFeed
 * interface, so the test also covers how an Atom entry maps onto the common item shape.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Weltavex.FeedParser.Atom;
using NUnit.Framework;

namespace Weltavex.FeedParser
{
    /// <summary>
    /// Тестирует работу системы с файлом в соответствии со стандартом Atom
    /// </summary>
    public class StandartAtomTest
    {

        private readonly AtomFeed _Feed;

        /// <summary>
        /// Загружает ленту для анализа
        /// </summary>
        public StandartAtomTest()
        {
            var xml = XmlReader.Create(new StringReader(Resources.AtomExample));
            // The cast throws InvalidCastException if GetFeed picks a non-Atom feed type, so wrong
            // format detection fails the fixture at construction.
            _Feed = (AtomFeed) FeedHelper.GetFeed(xml);
        }

        /// <summary>
        /// Тестирует информацию о ленте
        /// </summary>
        [TestCase]
        public void TestFeedData()
        {
            Assert.AreEqual("Example Feed", _Feed.Title.Text);
            Assert.AreEqual("http://example.org/", _Feed.Link.Href);
            Assert.AreEqual(System.DateTime.Parse("2003-12-13T18:30:02Z"), _Feed.Updated);
            Assert.AreEqual("John Doe", _Feed.Author.Name);
        }

        /// <summary>
        /// Проверяет элементы ленты
        /// </summary>
        [TestCase]
        public void ItemsTest()
        {
            // Single() throws unless exactly one item was parsed.
            var item = ((IFeed) _Feed).Items.Single();
            Assert.AreEqual("Atom-Powered Robots Run Amok", item.Title);
            Assert.AreEqual(new System.Uri("http://example.org/2003/12/13/atom03"), item.Link);
            Assert.AreEqual("Some text.", item.Description);
            Assert.AreEqual(System.DateTime.Parse("2003-12-13T18:30:02Z"), item.PublicationDate);
            // The expected LocalId comes from the same helper applied to the entry id, so this
            // checks that the id reaches the helper, not how the helper builds the Guid.
            Assert.AreEqual(StringHelper.GetGuidByString("urn:uuid:1225c695-cfb8-4ebb-aaaa-80da344efa6a"), item.LocalId);
        }
    }
}
