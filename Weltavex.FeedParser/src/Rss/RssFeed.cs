/*
 * Maps an RSS 2.0 document onto plain string fields through XmlSerializer and exposes it as IFeed
 * and IFeedItem, converting values only when they are asked for. Dates are parsed on every read
 * with DateTime.Parse, so a missing or unparsable pubDate makes PublicationDate throw. Links
 * become absolute Uri values.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Weltavex.FeedParser.Rss
{
    /// <summary>
    /// Документ RSS 2.0: корневой элемент rss с одним каналом.
    /// </summary>
    [Serializable]
    [XmlRoot("rss", Namespace = "")]
    public class RssFeed : IFeed
    {
        [XmlElement("channel")]
        public RssChannel Channel;

        string IFeed.Title { get { return Channel.Title; } }
        /// <summary>
        /// A missing channel link leaves a null string, which new Uri refuses.
        /// </summary>
        Uri IFeed.Link { get { return new Uri(Channel.Link); } }
        string IFeed.Description { get { return Channel.Description; } }
        DateTime IFeed.PublicationDate { get { return DateTime.Parse(Channel.PubDate); } }
        Uri IFeed.ImageUrl { get { return Channel.Image == null ? null : new Uri(Channel.Image.Url); } }
        IEnumerable<IFeedItem> IFeed.Items { get { return Channel.Items.Cast<IFeedItem>(); } }
    }

    [Serializable]
    public class RssChannel
    {
        [XmlElement("title")]
        public string Title;

        [XmlElement("link")]
        public string Link;

        [XmlElement("description")]
        public string Description;

        [XmlElement("pubDate")]
        public string PubDate;

        [XmlElement("lastBuildDate")]
        public string LastBuildDate;

        [XmlElement("image")]
        public RssImage Image;

        /// <summary>
        /// Each item element directly inside channel becomes one entry; the list starts empty, so a
        /// channel without items yields none.
        /// </summary>
        [XmlElement("item")]
        public List<RssItem> Items = new List<RssItem>();
    }

    [Serializable]
    public class RssImage
    {
        [XmlElement("url")]
        public string Url;
    }

    [Serializable]
    public class RssItem : IFeedItem
    {
        [XmlElement("title")]
        public string Title = string.Empty;

        [XmlElement("link")]
        public string Link;

        [XmlElement("description")]
        public string Description;

        [XmlElement("author")]
        public string Author;

        [XmlElement("pubDate")]
        public string PubDate;

        [XmlElement("guid")]
        public string Guid;

        string IFeedItem.Title { get { return Title; } }
        Uri IFeedItem.Link { get { return Link == null ? null : new Uri(Link); } }
        string IFeedItem.Description { get { return Description; } }
        string IFeedItem.Author { get { return Author; } }
        DateTime IFeedItem.PublicationDate { get { return DateTime.Parse(PubDate); } }
        /// <summary>
        /// Guid here is the string field, not the type; its text becomes the entry's LocalId.
        /// </summary>
        Guid IFeedItem.LocalId { get { return Guid.GetGuidByString(); } }
    }
}
