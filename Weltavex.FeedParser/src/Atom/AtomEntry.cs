/*
 * Reads an Atom entry straight from its XmlElement on every property access and keeps nothing
 * else; links and people are wrapped the same way. Missing children yield empty text, so a missing
 * updated makes PublicationDate throw, and a missing id gives Guid.Empty as LocalId.
 */
using System;
using System.Xml;

namespace Weltavex.FeedParser.Atom
{
    /// <summary>
    /// Wraps an entry element of an Atom feed.
    /// </summary>
    public class AtomEntry : IFeedItem
    {
        private readonly XmlElement _Element;

        public AtomEntry(XmlElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            _Element = element;
        }

        public string Title { get { return _Element.GetValueOrEmpty("title"); } }

        public Uri Link
        {
            get
            {
                // Takes the first link child in the Atom namespace and turns its href into an
                // absolute Uri; an absent href makes this throw.
                var link = _Element["link", AtomFeed.Namespace];
                return link == null ? null : new Uri(new AtomLink(link).Href);
            }
        }

        public string Description { get { return _Element.GetValueOrEmpty("summary"); } }
        public string Author { get { return _Element.GetValueOrEmpty("name"); } }
        /// <summary>
        /// An updated of 0001-01-01 parses to DateTime.MinValue, the date the agent tests use to
        /// make a submit fail.
        /// </summary>
        public DateTime PublicationDate { get { return DateTime.Parse(_Element.GetValueOrEmpty("updated")); } }
        public Guid LocalId { get { return _Element.GetValueOrEmpty("id").GetGuidByString(); } }
    }

    /// <summary>
    /// Wraps a link element; Href is its href attribute.
    /// </summary>
    public class AtomLink
    {
        private readonly XmlElement _Element;

        public AtomLink(XmlElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            _Element = element;
        }

        /// <summary>
        /// GetAttribute gives an empty string, not null, when href is absent.
        /// </summary>
        public string Href { get { return _Element.GetAttribute("href"); } }
    }

    /// <summary>
    /// Wraps a person construct (author, contributor).
    /// </summary>
    public class AtomPerson
    {
        private readonly XmlElement _Element;

        public AtomPerson(XmlElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            _Element = element;
        }

        public string Name { get { return _Element.GetValueOrEmpty("name"); } }
    }
}
