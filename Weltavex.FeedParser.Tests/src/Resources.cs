/*
 * Reads the sample feeds embedded in the test assembly by resource name. Every property access
 * opens the stream and reads the whole text again.
 */
using System.IO;

namespace Weltavex.FeedParser
{
    /// <summary>
    /// Текст примеров лент, встроенных в сборку тестов.
    /// </summary>
    internal static class Resources
    {
        internal static string rss2sample { get { return Read("rss2sample.xml"); } }

        internal static string AtomExample { get { return Read("AtomExample.xml"); } }

        private static string Read(string name)
        {
            using (var reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream(name)))
                return reader.ReadToEnd();
        }
    }
}
