/*
 * Wraps a caller-supplied TextWriter and emits the line-based layout of an STK text file: a
 * version line plus a written-by comment, tab-separated tag/data lines, and begin/end block
 * markers. Every method writes straight through to the wrapped writer, and nothing here flushes or
 * closes it, so that stays with the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace VALLELOR.Foundation.Stk
{
    internal class StkFileWriter
    {
        private readonly TextWriter m_writer;

        public StkFileWriter(TextWriter writer)
        {
            m_writer = writer;
        }

        /// <summary>
        /// Writes a file version.
        /// </summary>
        /// <typeparam name="T">The type of version enumeration.</typeparam>
        /// <param name="mapping">The mapping between version enumerations and the textual representation of a file version.</param>
        /// <param name="version">The file version to write.</param>
        /// <exception cref="UnsupportedCaseException">Thrown when an invalid version of enumeration is passed.</exception>
        public void WriteFileVersion<T>(List<KeyValuePair<T, string>> mapping, T version)
        {
            // Keys are compared with Equals, so the first pair whose key matches is used and any
            // later duplicate is ignored.
            int index = mapping.FindIndex(pair => pair.Key.Equals(version));

            // An unknown version throws before anything is written, so no partial header reaches
            // the output.
            if (index == -1)
            {
                throw new UnsupportedCaseException(string.Format(CultureInfo.CurrentCulture, ModelsLocalization.InvalidEnumerationValue, typeof(T).ToString()));
            }

            m_writer.WriteLine(mapping[index].Value);
            m_writer.WriteLine();

            m_writer.WriteLine(GetFileWrittenByComment());
            m_writer.WriteLine();
        }

        public string GetFileWrittenByComment()
        {
            // Invariant culture keeps the comment text the same whatever the current culture is.
            return string.Format(CultureInfo.InvariantCulture, "# WrittenBy    STK_Components_{0}({1})", StkComponentsModels.DisplayVersion, StkComponentsModels.Version);
        }

        public void WriteTagDataPair(StkTagDataPair tagDataPair)
        {
            // Tag and data are joined by a single tab with no escaping, so the text of either is
            // written exactly as given.
            m_writer.WriteLine(tagDataPair.Tag + "\t" + tagDataPair.Data);
        }

        public void WriteTagDataPair(string tag, string data)
        {
            WriteTagDataPair(new StkTagDataPair(tag, data));
        }

        public void WriteLine(string value)
        {
            m_writer.WriteLine(value);
        }

        public void Write(string value)
        {
            m_writer.Write(value);
        }

        public void WriteLine()
        {
            m_writer.WriteLine();
        }

        public void WriteBeginBlock(string blockName)
        {
            // Both block markers add a blank line after themselves, matching the spacing used
            // after the header lines.
            m_writer.WriteLine(StkFileHelper.STK_BEGIN + " " + blockName);
            m_writer.WriteLine();
        }

        public void WriteEndBlock(string blockName)
        {
            m_writer.WriteLine(StkFileHelper.STK_END + " " + blockName);
            m_writer.WriteLine();
        }
    }
}
