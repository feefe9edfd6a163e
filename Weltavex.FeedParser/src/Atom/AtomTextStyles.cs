using System;
using System.Xml;

namespace Weltavex.FeedParser.Atom
{
    /// <summary>
    /// The type of an Atom text construct, read from its type attribute.
    /// </summary>
    public sealed class AtomTextStyles
    {
        private readonly AtomTextTypes _Type;

        private AtomTextStyles(AtomTextTypes type)
        {
            _Type = type;
        }

        public AtomTextTypes Type { get { return _Type; } }

        /// <summary>
        /// text, html or xhtml; text when the attribute is absent.
        /// </summary>
        public static AtomTextStyles GetFromXmlElement(XmlElement element)
        {
            var type = element.GetAttribute("type");
            return new AtomTextStyles(type.Length == 0 ? AtomTextTypes.Text : (AtomTextTypes)Enum.Parse(typeof(AtomTextTypes), type, true));
        }
    }
}
