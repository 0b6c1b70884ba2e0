using System.Collections.Generic;
using System.IO;

namespace Norlelio.Docify.CodeVistaNet
{
    public static class StringExtensions
    {
        /// <summary>
        /// The lines of the text, without their line breaks ("\r\n", "\n" or "\r").
        /// </summary>
        public static IEnumerable<string> EachLine(this string text)
        {
            using (var reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    yield return line;
                }
            }
        }
    }
}
