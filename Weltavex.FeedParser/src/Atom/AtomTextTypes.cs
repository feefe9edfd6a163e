/*
 * Maps the Atom text type values "text", "html" and "xhtml" to enum members for XmlSerializer in
 * the Atom namespace.
 */
using System;
using System.Xml.Serialization;

namespace Weltavex.FeedParser.Atom
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2005/Atom")]
    public enum AtomTextTypes
    {
        [XmlEnum("text")]
        Text,

        [XmlEnum("html")]
        Html,

        [XmlEnum("xhtml")]
        Xhtml
    }
}
