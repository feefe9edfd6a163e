/*
 * Sends TextWriter output to an attached debugger: the single-character and buffer overloads build
 * a string and hand it to Write(string), and only Write(string) calls Debugger.Log.
 */
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Weltavex.ClientSite
{
    /// <summary>
    /// Passes what it is given to an attached debugger.
    /// </summary>
    public class DebuggerWriter : TextWriter
    {
        public override Encoding Encoding
        {
            get { return Encoding.Unicode; }
        }

        public override void Write(char value)
        {
            Write(value.ToString());
        }

        public override void Write(char[] buffer, int index, int count)
        {
            Write(new string(buffer, index, count));
        }

        public override void Write(string value)
        {
            // Passes level 0 and a null category; the text goes out as given, with no line end
            // added.
            Debugger.Log(0, null, value);
        }
    }
}
