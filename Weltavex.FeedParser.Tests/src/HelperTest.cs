/*
 * Checks three helpers the feed parsers rely on. GetFeed refuses a document with an unrecognised
 * root, and GetGuidByString gives Guid.Empty for the empty string but not for "a". GetValueOrEmpty
 * returns a child's text, an empty string for a missing child, and throws on a null element.
 */
using System;
using System.IO;
using System.Xml;
using NUnit.Framework;

namespace Weltavex.FeedParser
{
    /// <summary>
    /// Проверяет ветви вспомогательных методов, на которых стоит разбор лент
    /// </summary>
    public class HelperTest
    {
        [TestCase]
        public void GetFeedRejectsOtherDocuments()
        {
            var xml = XmlReader.Create(new StringReader("<html><title>Not a feed</title></html>"));
            Assert.Throws<FormatException>(() => FeedHelper.GetFeed(xml));
        }

        [TestCase]
        public void GetGuidByStringMapsEmptyToEmptyGuid()
        {
            Assert.AreEqual(Guid.Empty, string.Empty.GetGuidByString());
            Assert.AreNotEqual(Guid.Empty, "a".GetGuidByString());
        }

        [TestCase]
        public void GetValueOrEmptyHandlesMissingElement()
        {
            var document = new XmlDocument();
            document.LoadXml("<item><title>Star City</title></item>");
            Assert.AreEqual("Star City", document.DocumentElement.GetValueOrEmpty("title"));
            Assert.AreEqual(string.Empty, document.DocumentElement.GetValueOrEmpty("link"));
            // Called as an extension method on null, so the null check happens inside the method.
            Assert.Throws<ArgumentNullException>(() => ((XmlElement) null).GetValueOrEmpty("title"));
        }
    }
}
