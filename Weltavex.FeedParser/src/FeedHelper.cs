/*
 * Detects whether an XML stream holds an RSS or Atom feed from the name of its first element, then
 * deserializes it with XmlSerializer into the matching type and returns it as IFeed. ReadToElement
 * only reads forward, so GetFeed consumes input up to that root element before deserializing from
 * it.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Weltavex.FeedParser.Rss;

namespace Weltavex.FeedParser
{
    public static class FeedHelper
    {
        /// <summary>
        /// Reseteaza reader-ul catre primul nod element si de aici deserializeaza un object IFeed
        /// </summary>
        public static IFeed GetFeed(this XmlReader reader)
        {
            // Input with no element at all ends with FormatException.
            if (!ReadToElement(reader))
                throw new FormatException();

            Type type;
            switch (reader.Name)
            {
                case "rss" :
                    type = typeof (RssFeed);
                    break;
                case "feed" :
                    type = typeof (Atom.AtomFeed);
                    break;
                // Name includes any prefix, so a root such as "atom:feed" also lands here.
                default :
                    throw new FormatException();
            }

            var xmlSerializer = new XmlSerializer(type);
            return (IFeed)xmlSerializer.Deserialize(reader);

        }

        /// <summary>
        /// Returns true positioned on the next element, or false once the reader is exhausted.
        /// </summary>
        private static bool ReadToElement(this XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element) return true;
            }
            return false;
        } 
    }
}
