using System;
using System.Runtime.Serialization;
using System.Xml;

namespace Weltavex.FeedParser.Atom
{
    /// <summary>
    /// Wraps an Atom document; serialization through ISerializable is refused.
    /// </summary>
    public sealed class AtomFeed1 : ISerializable
    {
        private readonly XmlDocument _Document;
        private string _Id;
        private string _Tittle;
        private DateTime _Updated;
        public AtomFeed1(XmlDocument document)
        {
            // The document is required; null is rejected at construction.
            if (document == null)
                throw new ArgumentNullException("document");

            _Document = document;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new NotSupportedException();
        }
    }
}
