/*
 * Days of the week; with no XmlEnum attributes, XmlSerializer uses the member names as values.
 */
namespace Weltavex.FeedParser.Rss
{
    [System.SerializableAttribute()]
    public enum RssDays
    {

        Monday,

        Tuesday,

        Wednesday,

        Thursday,

        Friday,

        Saturday,

        Sunday,
    }
}
