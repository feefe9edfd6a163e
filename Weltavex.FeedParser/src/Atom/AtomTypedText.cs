/*
 * Wraps an Atom XML element and exposes its style and text, each read from the element on first
 * access and cached in a field for later calls. The constructor rejects a null element, so both
 * getters can use it without checks.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Weltavex.FeedParser.Atom
{
   public class AtomTypedText : IXmlSerializable
    {
       private readonly XmlElement _Element;
       private string _Text;
       private AtomTextStyles _TextStyle;

       public AtomTypedText(XmlElement element)
       {
           _Element = element;
           if (element == null)
               throw new ArgumentNullException("element");
       }

       /// <summary>
       /// Computed from the wrapped element on first access; later calls return the cached value
       /// while it is non-null.
       /// </summary>
       public AtomTextStyles Style
       {
           get
           {
               if (_TextStyle == null)
               {
                   _TextStyle = AtomTextStyles.GetFromXmlElement(_Element);
               }
               return _TextStyle;
           }
       }

       public string Text
       {
           get
           {
               // InnerText joins all descendant text nodes, so tags of child elements, as in xhtml
               // content, are not part of the result.
               if (_Text == null)
               {
                   _Text = _Element.InnerText;
               }
               return _Text;
           }
       }

       /// <summary>
       /// Schema lookup and writing throw NotSupportedException.
       /// </summary>
       public XmlSchema GetSchema()
       {
           throw new NotSupportedException();
       }

       public void ReadXml(XmlReader reader)
       {
          reader.GetAttribute("type");
       }

       public void WriteXml(XmlWriter writer)
       {
           throw new NotSupportedException();
       }
    }
}
