using System.Collections.Generic;

using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// Reads a section of data from an STK ephemeris file, one line at a time.
    /// </summary>
    internal interface IStkEphemerisFileDataReader
    {
        /// <summary>
        /// Reads a single line of the file.
        /// </summary>
        /// <param name="line">The line to read.</param>
        void Read(string line);
    }

    /// <summary>
    /// Writes a section of data to an STK ephemeris file.
    /// </summary>
    internal interface IStkEphemerisFileDataWriter
    {
        /// <summary>
        /// Gets the scenario epoch of the data.
        /// </summary>
        JulianDate ScenarioEpoch { get; }

        /// <summary>
        /// Fills the given dictionary with the file properties of the data.
        /// </summary>
        /// <param name="properties">The dictionary to fill.</param>
        void FillProperties(IDictionary<string, string> properties);

        /// <summary>
        /// Writes the data with the given writer.
        /// </summary>
        /// <param name="writer">The writer to use.</param>
        void Write(StkFileWriter writer);
    }
}
