/*
 * Parses an Atom feed for XmlSerializer through IXmlSerializable. ReadXml loads the XML into a
 * document and caches the title and update time, while the other properties query the document on
 * each access. Title, Link and Author wrap their first matching child and throw
 * ArgumentNullException when it is absent. Only reading is supported: GetObjectData and WriteXml
 * throw NotSupportedException.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Weltavex.FeedParser.Atom
{
    [XmlRoot("feed", Namespace = AtomFeed.Namespace)]
    public sealed class AtomFeed : ISerializable, IXmlSerializable, IFeed
    {
        public const string Namespace = "http://www.w3.org/2005/Atom";

        private readonly XmlDocument _Document;
        private string _Id;
        private string _Title;
        private DateTime _Updated;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor. The empty document has no root, so
        /// nothing is read until ReadXml.
        /// </summary>
        public AtomFeed() : this(new XmlDocument())
        {
        }

        public AtomFeed(XmlDocument document)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            _Document = document;
            // Skips Read when there is no root element, because GetValueOrEmpty throws on a null
            // element.
            if (document.DocumentElement != null)
                Read();
        }

        private void Read()
        {
            var root = _Document.DocumentElement;
            _Id = root.GetValueOrEmpty("id");
            _Title = root.GetValueOrEmpty("title");
            // A missing updated gives an empty string, which DateTime.Parse refuses, so such a
            // feed fails to load.
            _Updated = DateTime.Parse(root.GetValueOrEmpty("updated"));
        }

        public AtomTypedText Title { get { return new AtomTypedText(_Document.DocumentElement["title", Namespace]); } }
        public AtomLink Link { get { return new AtomLink(_Document.DocumentElement["link", Namespace]); } }
        public DateTime Updated { get { return _Updated; } }
        public AtomPerson Author { get { return new AtomPerson(_Document.DocumentElement["author", Namespace]); } }

        public IEnumerable<AtomEntry> Entries
        {
            // Matches entry elements at any depth in the Atom namespace, in document order, and
            // wraps them lazily.
            get { return _Document.GetElementsByTagName("entry", Namespace).Cast<XmlElement>().Select(e => new AtomEntry(e)); }
        }

        string IFeed.Title { get { return _Title; } }
        Uri IFeed.Link { get { return new Uri(Link.Href); } }
        string IFeed.Description { get { return _Document.DocumentElement.GetValueOrEmpty("subtitle"); } }
        DateTime IFeed.PublicationDate { get { return _Updated; } }
        Uri IFeed.ImageUrl
        {
            get
            {
                var logo = _Document.DocumentElement["logo", Namespace];
                return logo == null ? null : new Uri(logo.InnerText);
            }
        }
        IEnumerable<IFeedItem> IFeed.Items { get { return Entries.Cast<IFeedItem>(); } }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new NotSupportedException();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Loads the whole feed element into the wrapped document.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Replaces whatever the document held, then refreshes the cached values.
            _Document.Load(reader);
            Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new NotSupportedException();
        }
    }
}
