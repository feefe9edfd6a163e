/*
 * Maps the protocol strings "xml-rpc", "http-post" and "soap" to enum members, so XmlSerializer
 * reads and writes those exact values.
 */
using System.Xml.Serialization;

namespace Weltavex.FeedParser.Rss
{
    [System.SerializableAttribute()]
    public enum RssCloudProtocol
    {

        [System.Xml.Serialization.XmlEnumAttribute("xml-rpc")]
        XmlRpc,

        [System.Xml.Serialization.XmlEnumAttribute("http-post")]
        HttpPost,

        [System.Xml.Serialization.XmlEnumAttribute("soap")]
        Soap,
    }

}
