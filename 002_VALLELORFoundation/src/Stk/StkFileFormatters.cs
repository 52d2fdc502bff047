/*
 * Splits one line of text at its first space or tab into a tag and the trimmed rest, returned as a
 * StkTagDataPair.
 */
using System;


namespace VALLELOR.Foundation.Stk
{
    internal static class StkFileFormatters
    {
        public static StkTagDataPair FormatTagDataPair(string line)
        {
            if (line == null)
                throw new ArgumentNullException("line");

            const char Seperator1 = ' ';
            const char Seperator2 = '\t';

            int sepIndex = line.IndexOfAny(new[] { Seperator1, Seperator2 });
            string tag;
            string data;
            // With no separator, the whole line becomes the tag and the data is empty.
            if (sepIndex < 0)
            {
                tag = line;
                data = string.Empty;
            }
            else
            {
                tag = line.Substring(0, sepIndex);
                // Trim drops the separator and any surrounding whitespace, so "Name \t Sat1 "
                // gives tag "Name" and data "Sat1".
                data = line.Substring(sepIndex).Trim();
            }
            return new StkTagDataPair(tag, data);
        }
    }
}
